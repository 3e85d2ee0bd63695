

/*
 * Declares three parameterless, void-returning delegate types for callbacks.
 */
namespace Signals_Basic
{
	public delegate void CreateNewSim();
	public delegate void CreateScenarioSim();
	public delegate void UpdateAvailable();
}
