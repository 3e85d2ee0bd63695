/*
 * Declares delegate types in the root namespace. Most have the standard (object sender, EventArgs
 * e) shape, so handlers written for ordinary events fit them. A few carry typed arguments instead:
 * a Signal with its VisualAspect, a Section with a Track, or a Signal alone. Only signatures are
 * fixed here; nothing raises them.
 */
using System;

namespace RenviRen
{
    /// <summary>
    /// The handler receives both the signal and the VisualAspect value being logged.
    /// </summary>
    public delegate void LogAspectChange(Signal signal, Signal.VisualAspect aspect);
    public delegate void OnActivated(object sender, EventArgs e);
    public delegate void OnDeserializeSignal(object sender, EventArgs e);
    public delegate void OnMasterButtonChange(object sender, EventArgs e);
    public delegate void OnMasterSound(object sender, EventArgs e);
    public delegate void OnNormal(object sender, EventArgs e);
    public delegate void OnNormalDown(object sender, EventArgs e);
    public delegate void OnNormalUp(object sender, EventArgs e);
    public delegate void OnPress(object sender, EventArgs e);
    public delegate void OnProceed(object sender, EventArgs e);
    public delegate void OnPull(object sender, EventArgs e);
    public delegate void OnSectionDeoccupy(object sender, EventArgs e);
    public delegate void OnSectionDirectionChange(object sender, EventArgs e);
    public delegate void OnSectionDirectionLeftChange(object sender, EventArgs e);
    public delegate void OnSectionDirectionRightChange(object sender, EventArgs e);
    public delegate void OnSectionEndTracksOccChange(Section section, Infrastructure.Track track);
    public delegate void OnSectionOccupy(object sender, EventArgs e);
    /// <summary>
    /// Takes no arguments, unlike the other section callbacks, so a handler is not told which
    /// section raised it.
    /// </summary>
    public delegate void OnSectionTrainEnterExit();
    public delegate void OnStop(object sender, EventArgs e);
    public delegate void OnTurnDown(object sender, EventArgs e);
    public delegate void OnTurnDownProceed(object sender, EventArgs e);
    public delegate void OnTurnNormal(object sender, EventArgs e);
    public delegate void OnTurnUp(object sender, EventArgs e);
    public delegate void OnTurnUpProceed(object sender, EventArgs e);
    public delegate void OnWarningChange(object sender, EventArgs e);
    public delegate void TilePanelUpdateRequired(Signal signal);    
}
