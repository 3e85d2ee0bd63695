/*
 * Model behind a panel of location buttons that turns button presses into comm-system calls and
 * keeps each button's lit/pressed state. It builds its buttons from a comma-separated resource and
 * registers each button ID as a dynamic channel in the comm system. Calls waiting in each button's
 * queue in CommSystem.DynamicIncoming make that button blink on every simulation timer tick. A
 * press either answers the call at the head of the queue, places an outgoing call, or acts as one
 * of the END, CALL and SILENCE controls. Outgoing calls are enqueued into the same per-button
 * queues with CallingOut set, so the cancel and end paths find the active conversation by scanning
 * those queues. Every state change goes to the panel through ButtonChanged, and most are also sent
 * to the multiplayer layer as a GetState snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Resources;
using RenviRen.UI.HengeloComm;
using RenviRen.UI.HengeloComm.UI;
using RenviRen.Comm;
using RenviRen.Infrastructure;
using RenviRen.Vehicles;
using RenviRen.Simulation;
using RenviRen.Interlocking;
using RenviRen.Properties;
using Common.Multiplayer.MPTypes;
using Common.Helpers;

namespace RenviRen.UI.HengeloComm_Gray
{
    public class HglLocationModel
    {
        /// <summary>
        /// Seconds of simulation time between blink toggles at normal speed. ToggleBlinkingLights
        /// stretches this interval when the speed multiplier is above 3.
        /// </summary>
        double BLINK_RATE = 0.8;

        /// <summary>
        /// IDs of the special-function buttons. Each is compared with LocationButton.ID, which is
        /// read from the button resource.
        /// </summary>
        string EMERGENCY = "EMERGENCY";
        string CALL_END = "END";
        string CALL_BEGIN = "CALL";
        string SILENCE = "SILENCE";
        string OPERATOR = "OPERATOR";
        string ALARM = "ALARM";

        /// <summary>
        /// Pixel Y of each button row, indexed by the row field of the resource. A row outside 0 to
        /// 4 throws IndexOutOfRangeException in PlaceButtonDE.
        /// </summary>
        int[] COLUMN_Y = new int[5] { 4, 40, 76, 112, 148 };
        /// <summary>
        /// Horizontal spacing and left margin for columns 0 and 1. The SECOND_COL_SPACE and
        /// LEFT_BUTTON_MARGIN_MAIN pair below is used for column 2 and up.
        /// </summary>
        const int FIRST_COL_SPACE = 34;
        const int LEFT_BUTTON_MARGIN = 12;
        const int SECOND_COL_SPACE = 32;
        const int LEFT_BUTTON_MARGIN_MAIN = 30;
        /// <summary>
        /// Every button's bounds use this size, whatever its row or column.
        /// </summary>
        internal static Size BUTTON_SZ = new Size(33, 27);
        /// <summary>
        /// MaxValue marks that blinking has not started yet. The first tick replaces it with the
        /// current simulation time.
        /// </summary>
        DateTime blinkTime = DateTime.MaxValue;

        /// <summary>
        /// Deadline in wall-clock time (DateTime.Now, not simulation time) for clearing the panel
        /// title. MaxValue means no clearing is pending.
        /// </summary>
        DateTime TimeToKillTitleText = DateTime.MaxValue;

        HglLocationPanel panel;
        /// <summary>
        /// Paired by index with LIGHT: index 0 is the white light and index 1 is the red light.
        /// </summary>
        internal Point[] LIGHT_LOCATION = new Point[2] { new Point(10, 51), new Point(47, 51) };
        internal Bitmap[] LIGHT = new Bitmap[2] { new Bitmap(Resources.white_illum), new Bitmap(Resources.red_illum) };

        /// <summary>
        /// Backing fields for the RedLight and WhiteLight properties.
        /// </summary>
        bool redLight, whiteLight;
        /// <summary>
        /// Buttons keyed by ID. When the resource holds duplicate IDs, the first one loaded wins.
        /// </summary>
        internal Dictionary<string, LocationButton> buttons;

        /// <summary>
        /// The order of the calls matters: ReconfigCommSystem and the event handlers hooked up by
        /// Connect both read the buttons dictionary, so LoadButtons must run first.
        /// </summary>
        internal HglLocationModel(HglLocationPanel userInterface, RenviRen.Comm.CommSystem commSystem)
        {
            this.Panel = userInterface;
            this.CommSystem = commSystem;
            LoadButtons();
            ReconfigCommSystem();
            Connect();
        }

        /// <summary>
        /// The comm-system events keep button lights in step with the incoming queues. The timer
        /// tick drives blinking and the clearing of the title text.
        /// </summary>
        private void Connect()
        {
            CommSystem.dynamicIncomingCallsChanged += new DynamicIncomingCallsChanged(CommSystem_dynamicIncomingCallsChanged);
            CommSystem.onCallerCancelsDynamicIncoming += new CallerCancelsDynamicIncoming(CommSystem_onCallerCancelsDynamicIncoming);
            CommSystem.simulation.timer.OnTick += new Common.Helpers.SimTimerTick(timer_OnTick);
        }

        /// <summary>
        /// A caller hanging up changes which buttons are lit or flashing, so the new snapshot is
        /// pushed to multiplayer.
        /// </summary>
        void CommSystem_onCallerCancelsDynamicIncoming()
        {
            commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
        }

        /// <summary>
        /// Removing with a fresh delegate instance works because delegates compare equal when their
        /// target and method match. Any exception during removal is swallowed.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                CommSystem.dynamicIncomingCallsChanged -= new DynamicIncomingCallsChanged(CommSystem_dynamicIncomingCallsChanged);
                CommSystem.onCallerCancelsDynamicIncoming -= new CallerCancelsDynamicIncoming(CommSystem_onCallerCancelsDynamicIncoming);
            }
            catch
            { }
        }

        /// <summary>
        /// Blinking uses simulation time, while the title timeout is checked against wall-clock
        /// time.
        /// </summary>
        void timer_OnTick(object sender, EventArgs e)
        {
            ToggleBlinkingLights();
            if (DateTime.Now > TimeToKillTitleText)
                ClearWindowText();
        }

        /// <summary>
        /// Raised when the queue for id changes. A button with waiting calls is lit steadily and
        /// the new state is published; otherwise it is only dimmed, with no multiplayer update.
        /// </summary>
        void CommSystem_dynamicIncomingCallsChanged(string id)
        {
            if (HasWaitingCalls(id))
            {
                Illuminate(id);
                commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
            }
            else
                Dim(id);
            // The form rechecks its auto-hide conditions on both paths, because the set of waiting
            // calls has just changed.
            commSystem.simulation.hglLocationForm.RecheckAutoHideConditions();
        }

        /// <summary>
        /// Creates a dynamic channel for each button ID the comm system does not yet know, and
        /// flags buttons whose ID is a reserved channel name. Reserved buttons never blink, never
        /// count as having waiting calls, and neither answer nor place calls from Press.
        /// </summary>
        private void ReconfigCommSystem()
        {
            Dictionary<string, LocationButton>.Enumerator locEnum = buttons.GetEnumerator();
            while (locEnum.MoveNext())
            {
                if (!CommSystem.ContainsDynamicChannel(locEnum.Current.Key))
                    CommSystem.AddDynamicChannel(locEnum.Current.Key);

                if (CommSystem.ReservedChannelName(locEnum.Current.Key))
                {
                    locEnum.Current.Value.isReserved = true;
                }
            }
        }

        /// <summary>
        /// Each record holds the row, the column, the quoted ID, the quoted label, the color word,
        /// and then any number of "key:name" localised-name fields. For example, the record
        /// 0,2,"ALARM","Alarm",RED gives row 0 and column 2, so PlaceButtonDE returns (2*32+30, 4)
        /// = (94, 4).
        /// </summary>
        private void LoadButtons()
        {
            buttons = new Dictionary<string, LocationButton>();

            // The button table is the panel resource string named "buttondata".
            string resKey = CommSystem.simulation.rmPanel.GetString("buttondata");

            List<List<string>> parced = Common.Parsing.Parser.ParseCommaSeparatedResource(resKey);
            // Used to strip the double quotes around the ID and label fields.
            char[] trimChars = new char[1] { '"' };
            foreach (List<string> csv in parced)
            {
                int row = Convert.ToInt32(csv[0]);
                int col = Convert.ToInt32(csv[1]);
                LocationButton button = new LocationButton();
                // Color words are compared case-sensitively. Any word not matched here, including
                // a misspelling, falls through to White.
                if (csv[4] == "RED")
                {
                    button.color = ButtonColors.Red;
                }
                else if (csv[4] == "GREEN")
                {
                    button.color = ButtonColors.Green;
                }
                else if (csv[4] == "BLUE")
                {
                    button.color = ButtonColors.Blue;
                }
                else if (csv[4] == "BLUEWHITE")
                {
                    button.color = ButtonColors.BlueWhite;
                }
                else if (csv[4] == "ORANGE")
                {
                    button.color = ButtonColors.Orange;
                }
                else if (csv[4] == "YELLOW")
                {
                    button.color = ButtonColors.Yellow;
                }
                else// WHITE
                    button.color = ButtonColors.White;

                button.ID = csv[2].Trim(trimChars);
                // Turns the literal backslash-r-backslash-n text in the resource into a real line
                // break, so labels can span two lines.
                button.text = csv[3].Trim(trimChars).Replace("\\r\\n", "\r\n");
                // Fields from index 5 on are split at ':'. A field that does not give exactly two
                // parts, such as one with a colon inside the name, is skipped. A repeated key
                // overwrites the earlier value.
                for (int i = 5; i < csv.Count; i++)
                {
                    string[] keyvalue = csv[i].Split(':');
                    if (keyvalue.Length == 2)
                    {
                        button.LocalisedNames[keyvalue[0]] = keyvalue[1];
                    }
                }

                Point buttonLocation = PlaceButtonDE(row, col);
                button.bounds = new Rectangle(buttonLocation, BUTTON_SZ);

                // Buttons start neither pressed nor lit. Lighting comes later from incoming calls
                // or presses.
                button.state = ButtonState.Normal;
                // A duplicate ID is skipped silently, so only the first record with that ID shapes
                // the button.
                if (!buttons.ContainsKey(button.ID))
                    buttons.Add(button.ID, button);
            }
        }

        /// <summary>
        /// Columns 0 and 1 use a 34-pixel pitch from a 12-pixel margin, giving x = 12 and 46.
        /// Column 2 and up use a 32-pixel pitch from 30, giving x = 94, 126 and so on. This leaves
        /// a wider gap between columns 1 and 2 than anywhere else.
        /// </summary>
        private Point PlaceButtonDE(int row, int col)
        {
            Point position = Point.Empty;
            if (col < 2)
            {
                position = new Point(col * FIRST_COL_SPACE +LEFT_BUTTON_MARGIN, COLUMN_Y[row]);
            }
            else
                position = new Point(col * SECOND_COL_SPACE +LEFT_BUTTON_MARGIN_MAIN, COLUMN_Y[row]);
            return position;
        }

        /// <summary>
        /// True when every bit of toCompare is set in toTest. For example, Pressed|Lit tested
        /// against Pressed is true, and Lit tested against Pressed is false.
        /// </summary>
        private bool Test(ButtonState toTest, ButtonState toCompare)
        {
            return ((toTest & toCompare) == toCompare);
        }

        /// <summary>
        /// True only for a known, non-reserved button whose queue exists and is not empty. Unlike
        /// ButtonBlinks, it ignores whether the head call is answered, calling out or delayed.
        /// </summary>
        private bool HasWaitingCalls(string id)
        {
            bool waitingCalls = false;
            if (buttons.ContainsKey(id))
            {
                LocationButton aButton = buttons[id];
                if (!aButton.isReserved)
                    if (CommSystem.DynamicIncoming.ContainsKey(aButton.ID))
                        if (CommSystem.DynamicIncoming[aButton.ID].Count > 0)
                            waitingCalls = true;
            }
            return waitingCalls;
        }

        /// <summary>
        /// Called by the WhiteLight setter. It has no body, so setting the property only stores the
        /// value.
        /// </summary>
        private void WhiteLightChanged()
        {
        }

        /// <summary>
        /// Called by the RedLight setter. With no body, setting RedLight only stores the value.
        /// </summary>
        private void RedLightChanged()
        {


        }

        bool toggle;
        /// <summary>
        /// go through the list of buttons for ones with waiting calls and flash them.
        /// </summary>
        private void ToggleBlinkingLights()
        {
            // Seeds the schedule on the first tick, so the first toggle happens straight away.
            if (blinkTime == DateTime.MaxValue)
                blinkTime = CommSystem.simulation.timer.Now;
            // Toggles at most once per interval, measured on the simulation clock, however often
            // the timer ticks.
            if (CommSystem.simulation.timer.Now >= blinkTime)
            {
                blinkTime = CommSystem.simulation.timer.Now.AddSeconds(BLINK_RATE);
                // At speed 3 or below the next toggle is 0.8 simulation seconds away. At speed 6
                // it is 0.8*6/3 = 1.6 seconds away, and at speed 9 it is 2.4 seconds away.
                if (simulation.timer.SpeedMultiplier > 3)
                    blinkTime = CommSystem.simulation.timer.Now.AddSeconds((BLINK_RATE * simulation.timer.SpeedMultiplier / 3));
                // One toggle flag is shared by all buttons, so every blinking button flashes in
                // step.
                toggle = !toggle;
                Dictionary<string, LocationButton>.Enumerator locEnum = buttons.GetEnumerator();

                while (locEnum.MoveNext())
                {
                    LocationButton button = locEnum.Current.Value;
                    // Only blinking buttons are touched, so buttons lit steadily for other reasons
                    // keep their state.
                    if (ButtonBlinks(button))
                    {
                        if (toggle)
                            Illuminate(button.ID);
                        else
                            Dim(button.ID);
                    }
                }
            }
        }

        /// <summary>
        /// A button blinks when it is not reserved and its queue's head call is neither answered
        /// nor calling out. Its IncomingDelayedUntil must also be strictly in the past, so a delay
        /// that ends exactly now does not blink yet.
        /// </summary>
        private bool ButtonBlinks(LocationButton button)
        {
            bool buttonBlinks = false;
            if (!button.isReserved)
                if (CommSystem.DynamicIncoming.ContainsKey(button.ID))
                    if (CommSystem.DynamicIncoming[button.ID].Count > 0)
                        if (!CommSystem.DynamicIncoming[button.ID].Peek().Answered)
                            if (!CommSystem.DynamicIncoming[button.ID].Peek().CallingOut)
                            {
                                // IncomingDelayedUntil is pushed into the future by EndCall, which
                                // hides new incoming calls on that button for a short while.
                                var delay = button.IncomingDelayedUntil - simulation.timer.Now;
                                if (delay.TotalSeconds < 0)
                                    buttonBlinks = true;
                            }
            return buttonBlinks;
        }

        /// <summary>
        /// The title is shown with a leading space and cleared by timer_OnTick about 10 wall-clock
        /// seconds later. A newer message restarts that countdown.
        /// </summary>
        private void SetWindowText(string text)
        {
            panel.Text = " " + text;
            TimeToKillTitleText = DateTime.Now.AddSeconds(10);
        }

        /// <summary>
        /// Resets the title to a single space and cancels the pending clear.
        /// </summary>
        private void ClearWindowText()
        {
            panel.Text = " ";
            TimeToKillTitleText = DateTime.MaxValue;
        }

        /// <summary>
        /// Several independent blocks run in turn, so one press can cause more than one effect.
        /// First the press shows as pressed and lit. Next comes an answer attempt or a busy
        /// message, then an outgoing-call attempt. After that the END, CALL, UNUSED and SILENCE
        /// handling runs. Release later clears the pressed look.
        /// </summary>
        internal void Press(string p, bool multiplayerClick, string multiPlayerUsername)
        {
            // An ID not in the dictionary throws KeyNotFoundException. Callers must pass an ID
            // that was loaded from the resource.
            LocationButton button = buttons[p];

            button.state = ButtonState.Pressed | ButtonState.Lit;
            Panel.ButtonChanged(button);

            // An incoming call is answered only when no call is in progress, the button is not
            // reserved, and no outgoing attempt is still waiting for an answer.
            if (!CommSystem.CallInProgress && !button.isReserved && !CommSystem.CallAttemptedAndNotAnswered)
            {
                if (!AnswerIncoming(p))
                {
                    // Shows why the answer failed. No message appears when there was simply
                    // nothing to answer.
                    if (CommSystem.CallInProgressDynamic)
                        SetWindowText(CommSystem.simulation.Loc.Get(4202u, "Finish the existing call before starting a new one."));
                    else if (CommSystem.CallAttemptedAndNotAnswered)
                        SetWindowText(CommSystem.simulation.Loc.Get(4202u, "Finish the existing call before starting a new one."));
                }
                else
                    ClearWindowText();
            }
            else if (!CommSystem.CallInProgressDynamic || button.isReserved)
            {
                if (CommSystem.CallInProgress && !button.isReserved)
                    SetWindowText(CommSystem.simulation.Loc.Get(4203u, "There is already a call being answered in the TeleRail system!"));
                else if (CommSystem.CallAttemptedAndNotAnswered)
                    SetWindowText(CommSystem.simulation.Loc.Get(4203u, "There is already a call being answered in the TeleRail system!"));
            }

            // Runs after the answer attempt and so sees any state it changed. CancelButtons(false)
            // first drops one earlier outgoing call still at the head of a queue, without a
            // multiplayer update, and then the new call is tried.
            if (!CommSystem.CallInProgress && !button.isReserved)
            {
                if (!CommSystem.CallAttemptedAndNotAnswered)
                {
                    ClearWindowText();
                    CancelButtons(false);
                    // CallOutgoing returns true unless the local train chooser closes without a
                    // usable choice. END is therefore lit even for buttons whose branch places no
                    // call.
                    if (CallOutgoing(p, button, multiplayerClick, multiPlayerUsername))
                        Illuminate(CALL_END);
                    commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
                }
                else
                    SetWindowText(CommSystem.simulation.Loc.Get(4203u, "There is already a call being answered in the TeleRail system!"));
            }
            else if (!CommSystem.CallInProgressDynamic || button.isReserved)
            {
                if (CommSystem.CallInProgress && !button.isReserved)
                    SetWindowText(CommSystem.simulation.Loc.Get(4203u, "There is already a call being answered in the TeleRail system!"));
            }

            // These END checks are separate ifs rather than else-ifs, so one END press may both
            // end and cancel when more than one condition holds.
            if (CommSystem.CallInProgressDynamic && button.ID == CALL_END)
            {
                EndCall();
                ClearWindowText();
            }
            if (!CommSystem.CallInProgress && button.ID == CALL_END)
            {
                CancelCall();
                ClearWindowText();
            }
            if (CommSystem.CallAttemptedButNotAnsweredDynamic && button.ID == CALL_END)
            {
                CancelCall();
                ClearWindowText();
            }
            // Pressing CALL while no call is in progress triggers Wekken on the first pending
            // outgoing call.
            if (!CommSystem.CallInProgress && button.ID == CALL_BEGIN)
            {
                Wekken();
                ClearWindowText();
            }
            // Buttons whose ID starts with "UNUSED" cancel one pending outgoing call and publish
            // the new state.
            if (IsUnused(button) && !CommSystem.CallInProgress)
            {
                CancelButtons(true);
            }
            if (button.ID == SILENCE)
            {
                ToggleSilence();
            }
        }

        /// <summary>
        /// Mirrors CommSystem.CPZSilenced and keeps no state of its own.
        /// </summary>
        public bool Silenced
        {
            get
            {
                return CommSystem.CPZSilenced;
            }
            set
            {
                CommSystem.CPZSilenced = value;
            }
        }

        /// <summary>
        /// Only switching silence on lights the SILENCE button and calls SilenceCPZ on the
        /// simulation. Switching it off just dims the button.
        /// </summary>
        private void ToggleSilence()
        {
            Silenced = !Silenced;

            if (Silenced)
            {
                Illuminate(SILENCE);
                commSystem.simulation.SilenceCPZ();
            }
            else
                Dim(SILENCE);
        }

        private bool IsUnused(LocationButton button)
        {
            return button.ID.StartsWith("UNUSED");
        }

        /// <summary>
        /// Scans in the dictionary's enumeration order and removes only the first queue head that
        /// is calling out. That button is dimmed and the method returns. The removed conversation
        /// is not terminated here. Multiplayer is updated only when multiPlayerUpdate is true.
        /// </summary>
        private void CancelButtons(bool multiPlayerUpdate)
        {
            Dictionary<string, LocationButton>.Enumerator locEnum = buttons.GetEnumerator();
            while (locEnum.MoveNext())
            {
                if (CommSystem.DynamicIncoming.ContainsKey(locEnum.Current.Key))
                    if (CommSystem.DynamicIncoming[locEnum.Current.Key].Count > 0)
                        if (CommSystem.DynamicIncoming[locEnum.Current.Key].Peek().CallingOut)
                        {
                            CommSystem.DynamicIncoming[locEnum.Current.Key].Dequeue();
                            Dim(locEnum.Current.Key);
                            // notify the panel
                            if (!multiPlayerUpdate)
                                return;
                            commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
                            return;
                        }

            }
        }

        /// <summary>
        /// A button is listed as lit only when its state is exactly Lit and it is not blinking, so
        /// a held button (Pressed|Lit) appears in neither list. Blinking buttons are listed as
        /// flashing whatever their state.
        /// </summary>
        public CommSystemLocationUpdate GetState()
        {
            List<string> buttonsLit = new List<string>();
            List<string> buttonsFlashing = new List<string>();

            Dictionary<string, LocationButton>.Enumerator enumButtons = buttons.GetEnumerator();
            while (enumButtons.MoveNext())
            {
                var button = enumButtons.Current.Value;
                bool blinks = ButtonBlinks(button);
                if (button.state == ButtonState.Lit && !blinks)
                {
                    buttonsLit.Add(button.ID);
                }
                else if (blinks)
                    buttonsFlashing.Add(button.ID);
            }
            return new CommSystemLocationUpdate(buttonsLit, buttonsFlashing);
        }


        /// <summary>
        /// A Call is about to be placed into the radio system from this control
        /// </summary>
        private bool CallOutgoing(string p, LocationButton button, bool multiplayerClick, string multiPlayerUsername)
        {
            // Stays true unless ProcessPortoPress reports that no train was chosen.
            bool confirm = true;


            // A positive delay means the button is still inside the window set by EndCall.
            // bypassCheck then lets a call go out even with calls queued, and asks for priority
            // queuing through PrioritizeLast or CallOperator(true).
            var delay = button.IncomingDelayedUntil - simulation.timer.Now;

            bool bypassCheck = false;
            if(delay.TotalSeconds > 0)
            {
                bypassCheck = true;
            }

            // Outgoing calls are placed only when nothing is queued for this button, unless the
            // delay window allows bypassing that check.
            if (CommSystem.DynamicIncoming[p].Count == 0 || bypassCheck)
            {
                Track neighbourTrack;

                // A neighbour button's track chooses the target: a track with a stack gets a stack
                // conversation, and any other track gets a direct call to the neighbouring
                // dispatcher.
                if (CommSystem.IsNeighbourButton(button.ID, out neighbourTrack))
                {
                    if (neighbourTrack.HasStack)
                        CallOutToStack(p, button, neighbourTrack);
                    else
                        CallOutToNeighbour(p, button, neighbourTrack);
                }
                else if (CommSystem.IsNetworkStack(p))
                {
                    CallOutToNetworkStack(p, button);
                }
                else if (CommSystem.IsPortoButton(button.ID) || IsShuntRadio(button))
                {
                    // A porto button takes the trains in its comm region; otherwise this is the
                    // shunt radio button and takes the shunting trains.
                    List<Consist> trains = null;
                    if (CommSystem.IsPortoButton(button.ID))
                    {
                        trains = TrainInRegion(button.ID);
                    }
                    else
                    {
                        trains = ShuntRadioTrains(button.ID);
                    }
                    // With several trains, the button is released without a multiplayer update
                    // before the choice is made. A local press opens a modal chooser, while a
                    // multiplayer press sends the list of choices to the named user instead. With
                    // no trains nothing is called and confirm stays true.
                    if (trains.Count > 1)
                    {
                        Release(button.ID, false);
                        if(!multiplayerClick)
                        { 
                            confirm = ProcessPortoPress(button, trains);
                            if (confirm)
                            {
                                if (bypassCheck)
                                {
                                    CommSystem.PrioritizeLast(button.ID);
                                }
                            }
                        }
                        else
                        {
                            // multiplayer
                            List<TrainChoice> choices = new List<TrainChoice>();
                            foreach (var train in trains)
                            {
                                TrainChoice choice = new TrainChoice(train.Guid, train.NameAndLocation);
                                choices.Add(choice);

                            }
                            commSystem.simulation.Multiplayer.RequestSelectTrain(multiPlayerUsername, button.ID, choices);
                        }

                    }
                    else if (trains.Count == 1)
                    {
                        // With exactly one train, the call goes straight to it with no chooser.
                        CommSystem.CallTrain(trains[0], button,false,-1);
                        if (bypassCheck)
                        {
                            CommSystem.PrioritizeLast(button.ID);
                        }
                        Illuminate(button.ID);
                        Illuminate(CALL_END);
                    }
                }
                else if (CommSystem.IsAIDispatcher(button.ID))
                {
                    CallOutToAIDispatcher(button);
                }
                else if (!CommSystem.IsLocalButton(button.ID))
                {
                    if (CommSystem.IsRedCap(button))
                    {
                        CallOutToRedCap(p);
                    }
                    else if (IsEmergencyButton(button))
                    {
                        Call911();
                    }
                    else if (IsOperator(button))
                    {
                        CallOperator(bypassCheck);
                    }
                    else if (IsAlarm(button))
                    {
                        InitateAlarmCall();
                    }
                }
            }

            return confirm;

        }

        /// <summary>
        /// The shunt radio button is recognised only by the exact ID "RF".
        /// </summary>
        private bool IsShuntRadio(LocationButton button)
        {
            return button.ID == "RF";
        }

        private bool IsOperator(LocationButton button)
        {
            return button.ID == OPERATOR;
        }

        private bool IsAlarm(LocationButton button)
        {
            return button.ID == ALARM;
        }

        private bool IsEmergencyButton(LocationButton button)
        {
            return button.ID == EMERGENCY;
        }

        /// <summary>
        /// Like CallOperator and Call911: it starts the call, lights the button and END, and
        /// publishes the state.
        /// </summary>
        private void InitateAlarmCall()
        {
            commSystem.BeginAlarmCall();
            Illuminate(ALARM);
            Illuminate(CALL_END);
            commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
        }

        /// <summary>
        /// priorityEnqueue is the bypassCheck from CallOutgoing, so an operator call made inside
        /// the delay window is queued with priority.
        /// </summary>
        private void CallOperator(bool priorityEnqueue)
        {
            commSystem.BeginOperatorCall(priorityEnqueue);
            Illuminate(OPERATOR);
            Illuminate(CALL_END);
            commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
        }

        private void Call911()
        {
            CommSystem.simulation.BeginExternalEmergencyCall();
            Illuminate(EMERGENCY);
            Illuminate(CALL_END);
            commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK on a selected train that is not
        /// terminated. In that case the call is placed and the button and END are lit.
        /// </summary>
        private bool ProcessPortoPress(LocationButton button, List<Consist> trains)
        {
            bool train_chosen = false;
            using (ObjectSelectorForm<Consist> selector = new ObjectSelectorForm<Consist>(trains, "NameAndLocation"))
            {
                Form form = CommSystem.simulation.hglLocationForm;

                Point screenPosOfFormSelf=form.PointToScreen(Point.Empty);

                // Centres the chooser on the form's client area in screen coordinates. For
                // example, with a client width of 400, a chooser width of 200 and the form at
                // screen x 50, x = (400-200)/2 + 50 = 150.
                selector.Location=new Point( (form.ClientSize.Width - selector.Width)/2+screenPosOfFormSelf.X, (form.ClientSize.Height - selector.Height)/2+screenPosOfFormSelf.Y);

                // The button label, possibly split over two lines, becomes the dialog title after
                // StringHelper.Unwrap.
                selector.Text = StringHelper.Unwrap(button.text);

                if (selector.ShowDialog() == DialogResult.OK)
                {
                    if (selector.SelectedItem != null && !selector.SelectedItem.Terminated)
                    {
                        CommSystem.CallTrain(selector.SelectedItem, button,false,-1);
                        Illuminate(button.ID);
                        Illuminate(CALL_END);
                        train_chosen = true;
                    }
                }
            }
            return train_chosen;
        }

        /// <summary>
        /// Places a call to a train already chosen elsewhere, with no checks on the consist. An
        /// unknown button ID throws KeyNotFoundException.
        /// </summary>
        public void ProcessPortoPress(string button, Consist consist)
        {
            CommSystem.CallTrain(consist, buttons[button], false, -1);
            Illuminate(button);
            Illuminate(CALL_END);
            commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
        }

        private void CallOutToRedCap(string p)
        {
            // Drops the first three characters of the ID to get the name; for example, "XYZFoo"
            // gives "Foo". An ID shorter than three characters throws ArgumentOutOfRangeException.
            // Unknown names are ignored.
            string name = p.Substring(3, p.Length - 3);
            if (CommSystem.simulation.RedCaps.Exists(name))
            {
                simulation.RedCaps[name].Call();
            }
        }

        private List<Consist> TrainInRegion(string p)
        {
            return CommSystem.simulation.consistList.TrainsInRegion(CommSystem.PortoCommRegion(p));
        }

        /// <summary>
        /// Collects the consists that are shunt movements and whose ShuntRadioType equals the
        /// button ID.
        /// </summary>
        private List<Consist> ShuntRadioTrains(string p)
        {
            List<Consist> train = new List<Consist>();
            foreach (Consist consist in simulation.consistList.ToArray())
            {
                if (consist.ShuntRadioType == p && consist.IsShuntMovement)
                {
                    train.Add(consist);
                }
            }
            return train;
        }

        /// <summary>
        /// Calls CacheCallOut on the first queue head, in dictionary order, that is still calling
        /// out, lights END and stops. When no head is calling out, nothing changes.
        /// </summary>
        private void Wekken()
        {
            Dictionary<string, LocationButton>.Enumerator locEnum = buttons.GetEnumerator();
            while (locEnum.MoveNext())
            {
                if (CommSystem.DynamicIncoming.ContainsKey(locEnum.Current.Key))
                    if (CommSystem.DynamicIncoming[locEnum.Current.Key].Count > 0)
                        if (CommSystem.DynamicIncoming[locEnum.Current.Key].Peek().CallingOut)
                        {
                            CommSystem.DynamicIncoming[locEnum.Current.Key].Peek().CacheCallOut();
                            Illuminate(CALL_END);
                            return;
                        }
            }
        }

        /// <summary>
        /// The conversation is appended to the button's queue with CallingOut set, which makes it
        /// the pending outgoing call that CancelButtons, Wekken and FindCommQueue look for. Unlike
        /// the neighbour and AI dispatcher paths, the button is not lit here.
        /// </summary>
        private void CallOutToNetworkStack(string p, LocationButton button)
        {
            NetworkStack stack = CommSystem.simulation.NetworkStackStackWithName(p);
            string busyMessage = stack.ManagerTitle + " " + stack.FriendlyName;

            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.DispatcherCallsNetworkStack, busyMessage, stack.FriendlyName, CommSystem.simulation);
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", CommSystem.simulation.ThisBox);
            conversation.macros.Add("STACKDISPATCHER", string.Format("{0} {1}", stack.ManagerTitle, stack.FriendlyName));
            conversation.Tag = button.ID;
            conversation.OnResult += new CommConversation.CommConversationResult(NetworkStack_OnResult);
            conversation.CallingOut = true;
            conversation.CacheCallOut(button.ID, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            CommSystem.DynamicIncoming[p].Enqueue(conversation);
        }

        /// <summary>
        /// Has no body, so the results of network stack calls change no state in this class.
        /// </summary>
        private void NetworkStack_OnResult(Comm.CommConversation.CommResult result)
        {

        }

        /// <summary>
        /// Shortcut to the simulation held by the comm system, used by many of the methods above.
        /// </summary>
        private RenviRen.Simulation.Sim simulation
        {
            get { return commSystem.simulation; }
        }

        private void CallOutToAIDispatcher(LocationButton button)
        {
            // Requires a neighbour whose ID equals the button ID; the code dereferences the result
            // of Find without a null check.
            AIDispatcher neighbour = simulation.Neighbours.Find(d => d.ID == button.ID);
            string busyMessage = neighbour.DispatcherTitle;

            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.DispatcherCallsAIDispatcher, busyMessage, neighbour.DispatcherTitle, simulation);
            conversation.CalledAIDispatcher = neighbour;
            conversation.SetMacro("NEIGHBOUR", neighbour.Name);
            conversation.SetMacro("THISBOX", simulation.ThisBox);
            conversation.Tag = neighbour;
            conversation.OnResultTag += new CommConversation.CommConversationResultWithTag(c_OnResultTag);
            conversation.CallingOut = true;
            conversation.CacheCallOut(button.ID, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            CommSystem.DynamicIncoming[button.ID].Enqueue(conversation);
            Illuminate(button.ID);
        }

        void c_OnResultTag(Comm.CommConversation.CommResult result, object tag)
        {

        }

        /// <summary>
        /// The spawn track name "SPAWN_" + ID + "_0" is set on the simulation and also kept in the
        /// ALTERNATIVE macro, from which OutGoing_OnResultSenderTag resolves the track again.
        /// Option is true when the given track still allows spawning.
        /// </summary>
        private void CallOutToNeighbour(string p, LocationButton button, Track spawnTrack)
        {
            string neighbourName = StringHelper.TitleCase(button.ID);

            CommSystem.simulation.SpawnTrackForCallingOut = CommSystem.simulation.TrackByDescription("SPAWN_" + button.ID + "_0");

            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.DispatcherCallsNeighbour, CommSystem.simulation.Loc.Get(0, "Dispatcher") + " " + neighbourName, CommSystem.simulation.Loc.Get(0, "Dispatcher") + " " + neighbourName, CommSystem.simulation);
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", CommSystem.simulation.ThisBox);
            conversation.macros.Add("NEIGHBOUR", neighbourName);
            conversation.macros.Add("ALTERNATIVE", "SPAWN_" + button.ID + "_0");
            conversation.Option = !spawnTrack.SpawningDisabled;
            conversation.Tag = button.ID;
            conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(OutGoing_OnResultSenderTag);
            conversation.CallingOut = true;
            conversation.CacheCallOut(button.ID, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            CommSystem.DynamicIncoming[p].Enqueue(conversation);
            Illuminate(p);
        }

        /// <summary>
        /// A stack conversation offers trains moving opposite to the spawn direction. A Right spawn
        /// offers Left, and any other direction offers Right. The label "&lt;manager title&gt;
        /// &lt;neighbour&gt;" serves as both the busy message and the STACKDISPATCHER macro.
        /// </summary>
        private void CallOutToStack(string p, LocationButton button, Track spawnTrack)
        {
            string neighbourName = StringHelper.TitleCase(button.ID);

            SpawnStack stack = spawnTrack.Stack(spawnTrack.SpawnDirection);
            string busyMessage = stack.ManagerTitle + " " + neighbourName;

            CommConversation conversation = new CommConversation(this, CommConversation.ConversationType.DispatcherCallsStack, busyMessage, busyMessage, CommSystem.simulation);
            conversation.Stack = stack;

            Direction offerableTrainDirection = Direction.Right;

            if (spawnTrack.SpawnDirection == Direction.Right)
            {
                offerableTrainDirection = Direction.Left;
            }

            conversation.OfferableTrainDirection = offerableTrainDirection;
            conversation.OfferableTrainHeadedTowards = neighbourName;
            conversation.macros = new Dictionary<string, string>();
            conversation.macros.Add("THISBOX", CommSystem.simulation.ThisBox);
            conversation.macros.Add("STACKDISPATCHER", busyMessage);
            conversation.macros.Add("NEIGHBOUR", spawnTrack.FriendlyName);

            conversation.Tag = button.ID;
            conversation.OnResultSenderTag += new CommConversation.CommConversationResultWithSenderAndTag(OutGoing_OnResultSenderTag_Stack);
            conversation.CallingOut = true;
            conversation.CacheCallOut(button.ID, CommSystem.Transceivers.Dispatcher, CommSystem.Transceivers.Dispatcher);
            CommSystem.DynamicIncoming[p].Enqueue(conversation);
        }

        /// <summary>
        /// Each result is tested with its own if. Proceed turns spawning on and Wait turns it off.
        /// Ack cancels the selected train, Allow links its track, and Offer completes the offer.
        /// </summary>
        private void OutGoing_OnResultSenderTag_Stack(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Proceed)
            {
                conversation.Stack.Spawn.SpawningDisabled = false;
            }
            if (result == CommConversation.CommResult.Ack)
            {
                conversation.Stack.CancelTrain(conversation.SelectedTrain);
            }
            if (result == CommConversation.CommResult.Wait)
            {
                conversation.Stack.Spawn.SpawningDisabled = true;
            }
            if (result == CommConversation.CommResult.Allow)
            {
                // On Allow the train's allocated stack track is linked between the stack access
                // and the spawn. Which side it is linked on depends on the spawn direction.
                if (conversation.Stack.Spawn.SpawnDirection == Direction.Left)
                {
                    // For a Left spawn, the chain runs rightwards: access, then the allocated
                    // track, then the spawn. A Right spawn builds the same chain on the Left
                    // links.
                    conversation.Stack.Access.Right = conversation.Stack.AllocatedTrack(conversation.SelectedTrain);
                    conversation.Stack.AllocatedTrack(conversation.SelectedTrain).Right = conversation.Stack.Spawn;
                }
                else
                {
                    conversation.Stack.Access.Left = conversation.Stack.AllocatedTrack(conversation.SelectedTrain);
                    conversation.Stack.AllocatedTrack(conversation.SelectedTrain).Left = conversation.Stack.Spawn;
                }
                // The stack is marked as expecting the train once the link is in place.
                conversation.Stack.ExpectingTrain = true;
            }
            if (result == CommConversation.CommResult.Offer)
            {
                conversation.SelectedTrain.WaitingOnStack = false;
                conversation.Stack.CompleteOffering(conversation.SelectedTrain);
            }

        }

        /// <summary>
        /// Proceed and Cancel set or clear wrong-line working on the spawn named in the ALTERNATIVE
        /// macro. A second, separate chain then turns spawning on the selected track off for Allow
        /// and on for AllowAlternative.
        /// </summary>
        private void OutGoing_OnResultSenderTag(CommConversation conversation, CommConversation.CommResult result, object tag)
        {
            if (result == CommConversation.CommResult.Proceed)
            {
                Track spawn = CommSystem.simulation.TrackByDescription(conversation.macros["ALTERNATIVE"]);

                // sectionDirection follows the spawn direction when it is Right and is Left
                // otherwise, while trainsfacing is its opposite. For a Left spawn, the section is
                // looked up with Left and flagged Right.
                Direction sectionDirection = Direction.Left;
                if (spawn.SpawnDirection == Direction.Right)
                {
                    sectionDirection = Direction.Right;
                }
                Section thenextsection = spawn.Section(Consist.Sig2Veh(sectionDirection));
                Direction trainsfacing = Direction.Left;
                if (spawn.SpawnDirection == Direction.Left)
                {
                    trainsfacing = Direction.Right;
                }
                thenextsection.DirectionFlag = trainsfacing;

                // Marks wrong-line working as active and reserves it for the selected train's ID.
                spawn.WrongLineWorkingIsActive = true;
                spawn.WrongLineReserved = conversation.SelectedTrain.ID;
            }
            else if (result == CommConversation.CommResult.Cancel)
            {
                // Cancel clears the reservation and sets the flag on the next section in the spawn
                // direction back to Neutral.
                Track spawn = CommSystem.simulation.TrackByDescription(conversation.macros["ALTERNATIVE"]);
                spawn.WrongLineWorkingIsActive = false;
                spawn.WrongLineReserved = null;
                Section thenextsection = spawn.NextSection(spawn.SpawnDirection);
                thenextsection.DirectionFlag = Direction.Neutral;
            }
            if (result == CommConversation.CommResult.Allow)
            {
                // disable the spawn
                conversation.SelectedTrack.SpawningDisabled = true;
            }
            else if (result == CommConversation.CommResult.AllowAlternative)
            {
                // the other signaller said its ok
                // enable the spawn

                conversation.SelectedTrack.SpawningDisabled = false;

            }

        }

        /// <summary>
        /// Acts as a user pressing and releasing END. The release publishes the final state to
        /// multiplayer.
        /// </summary>
        internal void EndCurrentCall()
        {
            Press(CALL_END, false,"");
            Release(CALL_END, true);
        }

        private void CancelCall()
        {
            // find the current conversation
            string id;
            // Takes the first queue whose head is answered or calling out. Its head is removed,
            // terminated unless the conversation succeeded, and disengaged from the comm system.
            CommQueue<CommConversation> queue = this.FindCommQueue(out id);
            if (queue != null)
            {
                CommConversation conversation = queue.Dequeue();

                if (!conversation.Success)
                    conversation.Terminate();

                CommSystem.DisengageConversation();

                Dim(id);
            }
            else
            {
                // With no active queue, every non-reserved button whose head call is unanswered is
                // dimmed. Its calls stay queued, and the next tick can make it blink again.
                Dictionary<string, LocationButton>.Enumerator locEnum = buttons.GetEnumerator();

                while (locEnum.MoveNext())
                {
                    if (!locEnum.Current.Value.isReserved)
                        if (CommSystem.DynamicIncoming[locEnum.Current.Key].Count > 0)
                            if (!CommSystem.DynamicIncoming[locEnum.Current.Key].Peek().Answered)
                            {
                                Dim(locEnum.Current.Key);
                            }
                }

            }

            // Set on both paths so the form can hide quickly after the cancel.
            commSystem.simulation.hglLocationForm.HideQuick = true;


        }

        /// <summary>
        /// dequeue the current call
        /// </summary>
        private void EndCall()
        {
            // Works only when a dynamic call is in progress. The queue whose head is the current
            // conversation is found, then that head is removed, terminated unless it succeeded,
            // and disengaged. If no queue matches, only HideQuick is set.
            if (CommSystem.CallInProgressDynamic)
            {
                CommConversation conversation;
                string id;
                CommQueue<CommConversation> queue = this.FindCommQueue(CommSystem.CurrentConversation, out id);
                if (queue != null)
                {
                    queue.Dequeue();

                    conversation = CommSystem.CurrentConversation;

                    if (!conversation.Success)
                        conversation.Terminate();

                    CommSystem.DisengageConversation();

                    Dim(id);

                    // Delays new incoming calls on this button: until then ButtonBlinks and
                    // AnswerIncoming ignore them, and an outgoing press may bypass the empty-queue
                    // check.
                    buttons[id].IncomingDelayedUntil = simulation.FutureSeconds(5,10);
                }
                commSystem.simulation.hglLocationForm.HideQuick = true;
            }
        }

       

        /// <summary>
        /// Answers only a head call that is unanswered, not calling out, and past the button's
        /// delay; AnswerDynamic has the final say. END is lit only when the answer succeeds.
        /// </summary>
        private bool AnswerIncoming(string p)
        {
            bool answerSuccessful = false;
            var delay = buttons[p].IncomingDelayedUntil - simulation.timer.Now;
            if (CommSystem.DynamicIncoming[p].Count > 0)
                if (!CommSystem.DynamicIncoming[p].Peek().Answered)
                    if (!CommSystem.DynamicIncoming[p].Peek().CallingOut)
                        if (delay.TotalSeconds<0)
                            if (CommSystem.AnswerDynamic(p))
                            {
                                answerSuccessful = true;
                                Illuminate(CALL_END);

                            }
            return answerSuccessful;
        }

        /// <summary>
        /// Replaces the whole state, which drops the Pressed bit. The button ends lit if it has
        /// waiting calls and plain otherwise.
        /// </summary>
        internal void Release(string p, bool multiPlayerUpdate)
        {
            LocationButton button = buttons[p];

            bool hasWaitingCalls = HasWaitingCalls(p);

            button.state = (hasWaitingCalls ? ButtonState.Lit : ButtonState.Normal);

            // END is dimmed only when this button has nothing waiting and no dynamic call is
            // running.
            if (!button.isReserved || IsUnused(button))
            {
                if(!hasWaitingCalls && !CommSystem.CallInProgressDynamic)
                Dim(CALL_END);
            }
            // SILENCE shows the silence setting rather than queue state, so its light stays on
            // while silenced.
            if (p == SILENCE)
            {
                if (Silenced)
                    button.state = ButtonState.Lit;
                else
                    button.state = ButtonState.Normal;
            }
            Panel.ButtonChanged(button);
            if (multiPlayerUpdate)
                commSystem.simulation.Multiplayer.SetLocationPanel(GetState());
        }

        /// <summary>
        /// Scans every queue without stopping, so when several heads match, the last one in
        /// enumeration order is returned. With no match it returns null and sets id to an empty
        /// string.
        /// </summary>
        private CommQueue<CommConversation> FindCommQueue(CommConversation commConversation,out  string id)
        {
            CommQueue<CommConversation> queue = null;
            id = "";
            Dictionary<string, LocationButton>.Enumerator locEnum = buttons.GetEnumerator();

            while (locEnum.MoveNext())
            {

                if (CommSystem.DynamicIncoming.ContainsKey(locEnum.Current.Key))
                {
                    if (CommSystem.DynamicIncoming[locEnum.Current.Key].Count > 0)
                    {
                        if (CommSystem.DynamicIncoming[locEnum.Current.Key].Peek() == commConversation)
                        {
                            queue = CommSystem.DynamicIncoming[locEnum.Current.Key];
                            id = locEnum.Current.Key;
                        }
                    }
                }
            }
            return queue;
        }

        /// <summary>
        /// Stops at the first queue, in enumeration order, whose head is answered or calling out.
        /// With no match it returns null and sets id to an empty string.
        /// </summary>
        private CommQueue<CommConversation> FindCommQueue(out string id)
        {
            CommQueue<CommConversation> queue = null;
            id = "";
            Dictionary<string, LocationButton>.Enumerator locEnum = buttons.GetEnumerator();

            while (locEnum.MoveNext())
            {

                if (CommSystem.DynamicIncoming.ContainsKey(locEnum.Current.Key))
                {
                    CommQueue<CommConversation> workingQueue = CommSystem.DynamicIncoming[locEnum.Current.Key];
                    if (workingQueue.Count > 0 && workingQueue.Peek().Answered)
                    {
                        queue = CommSystem.DynamicIncoming[locEnum.Current.Key];
                        id = locEnum.Current.Key;
                        break;
                    }
                    else if (workingQueue.Count > 0 && workingQueue.Peek().CallingOut)
                    {
                        queue = CommSystem.DynamicIncoming[locEnum.Current.Key];
                        id = locEnum.Current.Key;
                        break;
                    }
                }
            }
            return queue;
        }

        /// <summary>
        /// Keeps the Pressed bit if set, adds Lit and clears any other bits. For example, Pressed
        /// becomes Pressed|Lit and Normal becomes Lit. Unknown IDs are ignored.
        /// </summary>
        internal void Illuminate(string p)
        {
            if (buttons.ContainsKey(p))
            {
                buttons[p].state = (Test(buttons[p].state, ButtonState.Pressed) ? ButtonState.Pressed : ButtonState.Normal) | ButtonState.Lit;
                Panel.ButtonChanged(buttons[p]);
            }
        }

        /// <summary>
        /// Clears Lit but keeps Pressed, so a held button still looks pressed. Unknown IDs are
        /// ignored.
        /// </summary>
        internal void Dim(string p)
        {
            if (buttons.ContainsKey(p))
            {
                if (Test(buttons[p].state, ButtonState.Pressed))
                    buttons[p].state = (ButtonState.Pressed);
                else
                    buttons[p].state = ButtonState.Normal;
                Panel.ButtonChanged(buttons[p]);
            }
        }

        public HglLocationPanel Panel
        {
            get { return panel; }
            set
            {
                panel = value;
            }
        }
        /// <summary>
        /// Setting either light runs its change hook after storing the value.
        /// </summary>
        public bool RedLight
        {
            get
            {
                return redLight;
            }
            set
            {
                redLight = value;
                RedLightChanged();
            }
        }

        public bool WhiteLight
        {
            get
            {
                return whiteLight;
            }
            set
            {
                whiteLight = value;
                WhiteLightChanged();
            }
        }

        /// <summary>
        /// Methods use this field and the CommSystem property interchangeably; both refer to the
        /// same object.
        /// </summary>
        private RenviRen.Comm.CommSystem commSystem;
        public RenviRen.Comm.CommSystem CommSystem
        {
            get { return commSystem; }
            set { commSystem = value; }
        }
    }
}
