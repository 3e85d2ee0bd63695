/*
 * Defines the contract between plugins and their host. A plugin exposes a name, a host reference
 * and a form. Both sides offer Connect, which takes a parent form, the running Sim and a path, and
 * a matching Disconnect.
 */
using System.Windows.Forms;
using RenviRen.Infrastructure;
using RenviRen.Simulation;

namespace RenviRen.Plugins
{
    public interface IPlugin
    {
        /// Name of the plugin
        string Name { get; set; }

        IPluginHost Host { get; set; }

        Form UserInterface { get; set; }

        void Connect(Form Parent, Sim simulation, string path);

        void Disconnect();
    }

    public interface IPluginHost
    {
        bool Register(IPlugin ipi);

        void Connect(Form Parent, Sim simulation, string path);

        void Disconnect();
    }

    public delegate void LogEvent(System.DateTime time, string logText);
}
