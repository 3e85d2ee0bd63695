using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RenviRen.Serialization;

namespace Signals_Basic.SettingsAlt
{
	/// <summary>
	/// Override the settings of the local machine...
	/// </summary>
	class SettingsOverride : Dictionary<string, object>
		{
    /// <summary>
    /// Instantiate with the local machine settings.
    /// </summary>
    /// <param name="settings"></param>
    public SettingsOverride(Signals_Basic.Properties.Settings settings)
    {

      // handle standard Net settings overrides here....
      Type t = settings.GetType();

      // Keys are stored upper-case so lookups ignore case; two properties differing only in case
      // would make Add throw.
      PropertyInfo[] propInfos = t.GetProperties();
      foreach (PropertyInfo info in propInfos)
      {
        // the settings cannot have null references.

        string nameuc = info.Name;
        try
        {
          // A property whose getter throws is still listed, with a null value.
          object value = info.GetValue(settings, new object[0]);
          Add(nameuc.ToUpperInvariant(), value);
        }
        catch
        {
          Add(nameuc.ToUpperInvariant(), null);
        }
      }
    }

    public object this[string id]
    {
      get
      {
        // Read-only lookup that upper-cases the key; a missing key throws KeyNotFoundException,
        // and writes go through base.
        return base[id.ToUpperInvariant()];
      }
    }

    /// <summary>
    /// merge in new settings as requried.
    /// </summary>
    /// <param name="hashtable"></param>
    internal void Merge(Hashtable hashtable)
    {
      foreach (object key in hashtable.Keys)
      {

        // Incoming values overwrite existing ones; a key that is not a string throws
        // InvalidCastException.
        string id = ((string)key).ToUpperInvariant();
        if (ContainsKey(id))
        {
          base[id] = hashtable[key];
        }
        else
        {
          Add(id, hashtable[key]);
        }
      }
    }

    /// <summary>
    /// Merge in the local settings from file.
    /// </summary>
    /// <param name="currentLoadSave"></param>
    internal void Load(SimLoadSave currentLoadSave)
    {
      Type t = currentLoadSave.settingsData.GetType();
      FieldInfo[] properties = t.GetFields();
      // Public fields of the scenario settings overwrite same-named entries; a field that fails to
      // read becomes null.
      foreach (FieldInfo property in properties)
      {
        string name = property.Name;
        try
        {
          object value = property.GetValue(currentLoadSave.settingsData);

          if (!ContainsKey(name.ToUpperInvariant()))
          {
            Add(name.ToUpperInvariant(), value);
          }
          else
          {
            base[name.ToUpperInvariant()] = value;
          }
        }
        catch
        {
          if (!ContainsKey(name.ToUpperInvariant()))
          {
            Add(name.ToUpperInvariant(), null);
          }
          else
          {
            base[name.ToUpperInvariant()] = null;
          }
        }
      }
    }

    /// <summary>
    /// Merge the scenario settings into the local machine settings.
    /// </summary>
    /// <param name="dictionary"></param>
    /// <param name="settings"></param>
    internal static void Save(Dictionary<string, object> dictionary, Signals_Basic.Properties.Settings settings)
    {
      Type t = settings.GetType();

      PropertyInfo[] propInfos = t.GetProperties();
      foreach (PropertyInfo info in propInfos)
      {


        string nameuc = info.Name.ToUpperInvariant();
        try
        {
          // Null entries are skipped, leaving the machine value unchanged.
          if (dictionary.ContainsKey(nameuc))
          {
            if (dictionary[nameuc] != null)
            {
              info.SetValue(settings, dictionary[nameuc], null);
            }
          }
        }
        catch
        {
          try
          {
            if (dictionary.ContainsKey(nameuc))
            {
              info.SetValue(settings, dictionary[nameuc], null);
            }
          }
          catch
          {
          }
        }
      }
      // save for good measure
      settings.Save();
    }
	}
}
