using System;
using System.Reflection;
using RenviRen.Simulation;
using RenviRen.Plugins;
using System.Windows.Forms;

/// <summary>
/// Connects Signals to a plugin on the Plugins directory.
/// Provides the IPluginHost interface within itself to implement the IPluginHost interface
/// </summary>
public class PluginLoader : IPluginHost
{
    IPlugin pluginObj = null;
    /// <summary>
    /// Initializes a plugin class instance of type pluginType,
    /// located on pluginPath.
    /// </summary>
    /// <param name="pluginPath">Path to the Plugin assembly</param>
    /// <param name="objType">Plugin class type (exact type name)</param>
    public PluginLoader(string pluginPath, string objType)
    {
        // Load failures are swallowed, leaving no plugin. The members below then do nothing or
        // return null.
        Start(pluginPath, objType);
    }

    /// <summary>
    /// Loads the plugin assembly and instances a plugin object
    /// </summary>
    /// <param name="assemblyName">Name of the assembly for the plugin</param>
    /// <param name="objType">Type name of the plugin class within the assembly's namespace</param>
    void Start(string assemblyName, string objType)
    {
        Type objectType = null;

        try
        {
            Assembly currentAssembly = Assembly.Load(assemblyName);
            if (currentAssembly != null)
            {
                // The class name is qualified with the assembly name. Assembly "Foo" and type
                // "Bar" looks up "Foo.Bar", so the plugin class must live in that namespace.
                objectType = currentAssembly.GetType(assemblyName + "." + objType);
            }
        }
        catch { }
        try
        {
            // If we have successfully loaded the plugin type,
            // we instance the corresponding plugin object.
            if (objectType != null)
            {
                // A type that does not implement IPlugin fails at this cast, so pluginObj stays
                // null.
                pluginObj = (IPlugin)(Activator.CreateInstance(objectType));
                // Host is set right after creation, before any Connect call.
                pluginObj.Host = this;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    public bool Register(IPlugin pluginObj)
    {
        // Every plugin is accepted and nothing is stored.
        return true;
    }

    /// <summary>
    /// If a plugin has been loaded, this returns its associated UI Form
    /// </summary>
    public Form UserInterface
    {
        get
        {
            return pluginObj != null ? pluginObj.UserInterface : null;
        }
    }

    /// <summary>
    /// Call the plugin Connect method
    /// </summary>
    /// <param name="parent">Parent form to set the plugin UI to which it connects</param>
    /// <param name="sim">Current running simulation</param>
    /// <param name="path">Path to the plugin</param>
    public void Connect(Form parent, Sim sim, string path)
    {
        // Without a loaded plugin or a running simulation this does nothing.
        if ((pluginObj != null) && (sim != null))
        {
            pluginObj.Connect(parent, sim, path);
        }
    }

    /// <summary>
    /// Disconnects the plugin object
    /// </summary>
    public void Disconnect()
    {
        if (pluginObj != null)
        {
            pluginObj.Disconnect();
        }
    }
}
