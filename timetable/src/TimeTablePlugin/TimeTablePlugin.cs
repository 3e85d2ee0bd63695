using System.Windows.Forms;
using RenviRen.Plugins;
using RenviRen.Simulation;

namespace timetable
{
    /// <summary>
    /// The time-distance diagram plug-in: connecting it to a simulation creates its viewer window,
    /// which the program shows as the plug-in's user interface.
    /// </summary>
    public class TimeTablePlugin : IPlugin
    {
        public string Name { get; set; } = "timetable";

        public IPluginHost Host { get; set; }

        public Form UserInterface { get; set; }

        public void Connect(Form Parent, Sim simulation, string path)
        {
            UserInterface = new global::TimeTablePlugin.ViewerForm(Parent, simulation);
        }

        public void Disconnect()
        {
            if (UserInterface != null)
            {
                UserInterface.Close();
                UserInterface.Dispose();
                UserInterface = null;
            }
        }
    }
}
