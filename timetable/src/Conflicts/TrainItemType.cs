/*
 * Three item kinds; a field left unset defaults to Undefined, the zero value.
 */
namespace Conflicts
{
    public enum TrainItemType
    {
        Undefined,
        Consist,
        TimeTableItem
    }
}
