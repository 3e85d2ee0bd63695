/*
 * Groups Stop/Thru button pairs for one signal, keeping them in the order they were added. Each
 * pair is chained to the pair added before it, and presses on the pair's buttons are forwarded as
 * buttonPressed. CanReceiveInput decides whether a pressed button may light, and StopThru.Press
 * asks it first when its track has such a list. AsList and StopTracks read the pairs' selected
 * values in order, and Reset unlights every button.
 */
using System.Collections.Generic;

namespace RenviRen.UI.Buttons
{
    public class StopThruList
    {
        List<StopThruPair> pairs;
        private List<StopThruPair> Pairs { get { return pairs; } set { pairs = value; } }

        public event StopThruMultiplePressed buttonPressed;

        Signal relevantSignal;

        /// <summary>
        /// Gets or sets the main signal that owns this list.
        /// </summary>
        public Signal RelevantSignal 
        {
            get { return relevantSignal; }
            set { relevantSignal = value; }
        }

        public StopThruList()
        {
            Pairs = new List<StopThruPair>();
        }

        public void Add(StopThru stopButton, StopThru thruButton)
        {
            StopThruPair pair = new StopThruPair(stopButton, thruButton, this);

            // Only the stop button's stop event and the thru button's thru event are hooked.
            // Adding the same button again subscribes it twice, so buttonPressed would fire twice
            // per press.
            stopButton.onStopPress += new OnStopButtonPress(stopButton_onStopPress);
            thruButton.onThruPress += new OnThruButtonPress(thruButton_onThruPress);

            // The new pair points back to the last pair added, so the pairs form a chain in add
            // order. The first pair has no predecessor.
            if (Pairs.Count > 0)
            {
                pair.Predecessor = Pairs[Pairs.Count - 1];
            }

            Pairs.Add(pair);
        }

        void thruButton_onThruPress(StopThru button)
        {
            ButtonPressed(button);
        }

        void stopButton_onStopPress(StopThru button)
        {
            ButtonPressed(button);
        }

        private void ButtonPressed(StopThru button)
        {
            if (buttonPressed != null)
            {
                buttonPressed(button, this);
            }
        }

        public bool CanReceiveInput(StopThru button)
        {
            bool set = false;
            // A single pair always accepts input. With no pairs, or with a button found in no
            // pair, the result stays false.
            if (Pairs.Count > 1)
            {
                for (int i = 0; i < Pairs.Count; i++)
                {
                    if (ReferenceEquals(Pairs[i].ThruButton, button) || ReferenceEquals(Pairs[i].StopButton, button))
                    {
                        // Only the immediate predecessor is checked. For pairs A, B and C, a press
                        // on C is refused while both B buttons are dark, and accepted once B's
                        // Stop is lit, whatever A shows.
                        if (Pairs[i].Predecessor != null)
                        {
                            if (!Pairs[i].Predecessor.StopButton.Lit && !Pairs[i].Predecessor.ThruButton.Lit)
                            {
                                continue;
                            }
                        }
                        set = true;
                        break;
                    }
                }
            }
            else if (Pairs.Count == 1)
            {
                set = true;
            }
            return set;
        }

        /// <summary>
        /// Gives one entry per pair in add order. SelectedValue throws if a pair has both buttons
        /// lit.
        /// </summary>
        internal List<StopThruValue> AsList()
        {
            List<StopThruValue> var = new List<StopThruValue>();
            foreach (StopThruPair pair in Pairs)
            {
                var.Add(pair.SelectedValue);
            }
            return var;
        }

        /// <summary>
        /// Only pairs set to Stop contribute, each giving its stop button's section track and
        /// expiry time. For example, values Stop, Thru, Stop give two packages.
        /// </summary>
        internal IEnumerable<StopThru.Package> StopTracks
        {
            get
            {
                List<StopThru.Package> packs = new List<StopThru.Package>();

                foreach (StopThruPair pair in Pairs)
                {
                    if (pair.SelectedValue == StopThruValue.Stop)
                    {
                        packs.Add(new StopThru.Package(pair.StopButton.SectionTrack, pair.StopButton.ExpiryTime));
                    }
                }
                return packs;
            }
        }

        public override string ToString()
        {
            return this.GetType().Name + " Items: " + Pairs.Count;
        }

        /// <summary>
        /// Unlighting a button through Lit also unlights its Partner, if one is set.
        /// </summary>
        internal void Reset()
        {
            foreach (StopThruPair pair in Pairs)
            {
                pair.StopButton.Lit = false;
                pair.ThruButton.Lit = false;
            }
        }

        public void Save(Serialization.SimLoadSave saveObj)
        {
        }
    }
}
