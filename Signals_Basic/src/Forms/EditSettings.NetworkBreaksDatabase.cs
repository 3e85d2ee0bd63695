/*
 * Lets the user edit part of the application's settings in a dialog: break behaviour and the
 * break-bar colours, the multiplayer opt-in, the sound output device, the preferred timetable
 * database, and resets of window layout, panel presets or all settings. Handlers mostly write
 * straight into Signals_Basic.Properties.Settings.Default. Only the reset-all and preset-reset
 * handlers call Save. The shared `loading` flag is raised while InitNetwork and InitBreaks fill
 * controls from the stored settings, so the change handlers skip their write-back during that
 * time. The `bar` object renders the break-bar preview, and each replaced preview bitmap is
 * disposed after the new one is assigned.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Common.Helpers;

using Common.Wrappers;

namespace Signals_Basic.Forms
{
	public partial class EditSettings : Form
    {
		#region Public Methods

		/// <summary>
		/// Writes one shared reset value into every listed window's stored layout: -1,-1 for sizes
		/// and positions and -1 for splitters. It also hides the listed tool windows and sets
		/// UseDefaultPositions. Nothing is saved here, so the values persist only when the settings
		/// are saved elsewhere. MainSizePosChanged is raised first so the main form's layout is
		/// also treated as changed.
		/// </summary>
		private void ResetWorkSpace()
		{
			Size invalidSize = new Size(-1, -1);
			Point invalidPos = new Point(-1, -1);
			int invalidSplitterPos = -1;
			MainSizePosChanged = true;

			//These items are visibleproperties so we need to set it to false.
			Signals_Basic.Properties.Settings.Default.CatenarySwitchVisible = false;
			Signals_Basic.Properties.Settings.Default.NotebookVisible = false;
			Signals_Basic.Properties.Settings.Default.EngineeringWorksVisible = false;
			Signals_Basic.Properties.Settings.Default.UpcomingTrainsVisible = false;
			Signals_Basic.Properties.Settings.Default.MagnifierVisible = false;
			Signals_Basic.Properties.Settings.Default.SalaryViewerVisible = false;
			Signals_Basic.Properties.Settings.Default.MovementOrdersVisible = false;
			Signals_Basic.Properties.Settings.Default.TechnicianTalkVisible = false;
			Signals_Basic.Properties.Settings.Default.CatenaryOverviewVisible = false;
			Signals_Basic.Properties.Settings.Default.PunchCardWindowVisible = false;
			Signals_Basic.Properties.Settings.Default.RRCBoxesVisible = false;
			Signals_Basic.Properties.Settings.Default.CTAWindowVisible = false;

			Signals_Basic.Properties.Settings.Default.UseDefaultPositions = true;

			//Replacing all items with the universal invalidsize or invalidpos

			//Main
			Signals_Basic.Properties.Settings.Default.MainFormSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.MainFormLocation = invalidPos;


			//UpcomingTrains
			Signals_Basic.Properties.Settings.Default.UpcomingTrainsLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.UpcomingTrainsSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.UpcomingTrainsSplitter = invalidSplitterPos;

			//TransFormDetailForm
			Signals_Basic.Properties.Settings.Default.TransFormSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.TransFormLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.TransFormSplitter = invalidSplitterPos;

			//TechnicianTalk
			Signals_Basic.Properties.Settings.Default.TechnicianTalkLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.TechnicianTalkSize = invalidSize;

			//SalaryViewer
			Signals_Basic.Properties.Settings.Default.SalaryViewerLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.SalaryViewerSize = invalidSize;

			//PanelForm
			Signals_Basic.Properties.Settings.Default.PanelLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.PanelSize = invalidSize;

			//CommForm
			Signals_Basic.Properties.Settings.Default.CommFormLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.CommFormSize = invalidSize;

			//Notebook
			Signals_Basic.Properties.Settings.Default.NotebookSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.NotebookLocation = invalidPos;


			//MovementOrders
			Signals_Basic.Properties.Settings.Default.MovementOrdersLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.MovementOrdersSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.MovementOrdersSplitter = invalidSplitterPos;

			//Magnifier
			Signals_Basic.Properties.Settings.Default.MagnifierLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.MagnifierSize = invalidSize;

			//CatenarySwitchForm
			Signals_Basic.Properties.Settings.Default.CatenarySwitchesLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.CatenarySwitchSize = invalidSize;

			//Notebook
			Signals_Basic.Properties.Settings.Default.NotebookLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.NotebookSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.NotebookSplitter = invalidSplitterPos;

			//EngineeringWorksForm
			Signals_Basic.Properties.Settings.Default.EngineeringWorksLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.EngineeringWorksSize = invalidSize;

			//CatenaryOverview
			Signals_Basic.Properties.Settings.Default.CatenaryOverviewLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.CatenaryOverviewSize = invalidSize;

			//PunchCardWindow
			Signals_Basic.Properties.Settings.Default.PunchCardWindowLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.PunchCardWindowSize = invalidSize;

			//Everything else (no suitable section yet, so grouped here)
			Signals_Basic.Properties.Settings.Default.TimeFormLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.LocationCommLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.RRCBoxesLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.CTAWindowLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.CTAWindowSize = invalidSize;

			// TrainDescriptorOverview
			Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewDispatcherRanges = "";
			Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewDispatcherScale = invalidSplitterPos;
			Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewSplitter = invalidSplitterPos;
			Signals_Basic.Properties.Settings.Default.TrainDescriptorOverviewTNVScale = invalidSplitterPos;
			Signals_Basic.Properties.Settings.Default.TrainDescriptorVisible = false;

			//PanelObserver
			Signals_Basic.Properties.Settings.Default.PanelObserverLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.PanelObserverMDI = false;
			Signals_Basic.Properties.Settings.Default.PanelObserverSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.PanelObserverTiles = "";
			Signals_Basic.Properties.Settings.Default.PanelObserverVisible = false;
			
			//PanelFreeObserver
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverMDI = false;
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverTiles = "";
			Signals_Basic.Properties.Settings.Default.PanelFreeObserverVisible = false;
			
			//PunchCardWindow
			Signals_Basic.Properties.Settings.Default.PunchCardWindowLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.PunchCardWindowSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.PunchCardWindowVisible = false;

			//NeighbourDispatcher
			Signals_Basic.Properties.Settings.Default.NeighbourDispatcherSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.NeighbourDispatchersLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.NeighbourDispatchersVisible = false;

			//CrossingWindow
			Signals_Basic.Properties.Settings.Default.CrossingWindowLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.CrossingWindowSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.CrossingWindowVisible = false;

			//BridgeSchedule
			Signals_Basic.Properties.Settings.Default.BridgeScheduleLocation = invalidPos;
			Signals_Basic.Properties.Settings.Default.BridgeScheduleSize = invalidSize;
			Signals_Basic.Properties.Settings.Default.BridgeScheduleVisible = false;
		}



		#endregion
		#region Network
		/// <summary>
		/// `loading` stays raised while the checkbox is filled from the stored setting, so its
		/// CheckedChanged handler does not show the disclaimer or write back. LoadNetwork and
		/// ConfigureNetworkButtons have empty bodies, so the checkbox is the only control this
		/// method actually sets.
		/// </summary>
		private void InitNetwork()
		{
			loading = true;

			LoadNetwork();

			ConfigureNetworkButtons();

            multiPlayerEnableCheck.Checked = Signals_Basic.Properties.Settings.Default.AllowMultiPlayer;
 
			loading = false;
		}

        /// <summary>
        /// Checking the box shows the disclaimer centred over the parent form, and only OK stores
        /// true. Any other result unchecks the box, which runs this handler again with Checked
        /// false and stores false through the else branch. For example, check, then Cancel, gives a
        /// second call that saves AllowMultiPlayer = false. Unchecking never shows the dialog.
        /// </summary>
        private void multiPlayerEnableCheck_CheckedChanged(object sender, EventArgs e)
        {
			if (loading == false)
			{
				if (multiPlayerEnableCheck.Checked == true)
				{
					// The using block disposes the disclaimer form once the dialog result has been
					// read.
					using (DisclaimerForm form = new DisclaimerForm())
					{
						form.Location = ScreenHelper.CenterScreen(parent, form);
						if (form.ShowDialog()== DialogResult.OK)
						{
							Signals_Basic.Properties.Settings.Default.AllowMultiPlayer = multiPlayerEnableCheck.Checked;

						}
						else
						{
							multiPlayerEnableCheck.Checked = false;
						}
					}
				}
				else
				{

					Signals_Basic.Properties.Settings.Default.AllowMultiPlayer = multiPlayerEnableCheck.Checked;
				}
			}

        }

		private void LoadNetwork()
		{
			//deprecated
		}

		private void AddNetworkItem(string alias, string address, string port)
		{
			//deprecated
		}

		private void ConfigureNetworkButtons()
		{
			//deprecated
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			//deprecated
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			//deprecated
		}

		private void ShowDuplicateNetworkEndpointError()
		{
			//deprecated
		}

		private bool DuplicateNetworkEndPoint(string alias)
		{
			//deprecated
			return false;
		}

		private void networkList_SelectedIndexChanged(object sender, EventArgs e)
		{
			//deprecated
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			//deprecated
		}

		#endregion
		#region Breaks
		/// <summary>
		/// Fills the break controls while `loading` is raised, so none of their handlers write
		/// back. Duration and length pass through MathHelper.Clip with bounds 10 to 360 and 1.0 to
		/// 15.0 before they reach the up-down controls. The length result is cast to decimal
		/// because that overload works in double. The length box is enabled only when
		/// BreaksPauseSim is off.
		/// </summary>
		private void InitBreaks()
		{
			loading = true;

			breaksEnableCheck.Checked = Signals_Basic.Properties.Settings.Default.BreaksEnable;
			breaksSoundCheck.Checked = Signals_Basic.Properties.Settings.Default.BreaksPlaySound;
			breaksDurationUpDown.Value = MathHelper.Clip(Signals_Basic.Properties.Settings.Default.BreaksDuration, 10, 360);
			breakLengthUpDown.Value = (decimal)MathHelper.Clip(Signals_Basic.Properties.Settings.Default.BreaksLength, 1.0, 15.0);
			breakLengthUpDown.Enabled = !(Signals_Basic.Properties.Settings.Default.BreaksPauseSim);
			colorALabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorA;
			colorBLabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorB;
			colorCLabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorC;
			// The preview bar is built at the picture box's size with the three stored colours. It
			// is drawn at 100 percent so the whole gradient is visible.
			bar = new Common.UI.ColorProgressBar(gradientPictureBox.Width, gradientPictureBox.Height, Signals_Basic.Properties.Settings.Default.BreakBarColorA, Signals_Basic.Properties.Settings.Default.BreakBarColorB, Signals_Basic.Properties.Settings.Default.BreakBarColorC);
			bar.Percent = 100;
			gradientPictureBox.Image = bar.Image;

			// BreaksPauseSim maps to the normal radio button, and false maps to advanced. Both
			// buttons are set explicitly because their handlers are muted while loading.
			if (Signals_Basic.Properties.Settings.Default.BreaksPauseSim == true)
			{
				normalRadioButton.Checked = true;
				advancedRadioButton.Checked = false;
			}
			else
			{
				normalRadioButton.Checked = false;
				advancedRadioButton.Checked = true;
			}



			// With breaks disabled, both group boxes are disabled and the preview is swapped for a
			// grayscale copy. The previous bitmap is disposed only after the picture box holds the
			// new one. The labels show grayscale colours, but the stored colours are left
			// unchanged.
			if (breaksEnableCheck.Checked == true)
			{
				breakBehaviourGroupBox.Enabled = true;
				breakBarAppearanceGroupBox.Enabled = true;
			}
			else
			{
				breakBehaviourGroupBox.Enabled = false;
				breakBarAppearanceGroupBox.Enabled = false;

				Bitmap oldBreakBar = (Bitmap)gradientPictureBox.Image;
				gradientPictureBox.Image = Compositing.Operations.Grayscale(oldBreakBar);
				oldBreakBar.Dispose();

				colorALabel.BackColor = Compositing.Operations.Grayscale(Signals_Basic.Properties.Settings.Default.BreakBarColorA);
				colorBLabel.BackColor = Compositing.Operations.Grayscale(Signals_Basic.Properties.Settings.Default.BreakBarColorB);
				colorCLabel.BackColor = Compositing.Operations.Grayscale(Signals_Basic.Properties.Settings.Default.BreakBarColorC);
			}
			loading = false;
		}

		/// <summary>
		/// Stores the new enable state and switches the preview between the coloured bar and a
		/// grayscale copy. This mirrors the branch at the end of InitBreaks, and SuspendLayout and
		/// ResumeLayout wrap it so the panel re-lays out once. On re-enable, the grayscale image is
		/// disposed before bar.Image is assigned back, and the labels return to the stored colours.
		/// </summary>
		private void breaksEnableCheck_CheckedChanged(object sender, EventArgs e)
		{
			if (loading == false)
			{
				breakPanel.SuspendLayout();

				Signals_Basic.Properties.Settings.Default.BreaksEnable = breaksEnableCheck.Checked;
				if (breaksEnableCheck.Checked == true)
				{
					breakBehaviourGroupBox.Enabled = true;
					breakBarAppearanceGroupBox.Enabled = true;

					gradientPictureBox.Image.Dispose();
					gradientPictureBox.Image = bar.Image;
					colorALabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorA;
					colorBLabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorB;
					colorCLabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorC;
				}
				else
				{
					breakBehaviourGroupBox.Enabled = false;
					breakBarAppearanceGroupBox.Enabled = false;

					Bitmap oldBreakBar = (Bitmap)gradientPictureBox.Image;
					gradientPictureBox.Image = Compositing.Operations.Grayscale(oldBreakBar);
					oldBreakBar.Dispose();

					colorALabel.BackColor = Compositing.Operations.Grayscale(Signals_Basic.Properties.Settings.Default.BreakBarColorA);
					colorBLabel.BackColor = Compositing.Operations.Grayscale(Signals_Basic.Properties.Settings.Default.BreakBarColorB);
					colorCLabel.BackColor = Compositing.Operations.Grayscale(Signals_Basic.Properties.Settings.Default.BreakBarColorC);
				}

				breakPanel.ResumeLayout();
			}
		}



		/// <summary>
		/// The colour dialog opens on the current colour A, and nothing changes unless the user
		/// presses OK. On OK, the stored colour and label are updated, the displayed preview is
		/// disposed, and the bar receives the new colour before its image is shown. Buttons B and C
		/// follow the same sequence for their own colour.
		/// </summary>
		private void colorButtonA_Click(object sender, EventArgs e)
		{
			colorDialog.Color = Signals_Basic.Properties.Settings.Default.BreakBarColorA;
			if (colorDialog.ShowDialog() == DialogResult.OK)
			{
				Signals_Basic.Properties.Settings.Default.BreakBarColorA = colorDialog.Color;
				colorALabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorA;
				gradientPictureBox.Image.Dispose();
				bar.ColorA = Signals_Basic.Properties.Settings.Default.BreakBarColorA;
				gradientPictureBox.Image = bar.Image;
			}
		}

		/// <summary>
		/// The three colour labels forward their clicks to the matching button handler, so clicking
		/// a swatch opens the same colour dialog.
		/// </summary>
		private void colorALabel_Click(object sender, EventArgs e)
		{
			colorButtonA_Click(sender, e);
		}

		private void colorBLabel_Click(object sender, EventArgs e)
		{
			colorButtonB_Click(sender, e);
		}
		private void colorCLabel_Click(object sender, EventArgs e)
		{
			colorButtonC_Click(sender, e);
		}

		private void colorButtonB_Click(object sender, EventArgs e)
		{
			colorDialog.Color = Signals_Basic.Properties.Settings.Default.BreakBarColorB;
			if (colorDialog.ShowDialog() == DialogResult.OK)
			{
				Signals_Basic.Properties.Settings.Default.BreakBarColorB = colorDialog.Color;
				colorBLabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorB;
				gradientPictureBox.Image.Dispose();
				bar.ColorB = Signals_Basic.Properties.Settings.Default.BreakBarColorB;
				gradientPictureBox.Image = bar.Image;
			}

		}

		private void colorButtonC_Click(object sender, EventArgs e)
		{
			colorDialog.Color = Signals_Basic.Properties.Settings.Default.BreakBarColorC;
			if (colorDialog.ShowDialog() == DialogResult.OK)
			{
				Signals_Basic.Properties.Settings.Default.BreakBarColorC = colorDialog.Color;
				colorCLabel.BackColor = Signals_Basic.Properties.Settings.Default.BreakBarColorC;
				gradientPictureBox.Image.Dispose();
				bar.ColorC = Signals_Basic.Properties.Settings.Default.BreakBarColorC;
				gradientPictureBox.Image = bar.Image;
			}

		}

		private void breaksSoundCheck_CheckedChanged(object sender, EventArgs e)
		{
			if (loading == false)
			{
				Signals_Basic.Properties.Settings.Default.BreaksPlaySound = breaksSoundCheck.Checked;
			}

		}

		/// <summary>
		/// The cast to int truncates the decimal value, so 12.7 would be stored as 12.
		/// </summary>
		private void breaksDurationUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (loading == false)
			{
				Signals_Basic.Properties.Settings.Default.BreaksDuration = (int)(breaksDurationUpDown.Value);
			}
		}
		private void breakLengthUpDown_ValueChanged(object sender, EventArgs e)
		{
			if (loading == false)
			{
				Signals_Basic.Properties.Settings.Default.BreaksLength = Convert.ToDouble(breakLengthUpDown.Value);
			}


		}

		/// <summary>
		/// `loading` is raised around the mirror assignment so the advanced button's handler does
		/// nothing for that change. BreaksPauseSim is then stored as the normal button's state.
		/// With breaks enabled, pause-sim disables the length box and its two labels, and non-pause
		/// enables them. With breaks disabled, neither branch runs and their enabled state is left
		/// as it is.
		/// </summary>
		private void normalRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (loading == false)
			{
				loading = true;
				advancedRadioButton.Checked = !(normalRadioButton.Checked);
				loading = false;
				Signals_Basic.Properties.Settings.Default.BreaksPauseSim = normalRadioButton.Checked;

				if (Signals_Basic.Properties.Settings.Default.BreaksPauseSim == true && Signals_Basic.Properties.Settings.Default.BreaksEnable == true)
				{
					breakLengthUpDown.Enabled = false;
					label66.Enabled = false;
					label65.Enabled = false;
				}
				else if (Signals_Basic.Properties.Settings.Default.BreaksEnable == true)
				{
					breakLengthUpDown.Enabled = true;
					label66.Enabled = true;
					label65.Enabled = true;

				}
			}
		}

		/// <summary>
		/// Mirror of the normal button's handler. Both handlers store BreaksPauseSim from
		/// normalRadioButton.Checked, so the setting always follows the normal button whichever one
		/// was clicked.
		/// </summary>
		private void advancedRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (loading == false)
			{
				loading = true;
				normalRadioButton.Checked = !(advancedRadioButton.Checked);
				loading = false;

				Signals_Basic.Properties.Settings.Default.BreaksPauseSim = normalRadioButton.Checked;
				if (Signals_Basic.Properties.Settings.Default.BreaksPauseSim == true && Signals_Basic.Properties.Settings.Default.BreaksEnable == true)
				{
					breakLengthUpDown.Enabled = false;
					label66.Enabled = false;
					label65.Enabled = false;
				}
				else if (Signals_Basic.Properties.Settings.Default.BreaksEnable == true)
				{
					breakLengthUpDown.Enabled = true;
					label66.Enabled = true;
					label65.Enabled = true;

				}
			}
		}
		#endregion
		/// <summary>
		/// Deletes the temporary sound file when a path was set. Any exception from the delete is
		/// swallowed, and e.Cancel is never set, so the form closes either way.
		/// </summary>
		private void EditSettings_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				if(tempSoundPath !=null){
					FileInfo tempSoundFile = new FileInfo(tempSoundPath);
					tempSoundFile.Delete();
				}
			}
			catch
			{

			}

		}
		/// <summary>
		/// Disposes the current SoundManager, then looks up the selected display name in
		/// detectedDevices, stopping at the first match. The device's Guid is stored as a string
		/// and a new manager is built for it. The sample file, mute state and volume are then
		/// applied again, because the new manager starts without them.
		/// </summary>
		private void soundDevices_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (loading == false)
			{
				sounds.Dispose();
				string s = (string)soundDevices.Items[soundDevices.SelectedIndex];
				// new Guid() is Guid.Empty. If no detected device has the selected name, id keeps
				// that value and the empty-Guid string is what gets stored and compared below.
				Guid id= new Guid();
				foreach(EnumeratedSoundDevice device in detectedDevices){
					if (device.name == s)
					{
						id = device.id;
						break;

					}
				}
				Signals_Basic.Properties.Settings.Default.SoundDevice = id.ToString();
				// Any exception while parsing the stored id or opening that device falls back to
				// the constructor that takes only the window handle.
				try
				{
					if (Signals_Basic.Properties.Settings.Default.SoundDevice != "00000000-0000-0000-0000-000000000000")
					{
						Guid soundGuid = new Guid(Signals_Basic.Properties.Settings.Default.SoundDevice);
						sounds = new SoundManager(this.Handle, soundGuid);
					}
					else
					{
						sounds = new SoundManager(this.Handle);

					}
				}
				catch
				{
					sounds = new SoundManager(this.Handle);
				}
				sounds.AddFile("Sample", tempSoundPath);
				sounds.Mute = !(Signals_Basic.Properties.Settings.Default.Sounds);
				sounds.Volume = Signals_Basic.Properties.Settings.Default.Volume;

			}

		}
		private void EditSettings_Load(object sender, EventArgs e)
		{}
		#region Database
		/// <summary>
		/// The dialog starts in the folder shown in timetableLocationBox and is limited to one
		/// existing .mdb file by default. The chosen path goes into timeTablePathBox and the
		/// PreferredTimeTable setting. Because the file exists, the TextChanged handler stores the
		/// same path again.
		/// </summary>
		private void timeTablePathBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog theDialog = new OpenFileDialog();
			theDialog.InitialDirectory = this.timetableLocationBox.Text;
			theDialog.Title = Loc.Get(67, "Choose Preferred Timetable");
			theDialog.Filter = "MS Access Database (*.mdb)|*.mdb|All Files|*.*";
			theDialog.FilterIndex = 0;
			theDialog.CheckFileExists = true;
			theDialog.CheckPathExists = true;
			theDialog.Multiselect = false;

			if (theDialog.ShowDialog() == DialogResult.OK)
			{
				this.timeTablePathBox.Text = theDialog.FileName;
				Signals_Basic.Properties.Settings.Default.PreferredTimeTable = theDialog.FileName;

			}
		}

		/// <summary>
		/// Typed text is stored only when it names an existing file or is empty, and empty clears
		/// the preference. A partial path such as "C:\t" is ignored until the text matches a real
		/// file.
		/// </summary>
		private void timeTablePathBox_TextChanged(object sender, EventArgs e)
		{
			if (File.Exists(timeTablePathBox.Text) || timeTablePathBox.Text.Length == 0)
			{
				Signals_Basic.Properties.Settings.Default.PreferredTimeTable = timeTablePathBox.Text;
			}

		}
		#endregion
		private void expertToolTip_Popup(object sender, PopupEventArgs e)
		{

		}

		private void expertToolTip_Draw(object sender, DrawToolTipEventArgs e)
		{
		}

		/// <summary>
		/// Shared by several checkboxes: the sender's control Name is the key into
		/// expertOptionInfo. A sender that is not a CheckBox, or a name without an entry, clears
		/// the info text.
		/// </summary>
		private void checkBox_MouseEnter(object sender, EventArgs e)
		{
			CheckBox check = sender as CheckBox;
			if (check != null && expertOptionInfo.ContainsKey(check.Name))
			{
				expertInfo.Text = expertOptionInfo[check.Name];
			}
			else
			{
				expertInfo.Text = "";
			}
		}

		private void checkBox_MouseLeave(object sender, EventArgs e)
		{

			expertInfo.Text = "";

		}


		private void EditSettings_Paint(object sender, PaintEventArgs e)
		{

		}

        /// <summary>
        /// Calls BringToFront on the parent form each time this dialog is activated.
        /// </summary>
        private void EditSettings_Activated(object sender, EventArgs e)
        {
            parent.BringToFront();
        }

        /// <summary>
        /// After the user confirms with OK, deletes installed.txt from the updates folder under the
        /// user directory, if it exists. It then shows forgetBox and forgetLabel. Cancel leaves the
        /// file and both controls as they were.
        /// </summary>
        private void forgetUpdates_Click(object sender, EventArgs e)
        {
            string message = Loc.Get(2023);
            string caption = Loc.Get(2024);
            if (MessageBox.Show(message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                string userFolder = Main.GetUserDir();
                string updatesFolder = System.IO.Path.Combine(userFolder, "updates");
                string updateListFile = System.IO.Path.Combine(updatesFolder, "installed.txt");
                FileInfo df = new FileInfo(updateListFile);
                if (df.Exists)
                {
                    df.Delete();
                }
                forgetBox.Visible = true;
                forgetLabel.Visible = true;

            }
        }

        /// <summary>
        /// Starts the parent's BeginOpUpdate and hides the notice shown after installed.txt was
        /// deleted.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            parent.BeginOpUpdate();
            forgetBox.Visible = false;
            forgetLabel.Visible = false;
        }

        /// <summary>
        /// After Yes, Reset restores every setting to its default. The language is read first and
        /// written back so the chosen UI language survives the reset. Save then persists the result
        /// immediately, and the reset notices and icons are shown.
        /// </summary>
        private void workSpaceResetALL_Click(object sender, EventArgs e)
        {
            string message = Loc.Get(2047, "Reset All Settings?");
            string caption = Loc.Get(2048, "Are you absolutely sure you want to reset all the settings?");

            if (MessageBox.Show(caption, message, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                string language = Signals_Basic.Properties.Settings.Default.Language;   
                Signals_Basic.Properties.Settings.Default.Reset();
                Signals_Basic.Properties.Settings.Default.Language = language;  
                Signals_Basic.Properties.Settings.Default.Save();

                resetNotification.Visible = true;
                workspaceResetIcon.Visible = true;
                resetAllNotification.Visible = true;
                workSpaceResetALLIcon.Visible = true;
            }
        }

        /// <summary>
        /// Reads the default DE, EN and NL panel-view preset strings from the hengelo_data
        /// resources and overwrites the three stored presets with them. The empty initial values
        /// are always replaced before use. Unlike most handlers here, this one saves at once.
        /// </summary>
        private void presetReset_Click(object sender, EventArgs e)
        {
            string preset_de = "";
            string preset_nl = "";
            string preset_en = "";

            preset_de = hengelo_data.Hengelo.ResourceManager.GetString("PanelViewPresetDE_Default");
            preset_en = hengelo_data.Hengelo.ResourceManager.GetString("PanelViewPresetEN_Default");
            preset_nl = hengelo_data.Hengelo.ResourceManager.GetString("PanelViewPresetNL_Default");

            Signals_Basic.Properties.Settings.Default.PanelViewPresetsDE = preset_de;
            Signals_Basic.Properties.Settings.Default.PanelViewPresetsNL = preset_nl;
            Signals_Basic.Properties.Settings.Default.PanelViewPresetsEN = preset_en;       //Reset all Panel View Presets

            Signals_Basic.Properties.Settings.Default.Save(); //Save the newly set default things...

            panelPresetResetLabel.Visible = true;
            panelPresetResetIcon.Visible = true;

        }

        /// <summary>
        /// When called with disposing true, disposes the designer `components` container if it
        /// exists, then lets the base Form release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
