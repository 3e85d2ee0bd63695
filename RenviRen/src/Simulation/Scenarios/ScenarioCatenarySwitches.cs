/*
 * Holds the saved name, connector status and danger flag of one catenary switch in a scenario.
 */
using RenviRen.Infrastructure.Catenary;

namespace RenviRen.Simulation.Scenarios
{
	/// <summary>
	/// Structure for catenary switches.
	/// </summary>
	public struct ScenarioCatenarySwitches
	{
		public string name;
		public CatenaryConnector.Status status;
		public bool danger;

		public ScenarioCatenarySwitches(string name, CatenaryConnector.Status status, bool danger)
		{
			this.status = status;
			this.name = name;
			this.danger = danger;
		}
	}
}
