/*
 * Provides a small tool window for setting or revoking a route by typing a signal name and an
 * end-button name. Every text change runs CheckEnables, which reads ValidRouteExists. That getter
 * looks up both names in the simulation, tints the boxes, searches for a route and stores any
 * match in FoundRoute. The Set button acts on that stored route. After a successful set, the
 * result text is held in RouteResultString and RouteResult until the boxes are cleared and the
 * next check shows it.
 */
using System;
using System.Windows.Forms;
using RenviRen.Interlocking;
using RenviRen.UI;
using RenviRen.UI.Buttons;
using RenviRen.Simulation;
using RenviRen;

namespace Signals_Basic.Forms
{
	public class ManualRouteForm : Form
	{
		RenviRen.Simulation.Sim simulation;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox signalBox;
		private System.Windows.Forms.TextBox endbuttonBox;
		private System.Windows.Forms.Button setButton;
		private System.Windows.Forms.Button revokeButton;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel routeStatus;
		
		public ManualRouteForm(Sim simulation)
		{
			InitializeComponent();
			// Must come before the boxes are cleared, because that fires the TextChanged handlers
			// wired in InitializeComponent, and they call into simulation.
			this.simulation = simulation;
			this.signalBox.Text = "";
			endbuttonBox.Text = "";
			routeStatus.Text = "OK";
		}
		
		private void signalBox_TextChanged(object sender, EventArgs e)
		{
			CheckEnables();
		}
		
		private Route FoundRoute { get; set; }
		
		private bool RouteResult { get; set; }
		
		private string RouteResultString { get; set; }
		
		/// <summary>
		/// This getter has side effects. It recolours both boxes, writes the status label and may
		/// store FoundRoute. Green means the name was found, yellow means it was typed but not
		/// found, and the window colour means the box is empty.
		/// </summary>
		private bool ValidRouteExists
		{
			get
			{
				bool checkOk = false;
				Signal sig = simulation.SignalByName(this.signalBox.Text);
				EndButton endButton = simulation.EndButtonByName(this.endbuttonBox.Text);
				if(sig != null)
				{
					this.signalBox.BackColor = System.Drawing.Color.LightGreen;
				} else {
					if(!String.IsNullOrEmpty(this.signalBox.Text))
					{
						this.signalBox.BackColor = System.Drawing.Color.LightYellow;
					} else {
						this.signalBox.BackColor = System.Drawing.SystemColors.Window;
					}
				}
				if(endButton != null)
				{
					this.endbuttonBox.BackColor = System.Drawing.Color.LightGreen;
				} else {
					if(!String.IsNullOrEmpty(this.endbuttonBox.Text))
					{
						this.endbuttonBox.BackColor = System.Drawing.Color.LightYellow;
					} else {
						this.endbuttonBox.BackColor = System.Drawing.SystemColors.Window;
					}
				}
				Interlocking.RouteCheck argResult = default(Interlocking.RouteCheck);
				if(sig != null && endButton != null)
				{
					Route route = simulation.routeList.FindRouteInactiveSignal(sig, endButton, out argResult);

					// When the search fails, FoundRoute keeps its earlier value.
					if(route != null)
					{
						FoundRoute = route;
						checkOk = true;
					}
					this.routeStatus.Text = simulation.Loc.Get((uint) simulation.routeList.RouteStatus);
				} else if(String.IsNullOrEmpty(signalBox.Text) && String.IsNullOrEmpty(endbuttonBox.Text) && RouteResult)
				{
					// Reached after setButton_Click clears both boxes. Clearing signalBox first
					// lands in the last branch; clearing endbuttonBox then lands here, shows the
					// stored set result and resets the flag so it is shown only once.
					this.routeStatus.Text = RouteResultString;
					RouteResultString = "";
					RouteResult = false;
				} else {
					this.routeStatus.Text = String.Format("Searched: No route found from '{0}' to '{1}'", signalBox.Text, endbuttonBox.Text);
				}
				return checkOk;
				
			}
		}
		
		/// <summary>
		/// Set is enabled only when a route was found; Revoke only when the typed signal has an
		/// attached route.
		/// </summary>
		private void CheckEnables() {
			if(ValidRouteExists) {
				this.setButton.Enabled = true;
			} else {
				this.setButton.Enabled = false;
			}
			Signal sig = simulation.SignalByName(this.signalBox.Text);
			if(sig != null)
			{
				if(sig.AttachedRoute != null) { //Wenn die route des Signals gesetzt ist
					this.revokeButton.Enabled = true;
				} else {
					this.revokeButton.Enabled = false;
				}
			} else {
				this.revokeButton.Enabled = false;
			}
		}

