/*
 * A user control that paints a fixed panel of 23-pixel buttons into one PictureBox image and turns
 * mouse presses into named button events. Setting AnnounceSystem subscribes to its start, reset
 * and stop change events, builds the name-to-rectangle map and paints the starting state. Every
 * repaint copies a region from one of four layer bitmaps (base, on, off, blank) into the canvas
 * image using the same rectangle for source and destination, so the layers share the canvas pixel
 * layout. A press raises onButtonPressed with the key of the rectangle hit, but only if IsDefined
 * accepts that key.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Compositing;
using System.ComponentModel;
using RenviRen.GamePlay.AnnounceSystems;

namespace Signals_Basic.PlatformAnnounce.PunchCards
{
	public class PCButtons : UserControl
	{
		private IContainer components;
		internal PictureBox canvas;
		
		/// <summary>
		/// Each resource is copied into a new Bitmap, so the layers belong to this control and
		/// Disconnect can dispose them.
		/// </summary>
		public PCButtons()
		{
			/* We want all the control Sizes to behave relative to current scalings,
			 * but the image drawing is explicitly non-relative 
			*/
			this.AutoScaleMode = AutoScaleMode.None;
			InitializeComponent();
			BUTTONS_BASE = new Bitmap(PCResources.buttons_base);
			BUTTONS_ON = new Bitmap(PCResources.buttons_on);
			BUTTONS_OFF = new Bitmap(PCResources.buttons_off);
			BUTTONS_BLANK = new Bitmap(PCResources.buttons_blank);
		}
		
		/// <summary>
		/// Only the designer container is released here; the layer bitmaps are freed by Disconnect.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.canvas = new PictureBox();
			((ISupportInitialize)(this.canvas)).BeginInit();
			this.SuspendLayout();
			// 
			// canvas
			// 
			this.canvas.Image = PCResources.buttons_base;
			this.canvas.InitialImage = null;
			this.canvas.Location = new Point(0, 0);
			this.canvas.Name = "canvas";
			this.canvas.Size = new Size(273, 200);
			this.canvas.TabIndex = 0;
			this.canvas.TabStop = false;
			this.canvas.MouseDown += new MouseEventHandler(this.canvas_MouseDown);
			// 
			// PCButtons
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.canvas);
			this.Name = "PCButtons";
			this.Size = new Size(273, 200);
			((ISupportInitialize)(this.canvas)).EndInit();
			this.ResumeLayout(false);
		}
		
		public event ButtonPressed onButtonPressed;
		/// <summary>
		/// Every button rectangle is this 23x23 pixel size.
		/// </summary>
		Size BUTTON_SIZE = new Size(23,23);
		
		/// <summary>
		/// Null until a non-null AnnounceSystem is assigned, so no drawing or hit testing works
		/// before then.
		/// </summary>
		Dictionary<string,Rectangle> buttonRects;
		PlatformAnnounceSystem system;
		internal PlatformAnnounceSystem AnnounceSystem 
		{
			get
			{
				return system;
			}
			// The order matters: DrawInitial reads buttonRects, so InitButtonRects must run first.
			// Assigning null only stores it.
			set
			{
				system = value;
				if (system != null)
				{
					Connect();
					InitButtonRects();
					DrawInitial();
				}
			}
		}
		
		private void Connect()
		{
			AnnounceSystem.startButtonChanged += AnnounceSystem_startButtonChanged;
			AnnounceSystem.resetButtonChanged += AnnounceSystem_resetButtonChanged;
			AnnounceSystem.stopButtonChanged += AnnounceSystem_stopButtonChanged;
		}
		
		/// <summary>
		/// Must run while AnnounceSystem is still the connected instance; after it the layers are
		/// disposed, so no draw method may be called.
		/// </summary>
		public void Disconnect()
		{
			AnnounceSystem.startButtonChanged -= AnnounceSystem_startButtonChanged;
			AnnounceSystem.resetButtonChanged -= AnnounceSystem_resetButtonChanged;
			AnnounceSystem.stopButtonChanged -= AnnounceSystem_stopButtonChanged;
			
			BUTTONS_BASE.Dispose();
			BUTTONS_ON.Dispose();
			BUTTONS_OFF.Dispose();
			BUTTONS_BLANK.Dispose();
		}
		
		void AnnounceSystem_stopButtonChanged()
		{
			DrawButton("CONTROL_STOP",AnnounceSystem.StopButton);
		}
		
		void AnnounceSystem_resetButtonChanged()
		{
			DrawButton("CONTROL_RESET",AnnounceSystem.ResetButton);
		}
		
		void AnnounceSystem_startButtonChanged()
		{
			DrawButton("CONTROL_START",AnnounceSystem.StartButton);
		}
		
		/// <summary>
		/// Defined keys get the off layer and all others the blank layer, so every button starts
		/// unlit.
		/// </summary>
		void DrawInitial()
		{
			var e = buttonRects.GetEnumerator();
			
			using (var g = Graphics.FromImage(canvas.Image))
			{
				while (e.MoveNext())
				{
					if (IsDefined(e.Current.Key))
					{
						Operations.StraightCopyAlpha(BUTTONS_OFF,buttonRects[e.Current.Key],(Bitmap)canvas.Image,	buttonRects[e.Current.Key]);
					} else
						Operations.StraightCopyAlpha(BUTTONS_BLANK,buttonRects[e.Current.Key],(Bitmap)canvas.Image,	buttonRects[e.Current.Key]);
				}
			}
		}
		
		/// <summary>
		/// Each check can only clear retval, never set it back. CONTROL_ keys pass every check and
		/// stay true, and an empty name returns false.
		/// </summary>
		bool IsDefined(string buttonName)
		{
			bool retval = true;
			
			if (string.IsNullOrEmpty(buttonName))
			{
				retval = false;
			}
			
			// A group key joins three two-character keys: "GROUP_111213" is split into "11", "12"
			// and "13", and is undefined if any of them is.
			if (buttonName.StartsWith("GROUP_"))
			{
				string name = buttonName.Substring(6);
				string button1 = name.Substring(0,2);
				string button2 = name.Substring(2,2);
				string button3 = name.Substring(4,2);
				if (!IsDefined(button3)
				    || !IsDefined(button2)
				    || !IsDefined(button1))
				    {
				    	retval = false;
				    }
			}
			
			if (buttonName.StartsWith("UNUSED_"))
			{
				retval = false;
			}
			
			if (buttonName.Length == 2)
			{
				int x = -1;
				int y = -1;
				char z;
				z=buttonName[0];
				// A failed parse leaves 0, which fails the range test, so non-digit names skip the
				// lookup and keep their result.
				int.TryParse(z.ToString(), out x);
				int.TryParse(buttonName[1].ToString(),out y);
				
				if ((x > 0) && (x <= 6)) 
				{
					if ((y > 0) && (y <= 3))
					{
						// Definitions is zero-based by row then column, so "23" reads [1,2].
						if (AnnounceSystem.Definitions[x-1,y-1] == false)
						{
							retval = false;
						}
					} 
				}
				
			}
			return retval;
		}
		
		/// <summary>
		/// The base layer is redrawn first to erase the old state before the on, off or blank layer
		/// is laid over it. Only this rectangle is invalidated, so only it is repainted.
		/// </summary>
		void DrawButton(string name, bool illuminated)
		{
			using (var g = Graphics.FromImage(canvas.Image))
			{
				g.DrawImage(BUTTONS_BASE,buttonRects[name],buttonRects[name],GraphicsUnit.Pixel);
				
				if (IsDefined(name))
				{
					g.DrawImage((illuminated==true ? BUTTONS_ON : BUTTONS_OFF),buttonRects[name],buttonRects[name],GraphicsUnit.Pixel);
				} else
				{
					g.DrawImage(BUTTONS_BLANK,buttonRects[name],buttonRects[name],GraphicsUnit.Pixel);
				}
			}
			canvas.Invalidate(buttonRects[name]);
		}
		
		/// <summary>
		/// Undefined keys are skipped, so their pixels keep whatever was last drawn there.
		/// Illumination is read from the system key by key.
		/// </summary>
		void DrawAllButtons()
		{
			var e = buttonRects.GetEnumerator();
			using (var g = Graphics.FromImage(canvas.Image))
			{
				while (e.MoveNext())
				{
					if (IsDefined(e.Current.Key))
					{
						g.DrawImage(BUTTONS_BASE,buttonRects[e.Current.Key],buttonRects[e.Current.Key],GraphicsUnit.Pixel);
						g.DrawImage((AnnounceSystem.ButtonIlluminated(e.Current.Key)==true ? BUTTONS_ON : BUTTONS_OFF),buttonRects[e.Current.Key],buttonRects[e.Current.Key],GraphicsUnit.Pixel);
						
					} 
				}
			}
			canvas.Invalidate();
		}
		
		/// <summary>
		/// Buttons lie in two blocks of four columns (x from 27 and from 149) on rows at y 17, 42,
		/// 66 and 157. Rectangles in a row start 24 or 25 pixels apart and are 23 wide, so none
		/// overlap.
		/// </summary>
		void InitButtonRects()
		{
			buttonRects = new Dictionary<string, Rectangle>();
			
			buttonRects.Add("11",new Rectangle(new Point(27,17),BUTTON_SIZE));
			buttonRects.Add("12",new Rectangle(new Point(51,17),BUTTON_SIZE));
			buttonRects.Add("13",new Rectangle(new Point(76,17),BUTTON_SIZE));
			buttonRects.Add("GROUP_111213",new Rectangle(new Point(100,17),BUTTON_SIZE));
			
			buttonRects.Add("21",new Rectangle(new Point(149,17),BUTTON_SIZE));
			buttonRects.Add("22",new Rectangle(new Point(173,17),BUTTON_SIZE));
			buttonRects.Add("23",new Rectangle(new Point(197,17),BUTTON_SIZE));
			buttonRects.Add("GROUP_212223",new Rectangle(new Point(221,17),BUTTON_SIZE));
			
			buttonRects.Add("31",new Rectangle(new Point(27,42),BUTTON_SIZE));
			buttonRects.Add("32",new Rectangle(new Point(51,42),BUTTON_SIZE));
			buttonRects.Add("33",new Rectangle(new Point(76,42),BUTTON_SIZE));
			buttonRects.Add("GROUP_313233",new Rectangle(new Point(100,42),BUTTON_SIZE));
			
			buttonRects.Add("41",new Rectangle(new Point(149,42),BUTTON_SIZE));
			buttonRects.Add("42",new Rectangle(new Point(173,42),BUTTON_SIZE));
			buttonRects.Add("43",new Rectangle(new Point(197,42),BUTTON_SIZE));
			buttonRects.Add("GROUP_414243",new Rectangle(new Point(221,42),BUTTON_SIZE));
			
			buttonRects.Add("51",new Rectangle(new Point(27,66),BUTTON_SIZE));
			buttonRects.Add("52",new Rectangle(new Point(51,66),BUTTON_SIZE));
			buttonRects.Add("53",new Rectangle(new Point(76,66),BUTTON_SIZE));
			buttonRects.Add("GROUP_515253",new Rectangle(new Point(100,66),BUTTON_SIZE));
			
			buttonRects.Add("61",new Rectangle(new Point(149,66),BUTTON_SIZE));
			buttonRects.Add("62",new Rectangle(new Point(173,66),BUTTON_SIZE));
			buttonRects.Add("63",new Rectangle(new Point(197,66),BUTTON_SIZE));
			buttonRects.Add("GROUP_616263",new Rectangle(new Point(221,66),BUTTON_SIZE));
			
			buttonRects.Add("UNUSED_5", new Rectangle(new Point(27,157),BUTTON_SIZE));
			buttonRects.Add("UNUSED_0", new Rectangle(new Point(51,157),BUTTON_SIZE));
			buttonRects.Add("CONTROL_STOP",new Rectangle(new Point(76,157),BUTTON_SIZE));
			buttonRects.Add("UNUSED_1",new Rectangle(new Point(100,157),BUTTON_SIZE));
			
			buttonRects.Add("UNUSED_2",new Rectangle(new Point(149,157),BUTTON_SIZE));
			buttonRects.Add("CONTROL_RESET",new Rectangle(new Point(173,157),BUTTON_SIZE));
			buttonRects.Add("UNUSED_3",new Rectangle(new Point(197,157),BUTTON_SIZE));
			buttonRects.Add("UNUSED_4",new Rectangle(new Point(221,157),BUTTON_SIZE));
		}
		
		/// <summary>
		/// Undefined buttons, such as UNUSED_ keys or groups with an undefined member, raise
		/// nothing.
		/// </summary>
		void canvas_MouseDown(object sender, MouseEventArgs e)
		{
			if (IsHitPoint(e.Location, out string buttonPressed))
			{
				if (IsDefined(buttonPressed))
				{
					if (onButtonPressed != null)
					{
						onButtonPressed(buttonPressed);
					}
				}
			}
		}
		
		/// <summary>
		/// Since the rectangles do not overlap, at most one can match; a miss returns false with an
		/// empty key.
		/// </summary>
		bool IsHitPoint(Point point, out string buttonPressed)
		{
			bool retval = false;
			buttonPressed = String.Empty;
			
			var e = buttonRects.GetEnumerator();
			
			while (e.MoveNext())
			{
				var s = e.Current;
				if (s.Value.Contains(point))
				{
					retval = true;
					buttonPressed = e.Current.Key;
					break;
				}
			}
			
			return retval;
		}
		
		Bitmap BUTTONS_BASE;
		Bitmap BUTTONS_ON;
		Bitmap BUTTONS_OFF;
		Bitmap BUTTONS_BLANK;
		
		/// <summary>
		/// Repaints every defined button from the system's current illumination state.
		/// </summary>
		internal void CheckIllumination()
		{
			DrawAllButtons();
		}
	}
}
