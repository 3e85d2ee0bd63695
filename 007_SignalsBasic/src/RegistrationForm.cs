/*
 * Provides the modal registration dialog for RegistrationHelper.PromptForRegistration. It exposes
 * the entered name, email, key and newsletter choice as properties. Every edit to the text boxes
 * re-runs the same name, key and email checks that RegistrationHelper uses, and the register
 * button is enabled only when all of them pass. On a start that is not the first, the "not now"
 * and "already registered" buttons stay disabled until a random countdown ends. Closes reported as
 * UserClosing are cancelled.
 */
#region Using directives

using System;
using System.Windows.Forms;
using Signals_Basic.Registration;
using Common.Helpers;

#endregion

namespace Signals_Basic
{
	public partial class RegistrationForm : Form
	{
		#region Private attributes

		private bool				IsFirstStart		= false;

		/// <summary>
		/// Seconds left before the two dismiss buttons unlock, shown in their captions while above
		/// zero.
		/// </summary>
		private int					countDownValue		= 0;

		#endregion
		private string maybeLaterString = string.Empty;
		private string alreadyRegisteredString = string.Empty;

		Timer timer = new Timer();

		#region Constructor

		public RegistrationForm(bool isFirstStart)
		{
			InitializeComponent();

            IsFirstStart = isFirstStart;

            // Saves the designer captions before the countdown adds numbers to them, so the plain
            // text can be restored afterwards.
            alreadyRegisteredString = alreadyRegisteredButton.Text;
            maybeLaterString = notNowButton.Text;

			// Runs once at construction, so the register button starts disabled while the fields
			// are still empty.
			CheckEnables();

			timer.Interval = 1000;
			timer.Tick += new EventHandler(timer_Tick);

			System.Random r = new Random();
			// The upper bound is exclusive, so the wait is 5 to 14 seconds.
			countDownValue = r.Next(5, 15);

			if(IsFirstStart == false)
			{
				alreadyRegisteredButton.Enabled = false;
				notNowButton.Enabled = false;
			}
		}

		#endregion

		void timer_Tick(object sender, EventArgs e)
		{
			countDownValue--;

			// Starting from 5, ticks show (4), (3), (2) and (1). The fifth tick reaches 0, stops
			// the timer, restores the captions and enables both buttons.
			if(countDownValue <= 0)
			{
				countDownValue = 0;
				timer.Stop();
			}

			if(countDownValue > 0)
			{
				notNowButton.Text = string.Format("{0} ({1})",
                    maybeLaterString, countDownValue);
				
				alreadyRegisteredButton.Text = string.Format("{0} ({1})",
					alreadyRegisteredString, countDownValue);
			}
			else
			{
				notNowButton.Text = maybeLaterString;
				alreadyRegisteredButton.Text = alreadyRegisteredString;

				notNowButton.Enabled = true;
				alreadyRegisteredButton.Enabled = true;
			}
		}

		public string FirstName
		{
			get { return fNameBox.Text; }
		}

		public string LastName
		{
			get{return lNameBox.Text;}
		}
		
		public string RegistrationKey
		{
			get{ return regKeyBox.Text;}
		}

		public string RegistrationKeyCleaned
		{
			get{ return RegistrationHelper.CleanKey(RegistrationKey); }
		}

		public bool NewsLetter
		{
			get { return newslettersCheck.Checked;}
		}

		public string Email
		{
			get { return emailBox.Text;}
		}

		#region UI Events

		private void label5_Click(object sender, EventArgs e)
		{
		}

		private void fNameBox_TextChanged(object sender, EventArgs e)
		{
			CheckEnables();
		}

		#endregion

		/// <summary>
		/// Checks the enables.
		/// </summary>
		private void CheckEnables()
		{
			if(this.ValuesAreValid == true)
			{
				registerButton.Enabled = true;
			}
			else
			{
				registerButton.Enabled = false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [values are valid].
		/// </summary>
		/// <value><c>true</c> if [values are valid]; otherwise, <c>false</c>.</value>
		private bool ValuesAreValid
		{
			get
			{
				bool retVal = true;

				// The key is checked after cleaning, so separators and digits do not count toward
				// its 16 characters.
				if(RegistrationHelper.KeyValid(this.RegistrationKeyCleaned) == false)
				{
					retVal = false;
				}

				if(RegistrationHelper.ValidateName(this.FirstName) == false)
				{
					retVal = false;
				}

				if(RegistrationHelper.ValidateName(this.LastName) == false)
				{
					retVal = false;
				}

				if(StringHelper.IsValidEmailAddress(this.Email)==false)
				{
					retVal = false;
				}

				return retVal;
			}
		}

		#region UI

		private void lNameBox_TextChanged(object sender, EventArgs e)
		{
			this.CheckEnables();
		}

		private void emailBox_TextChanged(object sender, EventArgs e)
		{
			CheckEnables();
		}

		private void regKeyBox_TextChanged(object sender, EventArgs e)
		{
			CheckEnables();
		}

		private void regKeyBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Uppercases each typed character as it is entered.
			e.KeyChar = char.ToUpperInvariant(e.KeyChar);
		}

		#endregion

		#region Form event handlers


		private void RegistrationForm_Shown(object sender, EventArgs e)
		{
			if(IsFirstStart == false)
			{
				// The countdown runs only when the buttons were disabled in the constructor.
				this.timer.Start();
			}
		}

		private void RegistrationForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if(e.CloseReason == CloseReason.UserClosing)
			{
				// Blocks closes reported as UserClosing, so the dialog is left through its
				// buttons' DialogResult.
				e.Cancel = true;
			}
		}

		private void registerButton_Click(object sender, EventArgs e)
		{
		}
		#endregion
        
		protected override void  Dispose(bool disposing)
		{
			if (disposing)
			{
				// The timer is not added to components, so it is disposed here separately.
				timer.Dispose();
			}

			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
    }
}
