/*
 * A small always-on-top console window that reads one command per Enter press and applies it to
 * the simulation. The only recognised command is "set speed N", which sets the simulation timer's
 * SpeedMultiplier to N.
 */
using System;
using System.Windows.Forms;

using Common.Debug;
using RenviRen.Simulation;

namespace Signals_Basic.Forms {
	public class Commands : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox textBox1;

		private DebugConsole Console;
		private Sim simulation;
	
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();   
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.Black;
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBox1.ForeColor = System.Drawing.Color.White;
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(503, 142);
			this.textBox1.TabIndex = 0;
			this.textBox1.KeyDown += new KeyEventHandler(this.textBox1_KeyDown);
			// 
			// Commands
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(503, 142);
			this.Controls.Add(this.textBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Commands";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Console";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public Commands(DebugConsole Console, Sim simulation)
		{
			InitializeComponent();
			
			this.Console = Console;
			this.simulation = simulation;
		}

		#region Event handling

		private void textBox1_KeyDown(object sender, KeyEventArgs e)
		{
			// Key value 13 is Enter. Suppressing the key press stops the multiline box from
			// inserting a newline before the text is read and cleared.
			if( e.KeyValue == 13 )
			{
				ProcessLine();
				e.SuppressKeyPress = true;
			}
		}

		private void ProcessLine()
		{
			// The box is cleared after every Enter, so its whole text is the one command just
			// typed.
			string line = this.textBox1.Text;

			// We only have one command to speak of at the moment...
			if( line.StartsWith( "set speed" ))
			{
				// Splitting is on single spaces, so "set speed 2.5" yields "set", "speed", "2.5".
				// "set speed  2" leaves an empty third part, which fails to convert and is
				// ignored.
				string[] commandParts = line.Split(new char[]{ ' ' });

				if( commandParts.Length > 2 )
				{
					string speedStr = commandParts[2].Trim();

					try
					{
						this.simulation.timer.SpeedMultiplier = Convert.ToDouble( speedStr );
					}
					catch
					{
						// Invalid speed, just ignore this
					}
				}
			}
			// The box is cleared whether or not the command was recognised.
			this.textBox1.Text = "";
		}

		#endregion
	}
}
