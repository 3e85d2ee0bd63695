using System;
using System.Windows.Forms;
using RenviRen.UI.TileDrawing.Zoom;

namespace RenviRen.UI.TileDrawing.Controls
{
    /// <summary>
    /// The view presets window of the tile panel: a zoom slider over the panel's whole scale range
    /// and one control per numbered preset. Clicking a preset shows it on the panel; the control
    /// of the preset in view is marked active. The panel sets the slider back with ForceZoom while
    /// the slider's event is disconnected (ConnectEvent(false)), so that does not zoom again.
    /// </summary>
    public class TilePanelPresetForm : Form
    {
        private readonly PresetManager manager;
        private readonly TrackBar zoomBar = new TrackBar();
        private readonly FlowLayoutPanel presetPanel = new FlowLayoutPanel();
        private bool eventConnected;

        public TilePanelPresetForm(PresetManager manager)
        {
            this.manager = manager;
            manager.UIForm = this;

            Text = "Panel view presets";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(260, 320);

            zoomBar.Dock = DockStyle.Top;
            zoomBar.Minimum = 0;
            zoomBar.Maximum = 100;
            zoomBar.TickFrequency = 10;

            presetPanel.Dock = DockStyle.Fill;
            presetPanel.FlowDirection = FlowDirection.TopDown;
            presetPanel.WrapContents = false;
            presetPanel.AutoScroll = true;

            // Presets are listed 1 to 9, then 0, as on the keyboard.
            for (int i = 1; i <= 10; i++)
            {
                int index = i % 10;
                if (!manager.Presets.ContainsKey(index))
                    continue;
                ZoomPreset preset = manager.Presets[index];
                ZoomPresetControl control = new ZoomPresetControl(preset);
                control.onPresetClick += delegate(ZoomPresetControl sender) { manager.simulation.SetTilePanelPreset(sender.Preset); };
                preset.onPresetActivated += delegate(ZoomPreset p) { control.IsActive = true; };
                preset.onPresetDeactivated += delegate(ZoomPreset p) { control.IsActive = false; };
                presetPanel.Controls.Add(control);
            }

            Controls.Add(presetPanel);
            Controls.Add(zoomBar);
            if (manager.simulation.tilePanel != null)
                ForceZoom(manager.simulation.tilePanel.CurrentScale);
            ConnectEvent(true);
        }

        /// <summary>
        /// Connects or disconnects the slider from the panel's zoom.
        /// </summary>
        public void ConnectEvent(bool connect)
        {
            if (connect == eventConnected)
                return;
            if (connect)
                zoomBar.ValueChanged += zoomBar_ValueChanged;
            else
                zoomBar.ValueChanged -= zoomBar_ValueChanged;
            eventConnected = connect;
        }

        /// <summary>
        /// Moves the slider to scale, on the panel's range 0.1 (left) to 1.6 (right).
        /// </summary>
        public void ForceZoom(float scale)
        {
            int value = (int)Math.Round((scale - 0.1f) / 1.5f * zoomBar.Maximum);
            zoomBar.Value = Math.Max(zoomBar.Minimum, Math.Min(zoomBar.Maximum, value));
        }

        private void zoomBar_ValueChanged(object sender, EventArgs e)
        {
            // As a wheel step: the panel draws its preview until the zoom settles, then redraws.
            manager.simulation.tilePanel.IsZooming = true;
            manager.simulation.tilePanel.SetZoomPercent((float)zoomBar.Value / zoomBar.Maximum);
            manager.NotifyNonPreset();
        }
    }
}
