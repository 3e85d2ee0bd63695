/*
 * Copies every public property of a Settings instance into a dictionary keyed by upper-cased name,
 * then lets Merge (a Hashtable) or Load (public fields of a save's settingsData) overwrite or add
 * entries. Later calls win for the same key. Save is static and takes any string-keyed dictionary,
 * so a SettingsOverride can be written back into Settings and persisted.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Signals_Basic.Properties;
using RenviRen.Serialization;

namespace Signals_Basic.SettingsAlt
{
    class SettingsOverride : Dictionary<string, object>
    {
        public SettingsOverride(Settings settings)
        {
            Type type = settings.GetType();

            PropertyInfo[] properties = type.GetProperties();
            foreach(PropertyInfo property in properties)
            {
                string id = property.Name;

                try
                {
                    // A getter that throws still gets an entry, holding null, so every property
                    // name exists as a key.
                    object value = property.GetValue(settings, null);
                    Add(id.ToUpperInvariant(), value);
                }
                catch
                {
                    Add(id.ToUpperInvariant(), null);
                }
            }
        }

        /// <summary>
        /// Hides the base indexer with a read-only one that upper-cases the id, so "language" and
        /// "Language" find the same entry. A missing key throws KeyNotFoundException. Code holding
        /// a plain Dictionary reference skips the upper-casing.
        /// </summary>
        public new object this[string id]
        {
            get
            {
                return base[id.ToUpperInvariant()];
            }
        }

        internal void Merge(Hashtable hashtable)
        {
            foreach(object key in hashtable.Keys)
            {
                // Each key must be a string; any other key type throws InvalidCastException at
                // this cast.
                string id = ((string)key).ToUpperInvariant();
                if (ContainsKey(id))
                {
                    base[id] = hashtable[key];
                }
                else
                {
                    this.Add(id, hashtable[key]);
                }
            }
        }

        internal void Load(SimLoadSave currentLoadSave)
        {
            Type type = currentLoadSave.settingsData.GetType();

            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                string id = field.Name;

                try
                {
                    object value = field.GetValue(currentLoadSave.settingsData);
                    if (!ContainsKey(id.ToUpperInvariant()))
                        this.Add(id.ToUpperInvariant(), value);
                    else
                        base[id.ToUpperInvariant()] = value;
                }
                catch
                {
                    if (!ContainsKey(id.ToUpperInvariant()))
                        this.Add(id.ToUpperInvariant(), null);
                    else
                        base[id.ToUpperInvariant()] = null;
                }
            }
        }

        internal static void Save(Dictionary<string, object> dictionary, Settings settings)
        {
            Type type = settings.GetType();
            
            PropertyInfo[] properties = type.GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                string name = prop.Name.ToUpperInvariant();

                try
                {
                    // Null values are skipped, so they never overwrite a setting. A property with
                    // no matching key keeps its current value.
                    if (dictionary.ContainsKey(name) && dictionary[name] != null)
                        prop.SetValue(settings, dictionary[name], null);
                }
                catch
                {
                    // If the set fails, the same value is tried once more and a second exception
                    // is swallowed, so one failing property never stops the others or the final
                    // Save.
                    try
                    {
                        if (dictionary.ContainsKey(name))
                            prop.SetValue(settings, dictionary[name], null);
                    }
                    catch { }
                }
            }

            settings.Save();
        }
    }
}
