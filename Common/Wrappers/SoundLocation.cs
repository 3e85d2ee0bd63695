using System;

namespace Common.Wrappers
{
    /// <summary>
    /// Where a sound is heard: Volume in percent of the full volume, Balance from -10000 (left)
    /// to 10000 (right).
    /// </summary>
    public class SoundLocation
    {
        public SoundLocation(double volume, double balance)
        {
            Volume = volume;
            Balance = balance;
        }

        public double Volume { get; private set; }
        public double Balance { get; private set; }
    }
}
