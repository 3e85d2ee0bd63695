/*
 * Pairs a switch key's identifying string with the SwitchKeyState it holds in a scenario.
 */
using RenviRen.UI.Buttons;

namespace RenviRen.Simulation.Scenarios
{
	/// <summary>
	/// Structure for switchkey
	/// </summary>
	public struct ScenarioSwitchKeys
	{
		public string key;
		public SwitchKeyState state;
		public ScenarioSwitchKeys(string key, SwitchKeyState state)
		{
			this.state = state;
			this.key = key;
		}

	}
}
