/*
 * Lets the user pick a scenario from a folder tree and hands it back through the Scenario
 * property. The constructor resolves the folder, enumerates startup and situation scenarios, and
 * fills the list view. Startups go in the first group and situation scenarios in the second, and
 * each item's Tag holds its scenario object. The selection handler copies that Tag into the
 * scenario field, fills the text fields and enables the buttons according to validity,
 * resource-file presence and the license flag. Start closes with OK and keeps the selection.
 * Cancel clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Helpers;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using Signals_Basic.Properties;
using RenviRen.Simulation.Scenarios;
using Drawing2D = System.Drawing.Drawing2D;

namespace Signals_Basic.Forms
{
    public partial class LoadScenario : Form
    {
        /// <summary>
        /// Situation scenarios, one per subfolder holding scenario.xml; shown in the list view's
        /// second group.
        /// </summary>
        private readonly List<SituationScenario> availableScenarios;
        private readonly List<StartupScenario> availableStartups;

        /// <summary>
        /// Set by the selection handler and set to null when no single item is selected or on
        /// Cancel; the caller reads it through Scenario after the dialog closes.
        /// </summary>
        private Scenario scenario;
        private LocalizationAgent loc;
        /// <summary>
        /// When false, scenarios that declare a CustomTimeTable cannot be started.
        /// </summary>
        bool validKey;
        /// <summary>
        /// Brought to the front each time this dialog is activated.
        /// </summary>
        Form parentForm;

        public Scenario Scenario
        {
            get { return scenario; }
            internal set { scenario = value; }

        }
        public LocalizationAgent Loc
        {
            get { return loc; }
            set { loc = value; }
        }


        // load scenario (path relative to application path)
        public LoadScenario(string scenarioPath, LocalizationAgent Loc, bool validKey, Form parent)
        {
            // Must run before anything else, because the list view groups indexed below are
            // created here.
            InitializeComponent();

            this.parentForm = parent;
            this.Loc = Loc;
            this.validKey = validKey; 

            // create list of scenarios and startups
            availableScenarios = new List<SituationScenario>();
            availableStartups = new List<StartupScenario>();

            string absolutePath;
            // A rooted path is used as given; anything else is taken relative to the executable's
            // folder, so "Scenarios" becomes that folder's subfolder "Scenarios".
            if (Path.IsPathRooted(scenarioPath)) absolutePath = scenarioPath;
            else absolutePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), scenarioPath);

            // Fills availableStartups as well as availableScenarios, so both loops below have
            // their data. A missing folder leaves both lists empty.
            EnumerateScenarios(absolutePath);

            // populate the list
            foreach (StartupScenario str in availableStartups)
            {
                ListViewItem item = new ListViewItem(str.Description);
                item.Tag = str;
                // Groups[0] and Groups[1] are the two groups the designer adds from resources, in
                // that order.
                item.Group = scenarioListView.Groups[0];
                scenarioListView.Items.Add(item);
            }

            foreach (SituationScenario sc in availableScenarios)
            {
                ListViewItem item = new ListViewItem(sc.Description);

                // Index 0 is the only image in listviewIcons; only tutorial items get an icon.
                if (sc.IsTutorial) item.ImageIndex = 0;
                item.Tag = sc;

                item.Group = scenarioListView.Groups[1];

                scenarioListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Each subfolder holding a scenario.xml becomes one situation scenario, with that folder
        /// kept as ContentsPath, after the startups of the same folder.
        /// </summary>
        private void EnumerateScenarios(string absolutePath)
        {
            // Startups are collected first. A folder with both startup.xml and scenario.xml yields
            // one entry in each list.
            EnumerateStartups(absolutePath);

            if (Directory.Exists(absolutePath))
            {
                // for each directory, add to scenario list if scenario.xml exists
                foreach (string dir in Directory.GetDirectories(absolutePath))
                {
                    string situation = Path.Combine(dir, "scenario.xml");
                    if (File.Exists(situation))
                    {
                        // Descriptions and texts are read in the language stored in the
                        // application settings.
                        SituationScenario sc = new SituationScenario(situation, Settings.Default.Language);
                        sc.ContentsPath = dir;
                        availableScenarios.Add(sc);
                    }
                }
            }
        }

        private void EnumerateStartups(string absolutePath)
        {
            if (Directory.Exists(absolutePath))
            {
                // find all directories in the contents directory
                string[] dirs = Directory.GetDirectories(absolutePath);

                // for each directory, add to scenario list if startup.xml exists
                foreach (string dir in dirs)
                {
                    string startup = Path.Combine(dir, "startup.xml");
                    if (File.Exists(startup))
                    {
                        StartupScenario str = new StartupScenario(startup, Settings.Default.Language);
                        str.ContentsPath = dir;
                        availableStartups.Add(str);
                    }
                }
            }
        }

        private void additionalResourcesButton_Click(object sender, EventArgs e)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Fills the BROWSER placeholder in localized message 5000, which is then wrapped at 60
            // characters.
            dict.Add("BROWSER", FileOpenWithHelper.GetDefaultBrowser());

            DialogResult result = MessageBox.Show(StringHelper.Wrap(Loc.Get(5000, dict), 60),"",
                MessageBoxButtons.OK, MessageBoxIcon.Information);

            if (result == DialogResult.OK)
            {
                try
                {
                    Process process = new Process();
                    ProcessStartInfo info = new ProcessStartInfo();
                    // Same path composition the selection handler checks with File.Exists before
                    // enabling this button. Shell execute opens the file with whatever program is
                    // associated with it.
                    info.FileName = scenario.ContentsPath + Path.DirectorySeparatorChar + scenario.Path;
                    info.UseShellExecute = true;
                    process.StartInfo = info;
                    process.Start();
                }
                catch (Exception ex)
                {
                    // The fallback text is passed to Loc.Get, and the exception message is
                    // appended after a blank line.
                    MessageBox.Show(Loc.Get(5001, "Error - scenario cannot be displayed.") + Environment.NewLine +
                        Environment.NewLine + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Clearing the selection tells the caller that nothing was chosen.
            Scenario = null;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The scenario stored by the last selection stays in place for the caller.
            DialogResult = DialogResult.OK;

            Close();
        }

        private void LoadScenario_Paint(object sender, PaintEventArgs e)
        {
            // Paints a vertical light-to-darker grey gradient over the whole form as its
            // background.
            Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
            Brush b = new Drawing2D.LinearGradientBrush(rect, Color.FromArgb(242, 242, 242),
                Color.FromArgb(210, 210, 210), Drawing2D.LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(b, rect);
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            // Same gradient idea for the "cannot load" panel, slightly lighter, finished with a
            // one-pixel dark border.
            Rectangle rect = new Rectangle(0, 0, cannotLoadPanel.Width - 1, cannotLoadPanel.Height - 1);
            Brush b = new Drawing2D.LinearGradientBrush(rect, Color.FromArgb(247, 247, 247),
                Color.FromArgb(232, 232, 232), Drawing2D.LinearGradientMode.Vertical);
            e.Graphics.FillRectangle(b, rect);

            e.Graphics.DrawRectangle(SystemPens.ControlDark, new Rectangle(Point.Empty, new Size(cannotLoadPanel.Width - 1, cannotLoadPanel.Height - 1)));
        }

        private void LoadScenario_Activated(object sender, EventArgs e)
        {
            // Runs on every activation, not only the first.
            parentForm.BringToFront();
        }

        private void scenarioListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Zero items or several selected items both reset the details and disable both
            // buttons.
            if (scenarioListView.SelectedItems.Count == 1)
            {
                ListViewItem item = scenarioListView.SelectedItems[0];
                // The Tag holds either a StartupScenario or a SituationScenario; both are handled
                // through the common Scenario type.
                scenario = (Scenario)item.Tag;
                if (scenario.Valid)
                {
                    startButton.Enabled = true;
                    if (File.Exists(Scenario.ContentsPath + Path.DirectorySeparatorChar + scenario.Path))
                    {
                        additionalResourcesButton.Enabled = true;
                    }
                    else
                    {
                        additionalResourcesButton.Enabled = false;
                    }

                    // only enable custom timetable scenarios if license is ok
                    if (!String.IsNullOrEmpty(Scenario.CustomTimeTable) && !validKey)
                    {
                        cannotLoadPanel.Visible = true;
                        startButton.Enabled = false;
                    }
                    else
                    {
                        cannotLoadPanel.Visible = false;
                        startButton.Enabled = true;
                    }
                }
                else
                {
                    startButton.Enabled = false;
                    additionalResourcesButton.Enabled = false;
                }
                // Details are shown for invalid scenarios too, even though they cannot be started.
                purposeText.Text = scenario.ShortText;
                startTimeText.Text = DateHelper.FormatDate(scenario.StartDateTime) + " " + DateHelper.FormatTime(scenario.StartDateTime);

                instructionsBox.Text = scenario.MainText;
            }
            else
            {
                scenario = null;
                startButton.Enabled = false;
                additionalResourcesButton.Enabled = false;

                purposeText.Text = " -- ";
                startTimeText.Text = " -- ";
                instructionsBox.Text = "";
            }
        }
    }
}
