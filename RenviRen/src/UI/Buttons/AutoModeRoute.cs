namespace RenviRen.UI.Buttons
{
    /// <summary>
    /// A route that a signal in automatic mode sets by itself: the steering number it answers to
    /// and where it ends, at a signal or at an end button.
    /// </summary>
    public class AutoModeRoute
    {
        public string SteeringID { get; private set; }
        public Signal StartSignal { get; private set; }
        public Signal EndSignal { get; private set; }
        public EndButton EndButton { get; private set; }

        public AutoModeRoute(string steeringID, Signal startSignal, Signal endSignal, EndButton endButton)
        {
            SteeringID = steeringID;
            StartSignal = startSignal;
            EndSignal = endSignal;
            EndButton = endButton;
        }
    }
}
