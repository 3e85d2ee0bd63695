using System;

namespace Common.Helpers
{
    public static class Conversion
    {
        /// <summary>"true", "yes", "1" (any case) give true; "false", "no", "0" give false.</summary>
        public static bool StringToBool(string value)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "true":
                case "yes":
                case "1":
                    return true;
                case "false":
                case "no":
                case "0":
                    return false;
                default:
                    throw new FormatException("'" + value + "' is not a boolean value.");
            }
        }
    }
}
