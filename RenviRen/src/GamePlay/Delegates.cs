/*
 * Declares callbacks for engineering works, greasing, panel transmit and receive, power cycling
 * and salary, along with the EngineeringWorkType enum. The engineering callbacks each pass the
 * EngineeringWorkItem concerned. The panel send and receive callbacks come as parameterless
 * Begin/End pairs.
 */
using RenviRen.GamePlay;

namespace RenviRen.GamePlay
{
    public delegate void EngineeringCompleted(EngineeringWorkItem item);
    public enum EngineeringWorkType
    {
        CatenaryEarthing,
        Posession
    }
    public delegate void EngineeringStarted(EngineeringWorkItem item);
    public delegate void EngineeringWorksCompleted(EngineeringWorkItem item);
    public delegate void EngineeringWorksStarted(EngineeringWorkItem item);
    public delegate void EngineeringWorksUpdated(EngineeringWorkItem item);
    public delegate void GreasingUpdated(Greasing sender);
    public delegate void PanelTxRxReceiveBegin();
    public delegate void PanelTxRxReceiveEnd();
    public delegate void PanelTxRxSendBegin();
    public delegate void PanelTxRxSendEnd();
    public delegate void PowerCycleManagerStateChange();
    public delegate void SalaryChange(int newValue);
    /// <summary>
    /// Passes a reason text and the change as a delta, whereas SalaryChange passes only the new
    /// value.
    /// </summary>
    public delegate void SalaryLog(string reason, int delta);
}
