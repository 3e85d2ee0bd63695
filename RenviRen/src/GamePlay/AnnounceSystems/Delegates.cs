/*
 * Declares change notifications for an announcement-system panel. All are parameterless except
 * NumberChanged, which names the changed entry by an index and a sub-index.
 */
namespace RenviRen.GamePlay.AnnounceSystems
{
    public delegate void ButtonIlluminationChanged();
    public delegate void CardInserted();
    public delegate void CardRemoved();
    public delegate void DestinationChanged();
    public delegate void NumberChanged(int index, int subIndex);
    public delegate void ReadButtonChanged();
    public delegate void ResetButtonChanged();
    public delegate void ScrollNumberTick();
    public delegate void StartButtonChanged();
    public delegate void StopButtonChanged();
    public delegate void TimeChanged();
    public delegate void TrainTypeChanged();

}
