/*
 * A Switch of type VCVL. It forwards its arguments to the base constructor with two empty strings
 * and adds no behaviour of its own.
 */
using System.Drawing;
using System.Resources;
using Common.Helpers;

namespace RenviRen.Infrastructure
{
    public class VCVLSwitch : Switch
    {
        public VCVLSwitch(int number, Point lampLocation, int speedNormal, int speedReverse, int lengthNormal, int LengthReverse, string coupledWith, string description, ResourceManager rm, XMLTree soundTree, SimTimer simTimer) :
            base(number, lampLocation, SwitchType.VCVL, speedNormal, speedReverse, lengthNormal, LengthReverse, coupledWith, description, "", "", rm, soundTree, simTimer)
        {
        }
    }
}
