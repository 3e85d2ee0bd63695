using System;
using System.Collections.Generic;
using System.Drawing;

namespace RenviRen.UI.HengeloComm_Gray
{
    /// <summary>
    /// A button on the communications panel.
    /// </summary>
    internal class LocationButton
    {
        /// <summary>
        /// The area of the button on the panel.
        /// </summary>
        internal Rectangle bounds;

        /// <summary>
        /// The button identifier.
        /// </summary>
        internal string ID;

        /// <summary>
        /// The label text.
        /// </summary>
        internal string text;

        /// <summary>
        /// The button colour.
        /// </summary>
        internal ButtonColors color;

        /// <summary>
        /// The pressed / lit state.
        /// </summary>
        internal ButtonState state;

        /// <summary>
        /// Whether the button is reserved.
        /// </summary>
        internal bool isReserved;

        /// <summary>
        /// Time until which an incoming call is delayed.
        /// </summary>
        internal DateTime IncomingDelayedUntil;

        /// <summary>
        /// The button names per language.
        /// </summary>
        internal Dictionary<string, string> LocalisedNames = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationButton"/> class.
        /// </summary>
        public LocationButton()
        {
        }

        /// <summary>
        /// Gets the name of the button in a language, falling back to the label text.
        /// </summary>
        /// <param name="lang">The language.</param>
        internal string GetLocalised(string lang)
        {
            // Falls back to the label text when no name exists for the language. lang must not be
            // null, because Dictionary.ContainsKey throws on a null key.
            string result = text;
            if (LocalisedNames.ContainsKey(lang))
            {
                // A language entry replaces the label completely, so it may differ in line breaks.
                result = LocalisedNames[lang];
            }
            return result;
        }
    }
}
