using System;

namespace Common.Helpers
{
    /// <summary>Random whole numbers in a range; a seed gives a repeatable series.</summary>
    public class RandomProvider
    {
        private readonly Random random;

        public RandomProvider()
        {
            random = new Random();
        }

        public RandomProvider(int seed)
        {
            random = new Random(seed);
        }

        /// <summary>A number from min up to and including max.</summary>
        public int Range(int min, int max)
        {
            return random.Next(min, max + 1);
        }
    }
}
