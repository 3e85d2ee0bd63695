/*
 * Declares UI button callbacks and the FreeShuntBlink enum, whose first member, Starting, is its
 * default. Most callbacks use the (object sender, EventArgs e) shape. The end-button info, dimmer
 * and platform-stop ones pass typed values, such as a LabelChangeType or the previous
 * PanelDimmer.Position.
 */
using System;
using System.Windows.Forms;
using RenviRen.UI.Buttons;

namespace RenviRen.UI.Buttons
{
    public delegate void CoopButtonChange(CoopButton button);
    public enum FreeShuntBlink
    {
        Starting,
        Blinking,
        Solid,
        Stopped
    }

    public delegate void OnChange(object sender, EventArgs e);
    public delegate void OnEndButtonPress(object sender, EventArgs e);
    public delegate void OnEndButtonPressPrevent(object sender, EventArgs e);
    public delegate void OnEndButtonWarningChange(object sender, EventArgs e);
    public delegate void OnEndButtonWarningChangeInfo(object sender, EndButton.LabelChangeType change);

    public delegate void OnPanelDimmerChange(PanelDimmer sender, PanelDimmer.Position previous);
    public delegate void PlatformStopButtonChange(PlatformStopButton sender);
    public delegate void SendButtonDown(object sender, EventArgs e);
}
