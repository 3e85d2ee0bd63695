using System;

namespace Signals_Basic.Forms
{
    /// <summary>
    /// Describes a sound device.
    /// </summary>
    public struct EnumeratedSoundDevice
    {
        /// <summary>
        /// The device's name.
        /// </summary>
        public string name;
        /// <summary>
        /// The device's ID.
        /// </summary>
        public Guid id;
    }

    /// <summary>
    /// The values are explicit, and a larger number means a less severe level, from Severe at 0 to
    /// Acceptable at 2.
    /// </summary>
    public enum FeedbackType
    {
        Severe = 0,
        Warning = 1,
        Acceptable = 2,
    }

}
