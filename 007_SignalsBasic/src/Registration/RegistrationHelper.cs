/*
 * Runs the product-registration flow against a registry key held by Main. PromptForRegistration
 * shows the form when registration is enforced, the key is not validated and the stored details
 * fail validation, and then records the entered details and a prompt time. SyncWithServer later
 * sends the stored details to a web endpoint once they pass validation and no upload mark exists
 * yet. A reply starting with "OK" sets ShowConfirmRequired, and ShowConfirm writes a GUID under
 * "RSrvrConnected". IsRegistrationUploaded checks that value, so it stops further uploads.
 */
using System;
using System.Text;
using Common.Helpers;
using System.Net;

namespace Signals_Basic.Registration
{
	public class RegistrationHelper
	{
		private Main					mainForm			= null;
		/// <summary>
		/// Stays null until the first request and is never reset here, so each helper instance
		/// sends at most one request.
		/// </summary>
		WebClient						client				= null;

		public RegistrationHelper(Main mainForm)
		{
			this.mainForm = mainForm;
		}

		public void SyncWithServer()
		{
			// All five conditions must hold. RegistrationValid means the stored details pass
			// validation, and IsRegistrationUploaded being false means no GUID mark has been saved
			// yet.
			if (      (mainForm.RegistrationEnforced == true)
				&& (mainForm.keyValidated == false)
				&& (this.RegistrationValid == true)
				&& (this.IsRegistrationUploaded == false)
				&& (client == null))
			{
				client = new WebClient();
				// The handler is attached before the async call starts, so it cannot miss the
				// completion.
				client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownloadStringCompleted);
			
				try
				{
					client.DownloadStringAsync(
						new Uri("https://registration-host.example/registration/submitapp.php?" 
						+ this.GetVars()));
				}
				catch (Exception)
				{
					//This is fine.
				}
			}
		}

		public bool ShowConfirmRequired
		{ get; private set; }

		public void ShowConfirm()
		{
			using(Forms.RegistrationCompleteForm registration = new Signals_Basic.Forms.RegistrationCompleteForm())
			{
				registration.Location = ScreenHelper.CenterScreen(mainForm, registration);
				registration.TopMost = true;
				if (registration.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
                    // Any new GUID counts, because IsRegistrationUploaded only checks that the
                    // value parses as a GUID.
                    Main.ProductRegistryKey.SetValue("RSrvrConnected", Guid.NewGuid().ToString());
                    Main.ProductRegistryKey.Flush();
				}
			}
		}

		void  DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			// Success is true only when there is no error, a result exists and, after the optional
			// prefix is stripped, the text starts with "OK". A reply that starts with "ERROR" or
			// with anything else is ignored.
			bool success = false;

			if ((e.Error == null) && (e.Result != null))
			{
				string result = e.Result;

				// Removes this three-character prefix when present, so the "ERROR"/"OK" checks see
				// the reply's first real characters.
				if (result.StartsWith("ï»¿"))
				{
					result = result.Substring(3);
				}

				if (result.StartsWith("ERROR") == false)
				{
					if (result.StartsWith("OK"))
					{
						success = true;
					}
				}
			}

