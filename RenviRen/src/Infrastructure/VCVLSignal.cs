/*
 * A Signal subclass that fixes most base constructor arguments, including the AnyVert danger-label
 * orientation. It records the given direction as VCVLDirection.
 */
using System.Drawing;
using RenviRen.UI;
using System.Resources;
using Common.Helpers;

namespace RenviRen.Infrastructure
{
    public class VCVLSignal : Signal
    {
        public VCVLSignal(int number, Point location, Signal.SignalType type, string description, int visibleAt, Direction signaldirection, ResourceManager rm, XMLTree soundTree, int maxSpeed):
            base(number, location, type, false, false, false, description, DangerLabel.OrientationType.AnyVert, visibleAt, false, rm, soundTree, maxSpeed, 0, 1000, 120,120, false, false)
        {            
            this.VCVLDirection = signaldirection;
        }
    }
}
