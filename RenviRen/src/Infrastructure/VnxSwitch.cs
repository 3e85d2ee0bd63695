/*
 * A Switch of type VNX that keeps three light positions of its own (base, normal and reverse) and
 * passes (-1, -1) as the base lamp location. Real-life state changes are handled entirely by the
 * base class.
 */
using System.Drawing;
using Common.Helpers;
using System.Resources;

namespace RenviRen.Infrastructure
{
    public class VNXSwitch : Switch
    {
        /// <summary>
        /// Light positions set by the constructor; separate lamp points for the switch's base,
        /// normal and reverse positions.
        /// </summary>
        Point baseLocation, normalLocation, reverseLocation;
        public Point BaseLocation
        {
            get
            {
                return baseLocation;
            }
            set
            {
                baseLocation = value;
            }
        }

        public Point NormalLocation
        {
            get
            {
                return normalLocation;
            }
            set
            {
                normalLocation = value;
            }
        }

        public Point ReverseLocation
        {
            get
            {
                return reverseLocation;
            }
            set
            {
                reverseLocation = value;
            }
        }

        /// <summary>
        /// The base lamp location is (-1, -1) because this switch draws from the three light points
        /// stored here instead.
        /// </summary>
        public VNXSwitch(int number, int speedNormal, int speedReverse, int lengthNormal, int LengthReverse, string coupledWith, string description, Point baseLight, Point normalLight,
                                Point reverseLight, ResourceManager rm, XMLTree soundTree, SimTimer simTimer) :
            base(number, new Point(-1, -1), SwitchType.VNX, speedNormal, speedReverse, lengthNormal, LengthReverse,
                                                              coupledWith, description, "", "", rm, soundTree, simTimer)
        {
            this.ReverseLocation = reverseLight;
            this.NormalLocation = normalLight;
            this.BaseLocation = baseLight;
        }

        /// <summary>
        /// Calls only the base handler, so this switch keeps the Switch behaviour for real-life
        /// state changes unchanged.
        /// </summary>
        protected override void OnStateRealLifeChange(SwitchStateChangeArgs e)
        {
            base.OnStateRealLifeChange(e);
        }
    }
}
