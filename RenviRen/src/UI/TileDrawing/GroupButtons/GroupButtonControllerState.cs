/*
 * Answers whether named group buttons are pressed by asking a GroupButtonController every time a
 * property is read, so nothing is cached. Every named property passes a fixed key to GetState,
 * which returns false for keys that ControllerItems does not hold and otherwise asks Active.
 * Active switches on the controller's tempMultiplayerMode: outside it the button's own Active flag
 * decides, and inside it membership of tempMultiPlayerGroupButtons decides. None applies the same
 * mode switch across all buttons at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenviRen.UI.TileDrawing.GroupButtons
{
    class GroupButtonControllerState
    {
        /// <summary>
        /// The controller whose items and multiplayer list every query reads live.
        /// </summary>
        GroupButtonController Controller;

        public GroupButtonControllerState(GroupButtonController Controller)
        {
            this.Controller = Controller;
        }

        /// <summary>
        /// Outside multiplayer mode the entry under name must be a GroupButton, because the as-cast
        /// yields null for other GroupItem kinds and reading Active on that null throws.
        /// </summary>
        private bool Active(String name)
        {
            bool active = false;

            if (!Controller.tempMultiplayerMode)
            {
                active = (Controller.ControllerItems[name] as GroupButton).Active;
            }
            else
            {
                if (Controller.tempMultiPlayerGroupButtons.Contains(name))
                {
                    active = true;
                }
            }


            return active;
        }

        private bool Defined(String name)
        {
            return Controller.ControllerItems.ContainsKey(name);
        }

        /// <summary>
        /// A name listed in tempMultiPlayerGroupButtons but absent from ControllerItems still reads
        /// as false, because Defined is checked before Active.
        /// </summary>
        private bool GetState(String code)
        {
            bool value = false;
            if (Defined(code))
            {
                value = Active(code);
            }
            return value;
        }


        /// <summary>
        /// Returns true if no button pressed. Otherwise false
        /// </summary>
        public bool None
        {
            get
            {
                bool no = true;
                if (!Controller.tempMultiplayerMode)
                {

                    // Non-button items such as counters are skipped, and the loop stops at the
                    // first active button.
                    foreach (KeyValuePair<String, GroupItem> item in Controller.ControllerItems)
                    {
                        if (item.Value is GroupButton)
                        {
                            if ((GroupButton)item.Value != null)
                            {
                                if ((GroupButton)item.Value != null && (item.Value as GroupButton).Active)
                                {
                                    no = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Here any listed name counts, defined or not, so with only an undefined name
                    // listed None is false while every named getter still returns false.
                    if (Controller.tempMultiPlayerGroupButtons.Count > 0)
                    {
                        no = false;
                    }
                }


                return no;
            }
        }

        /// <summary>
        /// Each getter reads the key BUTTON followed by its own name in upper case, and an
        /// undefined key gives false.
        /// </summary>
        public bool KWTLEFT { get { return (GetState("BUTTONKWTLEFT")); } }
        public bool KWTRIGHT { get { return (GetState("BUTTONKWTRIGHT")); } }
        public bool WGT { get { return (GetState("BUTTONWGT")); } }
        public bool WSpt { get { return (GetState("BUTTONWSPT")); } }
        public bool WESpt { get { return (GetState("BUTTONWESPT")); } }
        public bool WHT { get { return (GetState("BUTTONWHT")); } }
        public bool WAT { get { return (GetState("BUTTONWAT")); } }
        public bool WUT { get { return (GetState("BUTTONWUT")); } }
        public bool FHT { get { return (GetState("BUTTONFHT")); } }
        public bool DHT { get { return (GetState("BUTTONDHT")); } }
        public bool DRGT { get { return (GetState("BUTTONDRGT")); } }
        public bool FRT { get { return (GetState("BUTTONFRT")); } }
        public bool UFGT { get { return (GetState("BUTTONUFGT")); } }
        public bool FFRT { get { return (GetState("BUTTONFFRT")); } }
        public bool TrainDescriptor { get { return (GetState("BUTTONTRAINDESCRIPTOR")); } }
        public bool LsSpt { get { return (GetState("BUTTONLSSPT")); } }
        public bool LsESpt { get { return (GetState("BUTTONLSESPT")); } }
        public bool SGT { get { return (GetState("BUTTONSGT")); } }
        public bool HaGT { get { return (GetState("BUTTONHAGT")); } }
        public bool ErsGT { get { return (GetState("BUTTONERSGT")); } }
        public bool EaGT { get { return (GetState("BUTTONEAGT")); } }
        public bool ZbHT { get { return (GetState("BUTTONZBHT")); } }
        public bool TableOn { get { return (GetState("BUTTONTABLEON")); } }
        public bool TableOff { get { return (GetState("BUTTONTABLEOFF")); } }
        public bool SBET { get { return (GetState("BUTTONSBET")); } }
        public bool SBAT { get { return (GetState("BUTTONSBAT")); } }
        public bool BUEDET { get { return (GetState("BUTTONBUEDET")); } }
        public bool BUEDELT { get { return (GetState("BUTTONBUEDELT")); } }
        public bool BUEASPT { get { return (GetState("BUTTONBUEASPT")); } }
        public bool BUELT { get { return (GetState("BUTTONBUELT")); } }
        public bool BUEET { get { return (GetState("BUTTONBUEET")); } }
        public bool BUEFT { get { return (GetState("BUTTONBUEFT")); } }
        public bool BUEBHFT { get { return (GetState("BUTTONBUEBHFT")); } }
    }
}
