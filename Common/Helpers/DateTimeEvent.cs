namespace Common.Helpers
{
    public static class DateTimeEvent
    {
        /// <summary>Whether time events are handled in step with the simulation clock.</summary>
        public class DateTimeEventSync
        {
            private readonly bool synchronous;

            public DateTimeEventSync(bool synchronous)
            {
                this.synchronous = synchronous;
            }
        }
    }
}
