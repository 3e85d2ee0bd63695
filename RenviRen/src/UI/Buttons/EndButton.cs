/*
 * Models one end button on the interlocking screen. It holds the button's number, position, type
 * and route type, and turns a press into either onPress or onPressPrevent. It also manages an
 * optional danger label and danger hook. The constructor strips V_ and A_ prefixes from the
 * description into IsVirtual and IsAutomated, and replaces an Any label orientation with a random
 * concrete one. Adding or removing the label or hook raises onWarningChange for redrawing and then
 * onWarningChangeInfo with the kind of change. LabelLocation and HookLocation turn XML offsets
 * into screen points, and Save and Load carry the label and hook flags keyed by number.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using Common.Helpers;
using RenviRen.Infrastructure;
using RenviRen.Serialization;
using RenviRen.Simulation;

namespace RenviRen.UI.Buttons
{
    public class EndButton
    {
        /// <summary>
        /// True only for the Via type.
        /// </summary>
        public bool IsViaButton 
        { 
            get
            {
                return this.ButtonType == Type.Via ;
            }
        }

        public EBRouteType TypeOfRoute
        {
            get { return typeOfRoute; }
            set { typeOfRoute = value; }
        }

        public HilightKind HiLight { get; set; }
        public int HiLightCount { get; set; }

        #region Fields
        public enum Type
        {
            Blue,
            BlueUp,
            BlueDown,
            Black,
            BlackDown,
            BlackUp,
            Black45Down,
            Black45Up,
            Red,
            RedUp,
            RedDown,
            BlueUp60,
            BlueDown60,
            BlackVertUp,
            BlackVertDown,
            BlueVertUp,
            BlueVertDown,
            Via
        };

        /// <summary>
        /// Left is 1 and Right is 0, so a direction field that was never set reads as Right.
        /// </summary>
        public enum Direction
        {
            Left = 1,
            Right = 0
        }

        private EBRouteType typeOfRoute;

        /// <summary>
        /// The explicit numbers fix each route type's integer value independently of declaration
        /// order.
        /// </summary>
        public enum EBRouteType { Common=0, Train=1, Shunt=2, Auxiliary=3 }
        public enum HilightKind
        {
            None,
            Possible,
            Valid
        }

        /// <summary>
        /// Sent with onWarningChangeInfo so listeners know which marker changed and whether it
        /// appeared or disappeared.
        /// </summary>
        public enum LabelChangeType
        {
            HookAdded,
            HookRemoved,
            LabelAdded,
            LabelRemoved
        }

        public DangerLabel.OrientationType LabelOrientation
        {
            get { return labelOrientation; }
            set { labelOrientation = value; }
        }
        public string FriendlyName
        {
            get { return description; }
        }
        
        DangerLabel label;
        DangerLabel hook;
        DangerLabel.OrientationType labelOrientation;
        Point location;
        string description;
        public Type type;
        public Direction direction;
        /// <summary>
        /// Set true in the constructor. Press raises onPressPrevent instead of onPress only while
        /// it is false.
        /// </summary>
        bool canPress;
        bool soundsOff;
        public event OnEndButtonPress onPress;
        public event OnEndButtonPressPrevent onPressPrevent;
        public event OnEndButtonWarningChange onWarningChange;
        public event OnEndButtonWarningChangeInfo onWarningChangeInfo;

        public bool IsVirtual { get; private set; }
        public bool IsAutomated { get; private set; }
        public LogicalGroup LogicalGroup { get; set; }

        /// <summary>
        /// Reports the side opposite the button's own Direction. Left gives Right, and any other
        /// value, including Right, gives Left. The Neutral initial value is never returned.
        /// </summary>
        public RenviRen.Direction SignalDirection
        {
            get
            {
                RenviRen.Direction result = RenviRen.Direction.Neutral;
                if (direction == Direction.Left)
                {
                    result = RenviRen.Direction.Right;
                }
                else
                {
                    result = RenviRen.Direction.Left;
                }
                return result;
            }
        }

        int number;
        private bool darkterr;
        ResourceManager rm;
        XMLTree soundTree;
        #endregion       

        public bool DarkTerritory
        {
            get
            {
                return darkterr;
            }
            set
            {
                darkterr = value;
            }
        }

        /// <summary>
        /// True for every Blue and Black variant (14 of the 18 types) and false for Red, RedUp,
        /// RedDown and Via. It depends only on ButtonType, unlike DarkTerritory, which holds the
        /// flag passed to the constructor.
        /// </summary>
        public bool DarkTerritoryType
        {
            get
            {
                bool blackEBType =
                    ButtonType == Type.Black || ButtonType == Type.BlackDown ||
                    ButtonType == Type.BlackUp ||
                    ButtonType == Type.Black45Down || ButtonType == Type.Black45Up ||
                    ButtonType == Type.BlackVertDown ||
                    ButtonType == Type.BlackVertUp ||
                    ButtonType == Type.BlueDown60 ||
                    ButtonType == Type.BlueUp60 ||
                    ButtonType == Type.BlueVertDown ||
                    ButtonType == Type.BlueVertUp ||
                    ButtonType == Type.Blue ||
                    ButtonType == Type.BlueDown ||
                    ButtonType == Type.BlueUp;
                return blackEBType;
            }
        }
        #region Entry Point

        public EndButton(int number, 
            string description, 
            Point location, 
            bool darkterritory,
            DangerLabel.OrientationType LabelOrientation,
            ResourceManager rm,
            Common.Helpers.XMLTree soundTree,
            Random rand)
        {
            // description must not be null. V_ is checked before A_, so "V_A_Exit" gives
            // IsVirtual, IsAutomated and "Exit", while "A_V_Exit" gives only IsAutomated and the
            // description "V_Exit".
            if (description.StartsWith("V_"))
            {
                description = description.Substring(2);
                this.IsVirtual = true;
            }

            if (description.StartsWith("A_"))
            {
                description = description.Substring(2);
                this.IsAutomated = true;
            }
            this.description = description;
            this.location = location;
            this.number = number;
            this.rm = rm;
            this.soundTree = soundTree;
            this.LabelOrientation = LabelOrientation;
            // An Any orientation is replaced once here, so later lookups such as LabelLocation
            // read concrete keys like Up_X. rand.Next(1000) yields 0 to 999. Values 501 to 999
            // (499 of 1000) pick Up or Left, and 0 to 500 (501 of 1000) pick Down or Right.
            if (labelOrientation == DangerLabel.OrientationType.AnyVert)
            {
                int prob = rand.Next(1000);
                if (prob > 500)
                {
                    labelOrientation = DangerLabel.OrientationType.Up;
                }
                else
                {
                    labelOrientation = DangerLabel.OrientationType.Down;
                }
            }
            else if (labelOrientation == DangerLabel.OrientationType.AnyHorz)
            {
                int prob = rand.Next(1000);
                if (prob > 500)
                {
                    labelOrientation = DangerLabel.OrientationType.Left;
                }
                else
                {
                    labelOrientation = DangerLabel.OrientationType.Right;
                }
            }

            this.DarkTerritory = darkterritory;
            canPress = true;
        }
        #endregion

        public override string ToString()
        {
            return description;
        }

        public int Number
        {
            get
            {
                return number;
            }
        }

        /// <summary>
        /// Each read looks up the resource name under Sound/EndButtonPressed in soundTree and asks
        /// the ResourceManager for a stream, so every access repeats both lookups.
        /// </summary>
        public Stream PressSound
        {
            get
            {
                return rm.GetStream(
                    soundTree.GetString(
                        new string[] { "Sound", "EndButtonPressed" }));
            }
        }

        public bool SuppressSound
        {
            get
            {
                return soundsOff;
            }
            set
            {
                soundsOff = value;
            }
        }

        /// <summary>
        /// Gets the location of the end button on the interlocking screen
        /// </summary>
        public Point Location
        {
            get
            {
                return location;
            }
        }

        /// <summary>
        /// Gets/Sets the type of EndButton
        /// </summary>
        public Type ButtonType
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        #region EndButton Events
        /// <summary>
        /// Exactly one of the two events is raised per call, chosen by canPress.
        /// </summary>
        public void Press()
        {
            if (canPress)
            {
                OnPress(new EventArgs());                
            }
            else
            {
                OnPressPrevented(new EventArgs());
            }
        }

        public bool PreventSounds { get; set; }

        protected void OnPress(EventArgs e)
        {
            var handler = onPress;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected void OnPressPrevented(EventArgs e)
        {
            var handler = onPressPrevent;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private void LabelChange(LabelChangeType change)
        {
            var handler = onWarningChangeInfo;
            if (handler != null)
            {
                handler(this, change);
            }
        }

        /// <summary>
        /// Does nothing if a label already exists, so repeated calls raise no events. The new label
        /// uses the already resolved LabelOrientation. The redraw event fires before the LabelAdded
        /// notification, and the removal methods follow the same order.
        /// </summary>
        public void AddDangerLabel()
        {
            if (label == null)
            {
                label = new DangerLabel(
                    DangerLabel.ItemType.EndButton,
                    LabelOrientation);
                DrawLabelAndHook(new EventArgs());
                LabelChange(LabelChangeType.LabelAdded);
            }
        }

        public void RemoveDangerLabel()
        {
            if (label != null)
            {
                label = null;
                DrawLabelAndHook(new EventArgs());
                LabelChange(LabelChangeType.LabelRemoved);
            }
        }

        /// <summary>
        /// The hook is always created facing Down, which matches the fixed Down_X and Down_Y keys
        /// read by HookLocation.
        /// </summary>
        public void AddDangerHook()
        {
            if (hook == null)
            {
                hook = new DangerLabel(
                    DangerLabel.ItemType.EndButton,
                    DangerLabel.OrientationType.Down);
                DrawLabelAndHook(new EventArgs());
                LabelChange(LabelChangeType.HookAdded);
            }
        }

        public void RemoveDangerHook()
        {
            if (hook != null)
            {
                hook = null;
                DrawLabelAndHook(new EventArgs());
                LabelChange(LabelChangeType.HookRemoved);
            }
        }

        public bool HasDangerLabel()
        {
            return (label != null);
        }

        public bool HasDangerHook()
        {
            return (hook != null);
        }

        protected virtual void DrawLabelAndHook(EventArgs eventArgs)
        {
            var handler = onWarningChange;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Reads offsets under EndButton with the orientation name plus _X or _Y and adds them to
        /// Location. Example: Location (100,40) with Up_X = -5 and Up_Y = -12 gives (95,28). A
        /// non-numeric value makes Convert.ToInt32 throw FormatException.
        /// </summary>
        internal Point LabelLocation(Common.Helpers.XMLTree dangerLabelTree)
        {
            return new Point(
                Convert.ToInt32(dangerLabelTree.GetString(
                    new string[]
                    {
                        "EndButton",
                        this.LabelOrientation + "_X"
                    })) + this.Location.X,
                    Convert.ToInt32(dangerLabelTree.GetString(
                        new string[]
                    {
                        "EndButton",
                        this.LabelOrientation + "_Y"
                    })) + this.Location.Y
            );
        }

        //Hook type can only be down
        internal Point HookLocation(Common.Helpers.XMLTree dangerLabelTree)
        {
            return new Point(
                Convert.ToInt32(dangerLabelTree.GetString(
                    new string[]
                    {
                        "EndButtonHook",
                        "Down_X"
                    })) + this.Location.X,
                    Convert.ToInt32(dangerLabelTree.GetString(
                        new string[]
                    {
                        "EndButtonHook",
                        "Down_Y"
                    })) + this.Location.Y
            );
        }

        /// <summary>
        /// Writes a record only when a label or hook is present, so buttons with neither have no
        /// entry. number identifies the button when the record is read back.
        /// </summary>
        internal void Save(Serialization.SimLoadSave saveObj)
        {
            if (this.HasDangerLabel() || this.HasDangerHook())
            {
                Serialization.SimLoadSave.EndButtonData data = new Serialization.SimLoadSave.EndButtonData();
                data.number = this.number;
                data.label = this.HasDangerLabel();
                data.hook = this.HasDangerHook();
                saveObj.endbuttonData.Add(data);
            }
        }

        /// <summary>
        /// Creates markers directly without raising onWarningChangeInfo, then redraws once. A flag
        /// that is false leaves any existing label or hook in place.
        /// </summary>
        internal void Load(Serialization.SimLoadSave.EndButtonData data)
        {
            if (data.label)
            {
                label = new DangerLabel(
                    DangerLabel.ItemType.EndButton,
                    LabelOrientation);
            }

            if (data.hook)
            {
                hook = new DangerLabel(
                    DangerLabel.ItemType.EndButton,
                    DangerLabel.OrientationType.Down);
            }

            DrawLabelAndHook(new EventArgs());
        }
        #endregion
    }
}
