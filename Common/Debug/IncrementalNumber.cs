namespace Common.Debug
{
    /// <summary>
    /// A counter that runs from a start value up to a maximum and then wraps to the minimum.
    /// </summary>
    public class IncrementalNumber
    {
        private readonly int min;
        private readonly int max;

        public IncrementalNumber(int start, int min, int max)
        {
            this.min = min;
            this.max = max;
            CurrentNumber = start;
        }

        public int CurrentNumber { get; private set; }

        public int Next()
        {
            CurrentNumber = CurrentNumber >= max ? min : CurrentNumber + 1;
            return CurrentNumber;
        }

        public void SetCurrent(int number)
        {
            CurrentNumber = number;
        }
    }
}
