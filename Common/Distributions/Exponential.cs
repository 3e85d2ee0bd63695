using System;

namespace Common.Distributions
{
    /// <summary>Draws from the exponential distribution with rate Lambda (mean 1/Lambda).</summary>
    public class Exponential
    {
        private readonly Random random = new Random();

        public double Lambda { get; set; } = 1.0;

        public double Next()
        {
            // Inverse transform: 1 - U lies in (0, 1], so the logarithm is finite.
            return -Math.Log(1.0 - random.NextDouble()) / Lambda;
        }
    }
}
