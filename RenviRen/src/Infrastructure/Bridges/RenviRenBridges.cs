/*
 * Declares the interlocking and movement states a bridge can be in.
 */
namespace RenviRen.Infrastructure.Bridges
{
    #region Enumerations
    public enum BridgeInterlockingStatus { Available, GivenAway, Token, GivenBack };
    public enum BridgeStatus { Open, Opening, Closed, Closing }
    #endregion
}
