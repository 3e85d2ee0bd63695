/*
 * Shows the technician view for a PowerCycleManager. While Manager.Available is true it shows the
 * technician with instructions and a proceed button; otherwise it shows the away picture and a
 * waiting message. The layout is redone on every stateChange event of the manager. Pressing
 * proceed switches to the waiting message and sets the manager's power-cut time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RenviRen.Simulation;
using RenviRen.GamePlay;


namespace Signals_Basic.Forms
{
	public partial class TechnicianCommControl : UserControl
	{
		private Sim simulation;
		public Sim Simulation
		{
			get
			{
				return simulation;
			}
			set
			{
				simulation = value;
			}
		}

		private PowerCycleManager manager;
		private PowerCycleManager Manager
		{
			get
			{
				return manager;
			}
			set
			{
				manager = value;
			}
		}

		/// <summary>
		/// manager must not be null, because it is subscribed to and read by LayoutUI at once.
		/// </summary>
		public TechnicianCommControl(Sim simulation, PowerCycleManager manager)
		{
			InitializeComponent();
			this.Simulation = simulation;

			this.Manager = manager;
			manager.stateChange += new PowerCycleManagerStateChange(Manager_stateChange);
			LayoutUI();
		}

		void Manager_stateChange()
		{
			LayoutUI();
		}

		private void LayoutUI()
		{
			if (Manager.Available)
			{
				SetPreInstructions();
			}
			else
			{
				SetTechnicianAway();
			}
		}

		public bool TechnicianPresent
		{
			get
			{
				// False both when there is no manager and when it is unavailable.
				return Manager != null && Manager.Available;
			}
		}


		private void SetTechnicianAway()
		{
			this.SuspendLayout();
			techPresent.Visible = false;
			techAwayLabel.Visible = true;
			techAway.Visible = true;
			introductionLabel.Visible = false;

			preInstructionPanel.Visible = false;
			proceedCancelPanel.Visible = false;

            // Panels are stacked 10 pixels below the element above them.
            panelPostInstruction.Top = techAway.Bottom + 10;
			panelPostInstruction.Visible = true;

			this.ResumeLayout();
		}

		private void SetPreInstructions()
		{
			this.SuspendLayout();
			techAwayLabel.Visible = false;
			techAway.Visible = false;
			techPresent.Visible = true;
			introductionLabel.Visible = true;

			preInstructionPanel.Top = techPresent.Bottom + 10;
			proceedCancelPanel.Top = preInstructionPanel.Bottom + 10;

			preInstructionPanel.Visible = true;
			proceedCancelPanel.Visible = true;

			panelPostInstruction.Visible = false;

			CenterProceedCancelButtons();
			this.ResumeLayout();
		}

		private void TechnicianCommControl_Paint(object sender, PaintEventArgs e)
		{

		}

		private void proceedButton_Click(object sender, EventArgs e)
		{
			SetPostInstructions();
			InitiatePowerCut();
		}

		private void InitiatePowerCut()
		{
			// The cut is set from the simulation clock, not the wall clock: its current time plus
			// RandomProvider.Next(30, 45) seconds.
			Manager.TimeToCutPower = simulation.timer.Now.AddSeconds(simulation.RandomProvider.Next(30, 45));
		}

		private void SetPostInstructions()
		{
			this.SuspendLayout();
			introductionLabel.Visible = false;
			
			panelPostInstruction.Visible = true;
			this.ResumeLayout();
		}

		/// <summary>
		/// Centres the button in its panel using integer division: a 200x40 panel and a 75x23
		/// button give the location (62, 8).
		/// </summary>
		private void CenterProceedCancelButtons()
		{
			int top = (proceedCancelPanel.Height - proceedButton.Height) / 2;
			proceedButton.Location = new Point((proceedCancelPanel.Width - proceedButton.Width) / 2, top);
		}

		private void proceedCancelPanel_Resize(object sender, EventArgs e)
		{
			CenterProceedCancelButtons();
		}

		private void TechnicianCommControl_Resize(object sender, EventArgs e)
		{
			
		}
	}
}
