/*
 * Reports which keys of a number entry controller are currently pressed, reading them from the
 * controller on every property access and caching nothing. Every single-key property passes a
 * fixed key to GetState, which checks that the key is in ControllerItems and then asks Active.
 * Active picks its source from the controller's tempMultiplayerMode flag. In normal mode it reads
 * the GroupButton's Active flag, and in multiplayer mode it checks whether the key appears in
 * tempMultiPlayerCommands. The grouped properties OR several single keys together, and
 * MemoryButtonPressed scans all keys for a numbered memory button.
 */
using System.Collections.Generic;

namespace RenviRen.UI.TileDrawing.GroupButtons
{
    internal class NumberEntryControllerState
    {
        /// <summary>
        /// Controller whose items and mode flags are read on every query; this object keeps no copy
        /// of them, so each result follows the controller's current state.
        /// </summary>
        private NumberEntry.NumberEntryController Controller;

        public NumberEntryControllerState(NumberEntry.NumberEntryController Controller)
        {
            this.Controller = Controller;
        }

        #region private bauelement
        /// <summary>
        /// In normal mode the result is the Active flag of the item stored under name, so the key
        /// must exist and name a GroupButton. In multiplayer mode the items are not consulted, and
        /// the key counts as pressed only if tempMultiPlayerCommands contains it.
        /// </summary>
        private bool Active(string name)
        {
            bool Result = false;
            if (!Controller.tempMultiplayerMode)
            {
                Result = (Controller.ControllerItems[name] as GroupButton).Active;
            }
            else
            {
                if (Controller.tempMultiPlayerCommands.Contains(name))
                {
                    Result = true;
                }
            }

            return Result;
        }

        private bool Defined(string name)
        {
            return Controller.ControllerItems.ContainsKey(name);
        }

        /// <summary>
        /// Guards Active, so an unknown code returns false instead of reaching the dictionary
        /// indexer. The check also applies in multiplayer mode, so a command listed only in
        /// tempMultiPlayerCommands is ignored unless ControllerItems also has that key.
        /// </summary>
        private bool GetState(string code)
        {
            bool Result = false;
            if (Defined(code))
            {
                Result = Active(code);
            }

            return Result;
        }
        #endregion

        #region Status

        /// <summary>
        /// True when no GroupButton in ControllerItems is active; items of other GroupItem types
        /// are skipped. In multiplayer mode the loop is skipped, so the result is always true
        /// whatever tempMultiPlayerCommands holds.
        /// </summary>
        public bool None
        {
            get
            {
                // Starting at true makes an empty dictionary report that nothing is pressed.
                bool Result = true;
                if (!Controller.tempMultiplayerMode)
                {
                    foreach (KeyValuePair<string, GroupItem> gb in Controller.ControllerItems)
                    {
                        if (gb.Value is GroupButton)
                        {
                            if ((gb.Value as GroupButton).Active)
                            {
                                Result = false;
                                // One active button settles the answer, so the scan stops there.
                                break;
                            }
                        }
                    }
                }

                return Result;
            }
        }
        #endregion
        #region Einzeltasten
        #region LGT...
        /// <summary>
        /// Each single-key property below passes its fixed key to GetState, so a key missing from
        /// ControllerItems simply reads as false.
        /// </summary>
        public bool LGT
        {
            get
            {
                return GetState("BUTTONLGT");
            }
        }

        public bool RuT
        {
            get
            {
                return GetState("BUTTONRUT");
            }
        }

        /// <summary>
        /// Reads the same key as BUTTONATK further down, so both properties always return the same
        /// value.
        /// </summary>
        public bool ATK
        {
            get
            {
                return GetState("BUTTONATK");
            }
        }

        public bool WST
        {
            get
            {
                return GetState("BUTTONWST");
            }
        }

        public bool BUTTONTRAIN3LEFTNODELETION
        {
            get
            {
                return GetState("BUTTONTRAIN3LEFTNODELETION");
            }
        }

        public bool BUTTONTRAIN2LEFTNODELETION
        {
            get
            {
                return GetState("BUTTONTRAIN2LEFTNODELETION");
            }
        }

        public bool BUTTONTRAIN1LEFTNODELETION
        {
            get
            {
                return GetState("BUTTONTRAIN1LEFTNODELETION");
            }
        }

        public bool BUTTONSHUNTLEFTNODELETION
        {
            get
            {
                return GetState("BUTTONSHUNTLEFTNODELETION");
            }
        }

        public bool BUTTONTRAIN3LEFT
        {
            get
            {
                return GetState("BUTTONTRAIN3LEFT");
            }
        }

        public bool BUTTONTRAIN2LEFT
        {
            get
            {
                return GetState("BUTTONTRAIN2LEFT");
            }
        }

        public bool BUTTONTRAIN1LEFT
        {
            get
            {
                return GetState("BUTTONTRAIN1LEFT");
            }
        }

        public bool BUTTONSHUNTLEFT
        {
            get
            {
                return GetState("BUTTONSHUNTLEFT");
            }
        }

        public bool BUTTONTRAIN3RIGHTNODELETION
        {
            get
            {
                return GetState("BUTTONTRAIN3RIGHTNODELETION");
            }
        }

        public bool BUTTONTRAIN2RIGHTNODELETION
        {
            get
            {
                return GetState("BUTTONTRAIN2RIGHTNODELETION");
            }
        }

        public bool BUTTONTRAIN1RIGHTNODELETION
        {
            get
            {
                return GetState("BUTTONTRAIN1RIGHTNODELETION");
            }
        }

        public bool BUTTONSHUNTRIGHTNODELETION
        {
            get
            {
                return GetState("BUTTONSHUNTRIGHTNODELETION");
            }
        }