		void endbuttonBox_TextChanged(object sender, EventArgs e)
		{
			CheckEnables();
		}
		void setButton_Click(object sender, EventArgs e)
		{
			if(FoundRoute != null)
			{
				FoundRoute.StartSignal.SignalAspect = Signal.VisualAspect.Activated;
				Interlocking.SetRoute(simulation, FoundRoute);
				this.routeStatus.Text = simulation.Loc.Get((uint)simulation.routeList.RouteStatus);
				// Saved because clearing the boxes below re-runs the checks, which overwrite the
				// label; the empty-box branch of ValidRouteExists puts it back.
				RouteResultString = this.routeStatus.Text;
				RouteResult = true;
				this.signalBox.Text = "";
				this.endbuttonBox.Text = "";
			}
			else
			{
				this.routeStatus.Text = "OK";
			}
		}
		
		void revokeButton_Click(object sender, EventArgs e)
		{
			Signal sig = simulation.SignalByName(this.signalBox.Text);
			if(sig != null && sig.AttachedRoute != null) {
				simulation.RemoveFromActiveSignals(sig);
				// RevokeRoute is given sig.AttachedRoute, which is read before DetachRoute is
				// called.
				Interlocking.RevokeRoute(simulation, sig.AttachedRoute);
				sig.DetachRoute();
				this.signalBox.Text = "";
				this.endbuttonBox.Text = "";
				this.routeStatus.Text = String.Format("Revoked from {0}", sig.Description);
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.signalBox = new System.Windows.Forms.TextBox();
			this.endbuttonBox = new System.Windows.Forms.TextBox();
			this.setButton = new System.Windows.Forms.Button();
			this.revokeButton = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.routeStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// signalBox
			// 
			this.signalBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.signalBox.Location = new System.Drawing.Point(12, 24);
			this.signalBox.Name = "signalBox";
			this.signalBox.Size = new System.Drawing.Size(100, 23);
			this.signalBox.TabIndex = 0;
			this.signalBox.Text = "sign num";
			this.signalBox.TextChanged += new System.EventHandler(this.signalBox_TextChanged);
			// 
			// endbuttonBox
			// 
			this.endbuttonBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.endbuttonBox.Location = new System.Drawing.Point(132, 24);
			this.endbuttonBox.Name = "endbuttonBox";
			this.endbuttonBox.Size = new System.Drawing.Size(100, 23);
			this.endbuttonBox.TabIndex = 1;
			this.endbuttonBox.Text = "eb num";
			this.endbuttonBox.TextChanged += new System.EventHandler(this.endbuttonBox_TextChanged);
			// 
			// setButton
			// 
			this.setButton.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.setButton.Location = new System.Drawing.Point(157, 62);
			this.setButton.Name = "setButton";
			this.setButton.Size = new System.Drawing.Size(84, 37);
			this.setButton.TabIndex = 2;
			this.setButton.Text = "Set";
			this.setButton.UseVisualStyleBackColor = true;
			this.setButton.Click += new System.EventHandler(this.setButton_Click);
			// 
			// revokeButton
			// 
			this.revokeButton.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.revokeButton.Location = new System.Drawing.Point(12, 76);
			this.revokeButton.Name = "revokeButton";
			this.revokeButton.Size = new System.Drawing.Size(81, 23);
			this.revokeButton.TabIndex = 3;
			this.revokeButton.Text = "Revoke";
			this.revokeButton.UseVisualStyleBackColor = true;
			this.revokeButton.Click += new System.EventHandler(this.revokeButton_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.routeStatus});
			this.statusStrip1.Location = new System.Drawing.Point(0, 120);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(253, 22);
			this.statusStrip1.TabIndex = 4;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// routeStatus
			// 
			this.routeStatus.Name = "routeStatus";
			this.routeStatus.Size = new System.Drawing.Size(67, 17);
			this.routeStatus.Text = "[Route Info]";
			// 
			// ManualRouteForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(253, 142);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.revokeButton);
			this.Controls.Add(this.setButton);
			this.Controls.Add(this.endbuttonBox);
			this.Controls.Add(this.signalBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "ManualRouteForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Manual Route Setting";
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
