/*
 * Shares one lazily created Random across the simulator and gives the current UTC time as whole
 * seconds since 1970.
 */
using System;

namespace CSharpSim
{
    public static class Helper
    {
        private static readonly Lazy<Random> lazy =
            new Lazy<Random>(() => new Random());

        public static Random rand { get { return lazy.Value; } }

        public static int getUnixTime()
        {
            return ((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }
    }
}
