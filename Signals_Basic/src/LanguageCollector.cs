using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace Signals_Basic
{
    /// <summary>
    /// A culture with the text a language list shows for it.
    /// </summary>
    public class CultureInfoDisplayItem
    {
        private readonly string displayName;

        public CultureInfoDisplayItem(string displayName, CultureInfo cultureInfo)
        {
            this.displayName = displayName;
            CultureInfo = cultureInfo;
        }

        public CultureInfo CultureInfo { get; private set; }

        public override string ToString()
        {
            return displayName;
        }
    }

    /// <summary>
    /// Collects the languages the program's user interface is available in: its neutral language
    /// and every culture for which a satellite resource assembly lies in a sub folder of the
    /// program's folder.
    /// </summary>
    public class LanguageCollector
    {
        public enum LanguageNameDisplay
        {
            Native,
            NativeNameOnly
        }

        /// <summary>
        /// Returns the languages, sorted by shown name; current is the index of the present UI
        /// culture in the list (or of its parent language), -1 when it is not among them.
        /// </summary>
        public CultureInfoDisplayItem[] GetLanguages(LanguageNameDisplay display, out int current)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            List<CultureInfo> cultures = new List<CultureInfo>();
            NeutralResourcesLanguageAttribute neutral = (NeutralResourcesLanguageAttribute)Attribute.GetCustomAttribute(assembly, typeof(NeutralResourcesLanguageAttribute));
            cultures.Add(CultureInfo.GetCultureInfo(neutral != null ? neutral.CultureName : "en"));

            string baseDir = Path.GetDirectoryName(assembly.Location);
            string satellite = Path.GetFileNameWithoutExtension(assembly.Location) + ".resources.dll";
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (culture.Name.Length > 0 && !cultures.Contains(culture) &&
                    File.Exists(Path.Combine(Path.Combine(baseDir, culture.Name), satellite)))
                {
                    cultures.Add(culture);
                }
            }

            List<CultureInfoDisplayItem> items = new List<CultureInfoDisplayItem>();
            foreach (CultureInfo culture in cultures)
            {
                string name = display == LanguageNameDisplay.NativeNameOnly
                    ? culture.NativeName
                    : string.Format("{0} ({1})", culture.NativeName, culture.EnglishName);
                items.Add(new CultureInfoDisplayItem(name, culture));
            }
            items.Sort((a, b) => string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));

            current = -1;
            CultureInfo ui = CultureInfo.CurrentUICulture;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].CultureInfo.Equals(ui) || (current < 0 && items[i].CultureInfo.Equals(ui.Parent)))
                {
                    current = i;
                }
            }
            return items.ToArray();
        }
    }

    /// <summary>
    /// Switches the UI culture of the thread and reapplies the localized resources of an open form,
    /// its controls and its menu items.
    /// </summary>
    public class LanguageManager
    {
        private static readonly LanguageManager instance = new LanguageManager();

        public static LanguageManager Instance
        {
            get { return instance; }
        }

        public CultureInfo CurrentCulture
        {
            get { return System.Threading.Thread.CurrentThread.CurrentUICulture; }
        }

        /// <summary>
        /// A null culture keeps the present one.
        /// </summary>
        public void ChangeCurrentThreadUICulture(CultureInfo culture)
        {
            if (culture != null)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        /// <summary>
        /// Reads the texts of the form, of every control and of every menu item from the form's
        /// resources again, in the present UI culture.
        /// </summary>
        public void ChangeLanguage(Form form)
        {
            ComponentResourceManager resources = new ComponentResourceManager(form.GetType());
            try
            {
                resources.ApplyResources(form, "$this", CurrentCulture);
                ApplyToControls(form.Controls, resources);
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                // A form without resources keeps its texts.
            }
        }

        private void ApplyToControls(Control.ControlCollection controls, ComponentResourceManager resources)
        {
            foreach (Control control in controls)
            {
                resources.ApplyResources(control, control.Name, CurrentCulture);
                ApplyToControls(control.Controls, resources);
                // Menu items are not controls: a menu strip's are reached through its items.
                ToolStrip strip = control as ToolStrip;
                if (strip != null) ApplyToItems(strip.Items, resources);
            }
        }

        private void ApplyToItems(ToolStripItemCollection items, ComponentResourceManager resources)
        {
            foreach (ToolStripItem item in items)
            {
                resources.ApplyResources(item, item.Name, CurrentCulture);
                ToolStripDropDownItem menu = item as ToolStripDropDownItem;
                if (menu != null) ApplyToItems(menu.DropDownItems, resources);
            }
        }
    }
}
