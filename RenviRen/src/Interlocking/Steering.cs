namespace RenviRen.Interlocking
{
    /// <summary>
    /// The train descriptor shown on the panel: the train's steering ID (one character, which
    /// picks the signals' automatic routes) followed by its train number, without spaces.
    /// </summary>
    public static class Steering
    {
        public static string CombineFormat(string steeringID, string trainID)
        {
            return Format_UI_ID((steeringID ?? string.Empty) + (trainID ?? string.Empty));
        }

        /// <summary>
        /// A descriptor as the panel shows and compares it; null gives an empty one.
        /// </summary>
        public static string Format_UI_ID(string id)
        {
            return id == null ? string.Empty : id.Replace(" ", string.Empty);
        }

        /// <summary>
        /// The steering ID of a descriptor: its first character, empty for an empty descriptor.
        /// </summary>
        public static string GetSteeringID(string uiTrainID)
        {
            string id = Format_UI_ID(uiTrainID);
            return id.Length > 0 ? id.Substring(0, 1) : string.Empty;
        }
    }
}
