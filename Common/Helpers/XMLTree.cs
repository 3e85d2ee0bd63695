using System;
using System.Text;
using System.Xml;

namespace Common.Helpers
{
    /// <summary>
    /// A lookup table held as XML: GetString("Sound", "Call") follows the elements Sound/Call from
    /// the top of the document and returns the text of the last one. An element on the path
    /// matches a step by its name or by its name/id attribute.
    /// </summary>
    public class XMLTree
    {
        private readonly XmlDocument document;

        public XMLTree(XmlDocument document, string name)
        {
            this.document = document;
            Name = name;
        }

        /// <summary>The resource name the tree was loaded from.</summary>
        public string Name { get; private set; }

        public string GetString(params object[] path)
        {
            XmlElement root = document.DocumentElement;
            if (root == null) throw new InvalidOperationException("The tree '" + Name + "' is empty.");
            if (path.Length == 0) return root.InnerText.Trim();

            // The path may name the document element itself or start below it.
            XmlElement found = Matches(root, Step(path[0])) ? Follow(root, path, 1) : null;
            if (found == null) found = Follow(root, path, 0);
            if (found == null)
            {
                throw new ArgumentException("The tree '" + Name + "' has no entry " + Describe(path) + ".");
            }
            return found.InnerText.Trim();
        }

        private static XmlElement Follow(XmlElement current, object[] path, int index)
        {
            if (index == path.Length) return current;
            string step = Step(path[index]);
            foreach (XmlNode child in current.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null && Matches(element, step))
                {
                    XmlElement found = Follow(element, path, index + 1);
                    if (found != null) return found;
                }
            }
            return null;
        }

        private static bool Matches(XmlElement element, string step)
        {
            return element.LocalName == step || element.GetAttribute("name") == step || element.GetAttribute("id") == step;
        }

        private static string Step(object part)
        {
            return Convert.ToString(part, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Describe(object[] path)
        {
            StringBuilder text = new StringBuilder();
            foreach (object part in path)
            {
                if (text.Length > 0) text.Append('/');
                text.Append(Step(part));
            }
            return text.ToString();
        }
    }
}
