/*
 * Links an item to its Bridge group and reads route safety from that group.
 */
namespace RenviRen.Infrastructure.Bridges
{
   public class BridgeItem
    {
        #region fields
       private Bridge bridgeGroup;
        #endregion

        #region properties
        public Bridge BridgeGroup { get { return bridgeGroup; } set { bridgeGroup = value; } }
        /// <summary>
        /// Needs BridgeGroup set first; reading this with a null group throws.
        /// </summary>
        public bool IsSafeForRoute { get { if (BridgeGroup.Safe) return true; else return false; } }
        #endregion
    }
}
