/*
 * Declares callbacks for catenary group earthing and power changes, and one for a connector that
 * passes a Status value.
 */
namespace RenviRen.Infrastructure.Catenary
{
    public delegate void OnCatenaryEarthingChange(CatenaryGroup group);
    public delegate void OnCatenaryPowerChange(CatenaryGroup group);
    public delegate void OnStateChange(CatenaryConnector connector, CatenaryConnector.Status status);
}