        public bool BUTTONTRAIN3RIGHT
        {
            get
            {
                return GetState("BUTTONTRAIN3RIGHT");
            }
        }

        public bool BUTTONTRAIN2RIGHT
        {
            get
            {
                return GetState("BUTTONTRAIN2RIGHT");
            }
        }

        public bool BUTTONTRAIN1RIGHT
        {
            get
            {
                return GetState("BUTTONTRAIN1RIGHT");
            }
        }

        public bool BUTTONSHUNTRIGHT
        {
            get
            {
                return GetState("BUTTONSHUNTRIGHT");
            }
        }

        public bool BUTTONATK
        {
            get
            {
                return GetState("BUTTONATK");
            }
        }
        #endregion

        #region Signals
        public bool SGT
        {
            get
            {
                return GetState("BUTTONSGT");
            }
        }

        public bool LsSpT
        {
            get
            {
                return GetState("BUTTONLSSPT");
            }
        }

        public bool LsESpT
        {
            get
            {
                return GetState("BUTTONLSESPT");
            }
        }

        public bool HaGT
        {
            get
            {
                return GetState("BUTTONHAGT");
            }
        }

        public bool WGT
        {
            get
            {
                return GetState("BUTTONWGT");
            }
        }

        public bool SBET
        {
            get
            {
                return GetState("BUTTONSBET");
            }
        }

        public bool FFRT
        {
            get
            {
                return GetState("BUTTONFFRT");
            }
        }

        public bool SBAT
        {
            get
            {
                return GetState("BUTTONSBAT");
            }
        }
        #endregion

        #region Routes
        public bool GSpT
        {
            get
            {
                return GetState("BUTTONGSPT");
            }
        }

        public bool GESpT
        {
            get
            {
                return GetState("BUTTONGESPT");
            }
        }

        public bool WSPT
        {
            get
            {
                return GetState("BUTTONWSPT");
            }
        }

        public bool WESPT
        {
            get
            {
                return GetState("BUTTONWESPT");
            }
        }
        #endregion

        #region Switches
        public bool KWTLeft
        {
            get
            {
                return GetState("BUTTONKWTLEFT");
            }
        }

        public bool KWTRight
        {
            get
            {
                return GetState("BUTTONKWTRIGHT");
            }
        }
        #endregion

        #region Free Drive
        public bool BUEDET
        {
            get
            {
                return GetState("BUTTONBUEDET");
            }
        }

        public bool BUEDELT
        {
            get
            {
                return GetState("BUTTONBUEDELT");
            }
        }

        public bool BUEET
        {
            get
            {
                return GetState("BUTTONBUEET");
            }
        }

        public bool BUEFT
        {
            get
            {
                return GetState("BUTTONBUEFT");
            }
        }
        #endregion
        #endregion

        #region Übergeordnete Tasten
        /// <summary>
        /// Combines the two KWT keys with WGT, WSPT and WESPT, which are declared under the Signals
        /// and Routes regions, so this grouping does not follow the regions.
        /// </summary>
        public bool SwitchButtonPressed
        {
            get
            {
                bool Result = false;
                if (KWTLeft || KWTRight || WGT || WSPT || WESPT)
                {
                    Result = true;
                }

                return Result;
            }
        }

        /// <summary>
        /// Covers SGT, HaGT, both LsSpT variants, SBET and SBAT; WGT and FFRT from the same region
        /// are counted by the switch and route groups instead.
        /// </summary>
        internal bool SignalButtonPressed
        {
            get
            {
                bool Result = false;
                if (SGT || HaGT || LsESpT || LsSpT || SBET || SBAT)
                {
                    Result = true;
                }

                return Result;
            }
        }

        /// <summary>
        /// FFRT, declared under Signals, counts as a route key here.
        /// </summary>
        internal bool RouteButtonPressed
        {
            get
            {
                bool Result = false;
                if (GSpT || GESpT || FFRT)
                {
                    Result = true;
                }

                return Result;
            }
        }

        /// <summary>
        /// True if any of the four BUE keys reads active.
        /// </summary>
        internal bool RRxButtonPressed
        {
            get
            {
                bool Result = false;
                if (BUEFT || BUEDET || BUEDELT || BUEET)
                {
                    Result = true;
                }

                return Result;
            }
        }
        #endregion

        /// <summary>
        /// Finds the first active key starting with MEMORYBUTTON, in the dictionary's enumeration
        /// order, and returns its number through memoryButton. If no such key is active or none of
        /// them parses, it returns false and memoryButton stays -1.
        /// </summary>
        internal bool MemoryButtonPressed(out int memoryButton)
        {
            bool Result = false;
            memoryButton = -1;
            foreach (KeyValuePair<string, GroupItem> gbe in Controller.ControllerItems)
            {
                if (gbe.Key.StartsWith("MEMORYBUTTON"))
                {
                    // Active is called without Defined because the key comes from ControllerItems
                    // itself; in multiplayer mode this still checks tempMultiPlayerCommands.
                    if (Active(gbe.Key))
                    {
                        // Drops the prefix plus one more character at the start and one character
                        // at the end. For a key such as MEMORYBUTTON_12_ of length 16, the start
                        // index is 13 and the count is 16 - 12 - 2 = 2, giving "12". A matching
                        // key needs at least two characters after the prefix, or the count goes
                        // negative and Substring throws.
                        string s = gbe.Key.Substring("MEMORYBUTTON".Length + 1, gbe.Key.Length - "MEMORYBUTTON".Length - 2);
                        int i = -1;
                        // A non-numeric middle part does not end the search; the loop moves on to
                        // the next key.
                        if (int.TryParse(s, out i))
                        {
                            memoryButton = i;
                            Result = true;
                            break;
                        }
                    }
                }
            }

            return Result;
        }
    }
}
