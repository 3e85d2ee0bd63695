/*
 * Declares the callback signatures through which multiplayer state changes are passed around. Each
 * returns void and carries one kind of update: a single packet-like object, an array or list of
 * them, or raw values such as tile coordinates and bytes. Some pair the data with extra context,
 * such as a change kind, an index or a user name.
 */
using System.Collections.Generic;
using System.Drawing;
using Common.Multiplayer.MPTypes;
using Common.Network.Packets;
using Common.TileTypes;
using Common.VectorUI;

namespace Common.Multiplayer
{
    public delegate void CommunicationDataUpdate(Communication data);
    public delegate void PanelDataUpdate(PanelUpdate data);
    /// <summary>
    /// The array form hands over several panel updates in one call instead of one call per
    /// PanelUpdate.
    /// </summary>
    public delegate void SuperPanelDataUpdate(PanelUpdate[] dataarray);
    public delegate void CurrentTrainsUpdate(List<TrainCurrent> data);
    public delegate void EngineeringUpdate(List<Engineering> data);
    public delegate void UpcomingTrainsUpdate(List<TrainUpcoming> data);
    /// <summary>
    /// The BlinkChange argument travels with the Blinking data, so a handler can tell what kind of
    /// change arrived.
    /// </summary>
    public delegate void BlinkUpdate(Blinking data, BlinkChange change);
    public delegate void DescriptorUpdate(TrainDescriptors data);
    public delegate void TelerailUpdate(CommSystemUpdate data);
    public delegate void TelerailCommandReceived(CommSystemCommand command);
    public delegate void GroupBtnUpdate(GroupButtonUpdate data);
    public delegate void OnCollarUpdate(string button, CollarKind kind);
    public delegate void ConvoButtonsReadyToSend(ConvoUpdate data);
    public delegate void LocationPanelStateReadyToSend(CommSystemLocationUpdate data);
    public delegate void RequestTrainChoices(string username, string buttonID, List<TrainChoice> trains);
    public delegate void DispatcherItemsUpdate(int index, DispatcherItem[] items, DispatcherProperties props);
    public delegate void KnownTrainIDChange(TrainIDListUpdatePacket.TrainIDListAction action, List<string> ids);
    /// <summary>
    /// Takes no arguments, so a handler has to read the current train IDs itself.
    /// </summary>
    public delegate void VectorTrainIDChange();
    /// <summary>
    /// X and Y give the tile position, and data holds that tile's bytes.
    /// </summary>
    public delegate void VectorTileChange(int X, int Y, byte[] data);
    /// <summary>
    /// The dictionary is a reference argument, so a handler can fill it with the graphics for the
    /// requested tile points.
    /// </summary>
    public delegate void OnRequestTileDataToSend(List<Point> tiles, Dictionary<Point, VectorGraphic> data);
    public delegate void OnMultiTileUpdate(byte[] data);
    public delegate void OnUpdateSignal(MPSignal signal);
    public delegate void OnUpdateSwitch(MPSwitch sw);
    public delegate void OnUpdateTrack(MPTrack track);
    public delegate void OnUpdateDistantSignal(MPDistantSignal dist);
    public delegate void OnUpdateRRCrossing(MPRRCrossing xing);
    public delegate void OnMagnetUpdate(List<MPMagnet> magnets);
    public delegate void OnZNP801Changed(string value, bool blink);
}
