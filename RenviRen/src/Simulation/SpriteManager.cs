using System.Collections.Generic;
using Yarrow;

namespace RenviRen.Simulation
{
    /// <summary>
    /// The catalog of panel sprites, by identifier: the bundle-relative name with spaces for
    /// backslashes, a space and the bundle offset (as PanelMagnet builds it). No sprite bundle ships
    /// with the station data and nothing registers a sprite, so a lookup finds none.
    /// </summary>
    public class SpriteManager
    {
        private readonly Dictionary<string, UpdatableSprite> catalog = new Dictionary<string, UpdatableSprite>();

        /// <summary>
        /// The sprite of that identifier, or null when the catalog has none.
        /// </summary>
        public UpdatableSprite GetItemFromCatalog(string spriteId, Sim sim, float scale)
        {
            UpdatableSprite sprite;
            catalog.TryGetValue(spriteId, out sprite);
            return sprite;
        }
    }
}