			if (success == true)
			{
				// Only ever set to true here. The caller reads it to decide whether to call
				// ShowConfirm.
				this.ShowConfirmRequired = true;
			}
		}

		private string GetVars()
		{
			//fname, lname, email, key

			string rn = (string)Main.ProductRegistryKey.GetValue("RNews", null);
			string news = "0";

			// The check matches the text "True", the form in which the NewsLetter bool stored by
			// PromptForRegistration is read back.
			if (rn == "True")
			{
				news = "1";
			}

			StringBuilder sb = new StringBuilder();
			// Each value is percent-escaped, so a first name of "Ann Lee" gives "fname=Ann%20Lee".
			// A missing value becomes an empty parameter.
			sb.Append(string.Format("{0}={1}", "fname", Uri.EscapeDataString(this.GetString("FName") ?? string.Empty)));
			sb.Append(string.Format("&{0}={1}", "lname", Uri.EscapeDataString(this.GetString("LName") ?? string.Empty)));
			sb.Append(string.Format("&{0}={1}", "email", Uri.EscapeDataString(this.GetString("REmail") ?? string.Empty)));
			sb.Append(string.Format("&{0}={1}", "key", Uri.EscapeDataString(this.GetString("RKey") ?? string.Empty)));
			sb.Append(string.Format("&{0}={1}", "newsletter", news));
			sb.Append(string.Format("&{0}={1}", "lang", mainForm.Loc.Language));

			return sb.ToString();
		}

		public bool IsRegistrationUploaded
		{
			get
			{
				bool retVal = false;
                string cvalue = (string)Main.ProductRegistryKey.GetValue("RSrvrConnected", string.Empty);
                if (StringHelper.IsGuid(cvalue) == true)
                {
                    retVal = true;
                }

				return retVal;
			}
		}

		public void PromptForRegistration(bool isFirstStart)
		{
			if (this.UserQualifiesForPrompting == true)
			{
				using(RegistrationForm form = new RegistrationForm(isFirstStart))
				{
					form.Location = ScreenHelper.CenterScreen(mainForm, form);
					System.Windows.Forms.DialogResult result = form.ShowDialog();

					if (result == System.Windows.Forms.DialogResult.OK)
					{
                        // Every dialog outcome handled here records the prompt time, which starts
                        // a new four-day wait in UserQualifiesForPrompting. Only OK also saves the
                        // entered details.
                        Main.ProductRegistryKey.SetValue("PDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        Main.ProductRegistryKey.SetValue("FName", form.FirstName);
                        Main.ProductRegistryKey.SetValue("LName", form.LastName);
                        Main.ProductRegistryKey.SetValue("RKey", form.RegistrationKeyCleaned);
                        Main.ProductRegistryKey.SetValue("RNews", form.NewsLetter);
                        Main.ProductRegistryKey.SetValue("REmail", form.Email);
                        Main.ProductRegistryKey.Flush();
					}
					else if (result == System.Windows.Forms.DialogResult.Cancel)
					{
                        Main.ProductRegistryKey.SetValue("PDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
					}
                    else if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        Main.ProductRegistryKey.SetValue("PDate", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    }
				}

				// Lets pending window messages run after the modal dialog closes.
				System.Windows.Forms.Application.DoEvents();

			}
		}

		private DateTime GetTimeLastPrompted()
		{
			DateTime result = DateTime.MinValue;

			try
			{
                string cString = (string)Main.ProductRegistryKey.GetValue("PDate", DateTime.MinValue.ToString("yyyyMMddHHmmss"));

                // If parsing fails, TryParseExact sets result to DateTime.MinValue. A missing
                // "PDate" falls back to MinValue's own text, so both cases count as never
                // prompted.
                DateTime.TryParseExact(cString,
                    "yyyyMMddHHmmss",
					System.Globalization.CultureInfo.InvariantCulture,
					System.Globalization.DateTimeStyles.None, out result);
			}
			catch (Exception)
			{
			}

			return result;
		}


		private bool UserQualifiesForPrompting
		{
			get
			{
				bool result = false;

                if (mainForm.RegistrationEnforced == true
                    && mainForm.keyValidated == false
                    && RegistrationValid == false)
                {
                    DateTime last = this.GetTimeLastPrompted();

                    // A stored time in the future, for example after the clock was set back, also
                    // triggers a prompt. Otherwise it prompts once more than four days have
                    // passed: five days ago qualifies, three days ago does not.
                    if (last > System.DateTime.Now)
                    {
                        result = true;
                    }
                    else if ((System.DateTime.Now - last).TotalDays > 4)
                    {
                        result = true;
                    }
				}

				return result;
			}
		}


		private bool RegistrationValid
		{
			get
			{
				// Starts as true and turns false when any of the name, email or key checks fails.
				bool retVal = true;

				if (this.FirstNameValid == false)
				{
					retVal= false;
				}

				if (this.LastNameValid == false)
				{
					retVal= false;
				}

				if (this.EmailValid == false)
				{
					retVal= false;
				}

				if (this.RegKeyValid == false)
				{
					retVal= false;
				}

				return retVal;
			}
		}

		private string GetString(string name)
		{
			string result = string.Empty;

			try
			{
				// A value that is not a string makes the cast throw. The catch then leaves the
				// result as the empty string.
				result = (string)Main.ProductRegistryKey.GetValue(name, string.Empty);
			}
			catch(Exception)
			{}

			return result;
		}

		private bool FirstNameValid
		{
			get
			{
				bool retVal = true;

				if (RegistrationHelper.ValidateName(this.GetString("FName")) == false)
				{
					retVal = false;
				}

				return retVal;
			}
		}


		private bool LastNameValid
		{
			get
			{
				bool retVal = true;

				if (RegistrationHelper.ValidateName(this.GetString("LName")) == false)
				{
					retVal = false;
				}

				return retVal;
			}
		}


		internal static bool ValidateName(string value)
		{
			bool retVal = true;

			// Rejects null, empty, all-whitespace and one-character values: "A" fails and "Al"
			// passes.
			if (string.IsNullOrEmpty(value) == true)
			{
				retVal = false;
			}
			else if (StringHelper.IsWhiteSpace(value) == true)
			{
				retVal = false;
			}
			else if (value.Length < 2)
			{
				retVal = false;
			}

			return retVal;

		}


		private bool EmailValid
		{
			get
			{
				bool retVal = true;

				if (StringHelper.IsValidEmailAddress(this.GetString("REmail")) == false)
				{
					retVal = false;
				}

				return retVal;
			}
		}


		private bool RegKeyValid
		{
			get
			{
				bool retVal = true;

				string value = this.GetString("RKey");

                RegistrationHelper.KeyValid(value);

				return retVal;
			}
		}

		internal static bool KeyValid(string keyValue)
		{
			bool retVal = true;

			if (string.IsNullOrEmpty(keyValue) == true)
			{
				retVal = false;
			}
			else if (keyValue.Length != 16)
			{
				retVal = false;
			}

			return retVal;
		}

		internal static string CleanKey(string value)
		{
			string result = value;

			if (result == null)
			{
				result = string.Empty;
			}

			// Uppercases first and then keeps only the letters A–Z, so "ab12-cd" becomes "ABCD"
			// and digits are dropped too.
			result = result.ToUpperInvariant();

			StringBuilder sb = new StringBuilder();

			foreach (Char ch in result)
			{
				if ((ch >= 'A') && (ch <= 'Z'))
				{
					sb.Append(ch);
				}
			}

			result = sb.ToString();

			return result;
		}



	}
}
