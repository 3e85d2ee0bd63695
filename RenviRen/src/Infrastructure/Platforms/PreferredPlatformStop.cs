/*
 * Where on a platform to stop. Right is the first member and therefore the default value.
 */
namespace RenviRen.Infrastructure.Platforms
{
    public enum PreferredPlatformStop
    {
        Right,
        Middle,
        Left
    }
}
