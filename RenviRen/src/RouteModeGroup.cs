using System;
using RenviRen.Interlocking;
using RenviRen.Simulation;
using RenviRen.UI.Buttons;

namespace RenviRen
{
    /// <summary>
    /// The route mode buttons of one logical group on the vector panel. A route is set by choosing
    /// a start signal and then an end button of the group; the current mode (a train or a shunt
    /// route, the mode buttons of the panel) decides which route between them is set. Every change
    /// of mode or selection raises OnModeChange so that the panel redraws its highlights.
    /// </summary>
    public class RouteModeGroup
    {
        public enum Mode
        {
            Unknown,
            Train,
            Shunt
        }

        public event RouteModeGroupModeChange OnModeChange;

        private readonly LogicalGroup logicalGroup;
        private readonly Sim simulation;
        private Mode currentMode = Mode.Unknown;

        public RouteModeGroup(LogicalGroup logicalGroup, Sim simulation)
        {
            this.logicalGroup = logicalGroup;
            this.simulation = simulation;
            logicalGroup.RouteModeGroup = this;
        }

        public Mode CurrentMode
        {
            get { return currentMode; }
            set
            {
                if (currentMode != value)
                {
                    currentMode = value;
                    ModeChanged();
                }
            }
        }

        public Signal SelectedSignal { get; private set; }
        public EndButton SelectedEndButton { get; private set; }
        /// <summary>
        /// The signal at the end of the route last set from the selected signal to the selected
        /// end button.
        /// </summary>
        public Signal EndButtonSignal { get; private set; }

        /// <summary>
        /// The mode a button of the panel stands for: its ID names the mode, in any case. An ID
        /// that names no mode gives Unknown.
        /// </summary>
        public static Mode GetModeFromString(string id)
        {
            Mode mode;
            if (Enum.TryParse(id, true, out mode) && Enum.IsDefined(typeof(Mode), mode))
            {
                return mode;
            }
            return Mode.Unknown;
        }

        public bool IsActive(string id)
        {
            Mode mode = GetModeFromString(id);
            return mode != Mode.Unknown && mode == currentMode;
        }

        public void SetSignal(Signal signal)
        {
            // A signal belongs to the group of its start track, as the panel picks the group.
            SelectedSignal = signal.StartTrack != null && signal.StartTrack.LogicalGroup == logicalGroup ? signal : null;
            SelectedEndButton = null;
            EndButtonSignal = null;
            ModeChanged();
        }

        /// <summary>
        /// With a start signal chosen, sets the route of the current mode from it to this end
        /// button (a train route while no mode is chosen), as a press of the end button does.
        /// </summary>
        public void SetEndButton(EndButton endButton)
        {
            SelectedEndButton = endButton;
            EndButtonSignal = null;
            if (SelectedSignal != null)
            {
                // Set through the interlocking's own checks, as the end button's press does.
                if (currentMode == Mode.Shunt)
                {
                    simulation.SetShuntRoute(SelectedSignal, endButton);
                }
                else
                {
                    simulation.SetNormalRoute(SelectedSignal, endButton);
                }
                foreach (Route route in simulation.routeList)
                {
                    if (route.Active && route.StartSignal == SelectedSignal && route.EndButtonForRoute == endButton)
                    {
                        EndButtonSignal = route.EndSignalForRoute;
                        break;
                    }
                }
            }
            ModeChanged();
        }

        public void Reset()
        {
            SelectedSignal = null;
            SelectedEndButton = null;
            EndButtonSignal = null;
            ModeChanged();
        }

        private void ModeChanged()
        {
            if (OnModeChange != null)
            {
                OnModeChange(this);
            }
        }
    }
}
