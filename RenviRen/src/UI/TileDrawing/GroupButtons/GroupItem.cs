/*
 * Holds an ID, an abbreviation and descriptions keyed by language code, and looks a description up
 * with an English fallback.
 */
using System.Collections.Generic;

using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.GroupButtons
{
    public class GroupItem
    {
        public string ID { get; set; }
        public string Abbr { get; set; }
        public Dictionary<string, string> Descriptions { get; set; }
        
        public bool CanReceiveInput { get; protected set; }

        public GroupItem(string Abbr, string ID, Dictionary<string, string> Descriptions)
        {
            // A null dictionary becomes an empty one, so Description can query it without a null
            // check.
            Descriptions = Descriptions ?? new Dictionary<string, string>();
            this.Descriptions = Descriptions;
            this.Abbr = Abbr;
            this.ID = ID;
        }

        /// <summary>
        /// Lowercases the request, so keys must be stored in lower case. For example, "DE" finds
        /// "de", then falls back to "en", then returns an empty string. A null language throws.
        /// </summary>
        internal string Description(string language)
        {
            string d = string.Empty;
            language = language.ToLower();
            if (Descriptions.ContainsKey(language))
            {
                d = Descriptions[language]; 
            }
            else if (Descriptions.ContainsKey("en"))
            {
                d = Descriptions["en"];
            }
            return d;
        }
    }
}
