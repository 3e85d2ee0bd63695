/*
 * Binds one Stop and one Thru button, points each button's Pair back at this object, and reports
 * which of the two is lit. Predecessor links pairs into the chain that a StopThruList keeps.
 */
using System;
using System.Collections.Generic;

namespace RenviRen.UI.Buttons
{
    class StopThruPair
    {
        private StopThruPair predecessor;
        private StopThru stopButton;
        private StopThru thruButton;
        public StopThruPair Predecessor { get { return predecessor; } set { predecessor = value; } }
        public StopThru StopButton { get { return stopButton; } set { stopButton = value; } }
        public StopThru ThruButton { get { return thruButton; } set { thruButton = value; } }

        public StopThruList List { get; set; }


        /// <summary>
        /// This overload leaves List null. Both constructors overwrite any Pair the buttons held
        /// before.
        /// </summary>
        public StopThruPair(StopThru stopButton, StopThru thruButton)
        {
            StopButton = stopButton;
            ThruButton = thruButton;

            StopButton.Pair = this;
            ThruButton.Pair = this;
        }

        public StopThruPair(StopThru stopButton, StopThru thruButton, StopThruList list)
        {
            StopButton = stopButton;
            ThruButton = thruButton;
            StopButton.Pair = this;
            ThruButton.Pair = this;

            List = list;
        }

        internal StopThruValue SelectedValue
        {
            get
            {
                // Both buttons lit raises an exception instead of picking one. Neither lit gives
                // None.
                if (StopButton.Lit && ThruButton.Lit) throw new Exception("StopThruPair " + StopButton.ID + " / " + ThruButton.ID + " has BOTH buttons lit!");
                if (StopButton.Lit) return StopThruValue.Stop;
                if (ThruButton.Lit) return StopThruValue.Thru;
                return StopThruValue.None;
            }
        }

        /// <summary>
        /// ToString goes through SelectedValue, so it throws in the same both-lit case.
        /// </summary>
        public override string ToString()
        {
            return SelectedValue.ToString();
        }
    }
}
