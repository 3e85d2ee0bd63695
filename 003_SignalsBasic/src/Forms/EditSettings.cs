/*
 * Holds the state of the application settings dialog, a Windows Forms form. The state covers a
 * sound manager and a list of detected sound devices, bookkeeping flags, a reference to the Main
 * form, and the designer controls that make up the dialog's panels. The only logic is the Dispose
 * override, which releases the designer component container before handing off to the base Form.
 * Every field without an initializer starts at its default value: null for references and false
 * for flags.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

using Common.Script;
using Common.Logging;
using Common.Wrappers;
using Common.Widgets;

namespace Signals_Basic.Forms
{
    ///////////////////////////////////////////////////////////////
    /// <summary>
    /// 	Edit Application settings
    /// </summary>
    ///////////////////////////////////////////////////////////////

    public partial class EditSettings : Form
    {
#region —— properties ——
	    
	    /// <summary>
	    /// Sound manager reference kept by the dialog; Dispose below does not release it, so its
	    /// lifetime is not tied to this form.
	    /// </summary>
	    private	SoundManager		sounds;
		/// <summary>
		/// Starts false, since a bool field without an initializer takes the default value.
		/// </summary>
		private	bool				MainSizePosChanged;
		/// <summary>
		/// Holds the enumerated sound devices; it is null until assigned because it has no
		/// initializer, so reading it earlier would fail.
		/// </summary>
		private List< EnumeratedSoundDevice >	detectedDevices;
		/// <summary>
		/// 	Constant
		/// </summary>
		private const int 			TOOL_WRAP_LENGTH = 100;
#endregion
				
#region  —— private variables ——
	  	/// <summary>
	  	/// Starts false, like every uninitialised bool field.
	  	/// </summary>
	  	private 	bool  			loading;
		/// <summary>
		/// Reference to the Main form; it is null until assigned.
		/// </summary>
		private 	Main  			parent;
		/// <summary>
		/// The explicit false gives the same value the field would take by default.
		/// </summary>
		private 	bool  			ByPassDateUpdate = false;
#endregion

#region —— designer controls ——
		/// <summary>
		/// Container for the form's non-visual components; Dispose releases it only when it is
		/// non-null and disposal is explicit.
		/// </summary>
		private IContainer components;
		private Panel contentPanel;
		private TreeView settingsTree;
		private Button cancelButton;
		private Button button1;
		private Panel simulationPanel;
		private Label label1;
		private CheckBox simulationShowSettingsCheckBox;
		private GroupBox timeTableGroupBox;
		private Label label2;
		private Button timetableBrowse;
		private TextBox timetableLocationBox;
		private Panel startTimePanel;
		private Label label5;
		private NumericUpDown minuteUpDown;
		private Label label3;
		private NumericUpDown hourUpDown;
		private Label label4;
		private Panel soundPanel;
		private Label label9;
		private Panel savingAndLoadingPanel;
		private Label label6;
		private Button browseSaveLocation;
		private TextBox savelocationBox;
		private Label label8;
		/// <summary>
		/// Calendar control for choosing a date, kept next to the hour and minute spinners of the
		/// start time panel.
		/// </summary>
		private MonthCalendar dateTimeCalendar;
		private Label label10;
		private SuperTrackBar volumeBar;
		private Label label7;
		private ComboBox soundDevices;
		private Label label11;
		private Label label13;
		private CheckBox muteBox;
		private Label label12;
		private Panel languagePanel;
		private Label label19;
		private Label label14;
		private ComboBox languageCombo;
		private Panel occurrencesPanel;
		private Label label16;
		private Panel irregularitiesPanel;
		private Label label24;
		private Label label25;
		private Label label26;
		private SuperTrackBar irregularitiesBar;
		private Panel stationDwellingPanel;
		private Label label21;
		private Label label22;
		private Label label23;
		private SuperTrackBar stationDwellingBar;
		private Panel switchGreasingPanel;
		private Label label15;
		private Label label17;
		private Label label18;
		private SuperTrackBar switchGreasingBar;
		private Panel engineeringWorksPanel;
		private Label label20;
		private Label label27;
		private Label label28;
		private SuperTrackBar engineeringWorksBar;
		private Label label41;
		private Label label39;
		private Label label40;
		private Label label42;
		private SuperTrackBar chanceDelaysBar;
		private Label label35;
		private CheckBox timetableAskWhileLoadingSimulation;
		/// <summary>
		/// Written with its full namespace because System.DirectoryServices is not among the using
		/// directives at the top of the file.
		/// </summary>
		private System.DirectoryServices.DirectoryEntry directoryEntry1;
		private TextBox DXSoundInfo;
		private Label label43;
		private Button test;
		private Panel panel1;
		private Label label44;
		private Label label45;
		private Label label46;
		private SuperTrackBar weatherBar;
		private Panel panel2;
		private Label label47;
		private Label label48;
		private Label label49;
		private SuperTrackBar extraTrainsBar;
		private Label label50;
		private Button timeTablePathBrowse;
		private TextBox timeTablePathBox;
		private Panel scenarioPanel;
		private Label label30;
		private Button scenarioBrowse;
		private TextBox scenarioBox;
		private Label label31;
		private Panel expertOptionsPanel;
		private CheckBox catenaryExpertCheck;
		private Label label37;
		private CheckBox superRouteExpertCheck;
		private CheckBox trainWaitingExpertCheck;
		private Panel workspacePanel;
		private Label label33;
		private CheckBox rememberWorkSpaceCheck;
		private Button worksSpaceReset;
		private PictureBox workspaceResetIcon;
		private Label resetNotification;
		private CheckBox lessTimetableInfoCheck;
		private CheckBox trainStoppedWhileGettingOrdersCheck;
		private CheckBox movementOrdersExpertCheck;
		private CheckBox doNotConfirmPrepOrderDeleteCheck;
		private CheckBox coopExpertCheck;
		private CheckBox routeToStackExpertCheck;
		private CheckBox CommunicationCompleteExpertCheck;
		private CheckBox staffConfirmExpert;
		/// <summary>
		/// A plain scrollable control declared alongside the bordered expert panel and the flow
		/// layout that hold the expert checkboxes.
		/// </summary>
		private ScrollableControl scrollableControl1;
		private BorderPanel expertScrollPanel;
		private FlowLayoutPanel flowLayoutPanel1;
		/// <summary>
		/// Tooltip component for the expert options; a tooltip needs its own instance to show text
		/// on hover.
		/// </summary>
		private ToolTip expertToolTip;
		private CheckBox stabledTrainsExpert;
		private CheckBox preSpawningExpert;
		private Label expertInfo;
		private Panel delaysPanel;
		private CheckBox offerMovingExpertCheck;
		private CheckBox turnaroundIgnoreExpertCheck;
		private CheckBox communicationsAutoHideExpertCheck;
		private CheckBox conversationAutoHideExpertCheck;
		private CheckBox wrongLineOfferExpertCheck;
		private CheckBox trainLocationExpertCheck;
		private CheckBox routeSetAudibleExpert;
		private CheckBox routeSetAudibleSemiExpertCheck;
		private Label CatenaryOptions;
		private Label label34;
		private Label label38;
		private Label label51;
		private Label label52;
		private Label label53;
		private CheckBox neighbourNotifyDelayExpertCheck;
		private CheckBox ringOnceExpertCheck;
		private CheckBox cancelRingExpert;
		private CheckBox locationStopExpertCheck;
		private CheckBox callOnRouteNotAutoResetCheck;
		private Panel updatePanel;
		private Label label54;
		private Label label60;
		private CheckBox updateCheckbox;
		private CheckBox pauseWhenInactiveExpertCheck;
		private GroupBox groupBox2;
		private Label label55;
		private GroupBox groupBox1;
		private Button forgetUpdates;
		private Button button2;
		private PictureBox forgetBox;
		private Label forgetLabel;
		private Panel networkPanel;
		private Label label59;
		private ListView networkList;
		private ColumnHeader aliasColumn;
		private ColumnHeader ipColumn;
		private ColumnHeader portColumn;
		private Button editButton;
		private Button removeButton;
		private Button addButton;
		private Label label56;
		private CheckBox tnvExpertCheck;
		private CheckBox dispatcherScreenExpertCheck;
		private CheckBox dispatcherScreenSwapExpertCheck;
		private Label label57;
		private CheckBox multiPlayerEnableCheck;
		private Label label61;
		private Label label62;
		private NumericUpDown announceThresholdValue;
		private Panel breakPanel;
		private Label label81;
		private PictureBox pictureBox1;
		private CheckBox breaksSoundCheck;
		private CheckBox breaksEnableCheck;
		private Label label63;
		private NumericUpDown breaksDurationUpDown;
		private Label label64;
		private PictureBox pictureBox2;
		private CheckBox tnvAutoSwitchExpertCheck;
		private Label label65;
		private Label label66;
		private NumericUpDown breakLengthUpDown;
		private RadioButton advancedRadioButton;
		private RadioButton normalRadioButton;
		private Button colorButtonA;
		private Label colorALabel;
		/// <summary>
		/// Colour picker dialog, declared with the colour buttons and labels of the break bar
		/// appearance group.
		/// </summary>
		private ColorDialog colorDialog;
		private GroupBox breakBehaviourGroupBox;
		private Button colorButtonC;
		private Label colorCLabel;
		private Button colorButtonB;
		private Label colorBLabel;
		private GroupBox breakBarAppearanceGroupBox;
		private NumericUpDown numericUpDown1;
		private NumericUpDown numericUpDown2;
		private Label label67;
		private Label label71;
		private Label label72;
		private Label label73;
		private PictureBox gradientPictureBox;
		private CheckBox conversationColourExpertCheck;
		private Label label29;
		private Label label32;
		private Label label36;
		private Label label68;
		/// <summary>
		/// Track bar in the delays area, declared next to the other SuperTrackBar sliders for
		/// occurrences and chances.
		/// </summary>
		private SuperTrackBar delaySeverity;
		private Panel panel3;
		private Label label69;
		private NumericUpDown minCheatWindowTrains;
		private CheckBox RouteSetXingCloseExpertCheck;
		private Label label70;
		private CheckBox bloomExpertCheck;
		private FlowLayoutPanel flowLayoutPanel2;
		private CheckBox bloomTrackCheck;
		private CheckBox bloomSignalButtonCheck;
		private CheckBox bloomStopThruCheck;
		private CheckBox bloomAnnButtonCheck;
		private CheckBox bloomPlatformButtonCheck;
		private CheckBox bloomResetButtonCheck;
		private CheckBox bloomSwitchOccCheck;
		private CheckBox bloomSignalLightCheck;
		private CheckBox bloomABSCheck;
		private CheckBox bloomGLockCheck;
		private CheckBox routeAid;
		private Label label74;
		private Label label75;
		private FlowLayoutPanel flowLayoutPanel3;
		private CheckBox soundKillAnnounce;
		private Label label76;
		private CheckBox soundKillVCVL;
		private CheckBox soundKillRRCrossingBuzzer;
		private CheckBox soundKillTelerail;
		private CheckBox soundKillCPZ;
		private Label label77;
		private CheckBox rrCrossingAlarmExpert;
		private CheckBox rrCrossingCrashExpert;
		private Label label78;
		private CheckBox ctaExpertCheck;
		private CheckBox ctaSoundExpert;
		private CheckBox platformAnnounceMirrorExpert;
		private CheckBox useClassicWOExpert;
		private CheckBox yardMasterExpertCheck;
		private Label label58;
		private CheckBox ctaWindowEnabledCheck;
		private Label label80;
		private PictureBox workSpaceResetALLIcon;
		private Label resetAllNotification;
		private Button workSpaceResetALL;
		private CheckBox showBriefingExpert;
		private Label label79;
		private NumericUpDown autosaveUpDown;
		private CheckBox autosaveCheck;
		private Label label82;
#endregion

#region —— Construction events ——
		/// <summary>
		/// Follows the standard dispose pattern: disposing is true for an explicit Dispose call and
		/// false when called from a finalizer. In the finalizer case managed objects may already be
		/// gone, so only the base class runs then.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Both conditions are needed: skipping the disposing test would touch managed objects
			// during finalization, and skipping the null test would throw when no container was
			// ever assigned.
			if (disposing && (components != null))
			{
				// Disposing the container disposes every component that was added to it, such as
				// tooltips, in one call.
				components.Dispose();
			}
			// Runs on both paths so the Form base can release its window handle and child
			// controls; if this call were left out, those resources would leak.
			base.Dispose(disposing);
		}
#endregion

		/// <summary>
		/// Information text for each expert option
		/// </summary>
		private Dictionary<string, string> expertOptionInfo;

		/// <summary>
		/// The colour progress bar
		/// </summary>
		Common.UI.ColorProgressBar bar;

	}
}
