/*
 * Holds the details of one optional update: its address, temp path, product, version, name, id,
 * language, publication time, type, description and whether to install it. There is no logic
 * beyond storing and returning these values.
 */
using System;

namespace Signals_Basic.update
{
  public class OptionalUpdate
  {
    private string address;

    public string Address
    {
      get { return address; }
      set { address = value; }
    }

    private string tempPath;

    public string TempPath
    {
      get { return tempPath; }
      set { tempPath = value; }
    }
    
    public string Product { get; set; }
    
    public Version Version { get; set; }

    private string name;

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    private string id;

    public string ID
    {
      get { return id; }
      set { id = value; }
    }

    private string language;

    public string Language
    {
      get { return language; }
      set { language = value; }
    }

    private DateTime published;

    public DateTime Published
    {
      get { return published; }
      set { published = value; }
    }

    private UpdateType type;

    public UpdateType Type
    {
      get { return type; }
      set { type = value; }
    }

    private string description;

    public string Description
    {
      get { return description; }
      set { description = value; }
    }

    /// <summary>
    /// Starts as true, so a new update counts as selected for installation until cleared.
    /// </summary>
    private bool install = true;

    public bool Install
    {
      get { return install; }
      set { install = value; }
    }

    /// <summary>
    /// The members use explicit consecutive values from 7300 to 7304 rather than the default
    /// numbering from zero.
    /// </summary>
    public enum UpdateType
    {
      Manual = 7300,
      Scenario = 7301,
      Instruction = 7302,
      Timetable = 7303,
      Other = 7304
    }
  }
}
