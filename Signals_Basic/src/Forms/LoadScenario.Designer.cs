namespace Signals_Basic.Forms
{
    partial class LoadScenario
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadScenario));
            this.cancelButton = new System.Windows.Forms.Button();
            this.startButton = new System.Windows.Forms.Button();
            this.additionalResourcesButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.instructionsBox = new System.Windows.Forms.TextBox();
            this.startTimeText = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.purposeText = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cannotLoadImage = new System.Windows.Forms.PictureBox();
            this.cannotLoadText = new System.Windows.Forms.Label();
            this.cannotLoadPanel = new System.Windows.Forms.Panel();
            this.scenarioListView = new System.Windows.Forms.ListView();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.listviewIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.beginnerIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.cannotLoadImage)).BeginInit();
            this.cannotLoadPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.beginnerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // startButton
            // 
            resources.ApplyResources(this.startButton, "startButton");
            this.startButton.Name = "startButton";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.button2_Click);
            // 
            // additionalResourcesButton
            // 
            resources.ApplyResources(this.additionalResourcesButton, "additionalResourcesButton");
            this.additionalResourcesButton.Name = "additionalResourcesButton";
            this.additionalResourcesButton.UseVisualStyleBackColor = true;
            this.additionalResourcesButton.Click += new System.EventHandler(this.additionalResourcesButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Name = "label2";
            // 
            // instructionsBox
            // 
            resources.ApplyResources(this.instructionsBox, "instructionsBox");
            this.instructionsBox.Name = "instructionsBox";
            // 
            // startTimeText
            // 
            resources.ApplyResources(this.startTimeText, "startTimeText");
            this.startTimeText.BackColor = System.Drawing.Color.Transparent;
            this.startTimeText.Name = "startTimeText";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Name = "label3";
            // 
            // purposeText
            // 
            resources.ApplyResources(this.purposeText, "purposeText");
            this.purposeText.BackColor = System.Drawing.Color.Transparent;
            this.purposeText.Name = "purposeText";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // cannotLoadImage
            // 
            this.cannotLoadImage.BackColor = System.Drawing.Color.Transparent;
            this.cannotLoadImage.Image = global::Signals_Basic.Properties.Resources.severe_sm;
            resources.ApplyResources(this.cannotLoadImage, "cannotLoadImage");
            this.cannotLoadImage.Name = "cannotLoadImage";
            this.cannotLoadImage.TabStop = false;
            // 
            // cannotLoadText
            // 
            resources.ApplyResources(this.cannotLoadText, "cannotLoadText");
            this.cannotLoadText.BackColor = System.Drawing.Color.Transparent;
            this.cannotLoadText.Name = "cannotLoadText";
            // 
            // cannotLoadPanel
            // 
            resources.ApplyResources(this.cannotLoadPanel, "cannotLoadPanel");
            this.cannotLoadPanel.BackColor = System.Drawing.SystemColors.Window;
            this.cannotLoadPanel.Controls.Add(this.cannotLoadText);
            this.cannotLoadPanel.Controls.Add(this.cannotLoadImage);
            this.cannotLoadPanel.Name = "cannotLoadPanel";
            this.cannotLoadPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // scenarioListView
            // 
            this.scenarioListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumn});
            resources.ApplyResources(this.scenarioListView, "scenarioListView");
            this.scenarioListView.FullRowSelect = true;
            this.scenarioListView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            new System.Windows.Forms.ListViewGroup(resources.GetString("scenarioListView.Groups")),
            new System.Windows.Forms.ListViewGroup(resources.GetString("scenarioListView.Groups1"))});
            this.scenarioListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.scenarioListView.Name = "scenarioListView";
            this.scenarioListView.SmallImageList = this.listviewIcons;
            this.scenarioListView.UseCompatibleStateImageBehavior = false;
            this.scenarioListView.View = System.Windows.Forms.View.Details;
            this.scenarioListView.SelectedIndexChanged += new System.EventHandler(this.scenarioListView_SelectedIndexChanged);
            // 
            // nameColumn
            // 
            resources.ApplyResources(this.nameColumn, "nameColumn");
            // 
            // listviewIcons
            // 
            this.listviewIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("listviewIcons.ImageStream")));
            this.listviewIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.listviewIcons.Images.SetKeyName(0, "emoticon_smile.png");
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.beginnerIcon);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Name = "label4";
            // 
            // beginnerIcon
            // 
            this.beginnerIcon.BackColor = System.Drawing.Color.Transparent;
            this.beginnerIcon.Image = global::Signals_Basic.Properties.Resources.emoticon_smile;
            resources.ApplyResources(this.beginnerIcon, "beginnerIcon");
            this.beginnerIcon.Name = "beginnerIcon";
            this.beginnerIcon.TabStop = false;
            // 
            // LoadScenario
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.scenarioListView);
            this.Controls.Add(this.cannotLoadPanel);
            this.Controls.Add(this.additionalResourcesButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.instructionsBox);
            this.Controls.Add(this.startTimeText);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.purposeText);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadScenario";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.LoadScenario_Paint);
            this.Activated += new System.EventHandler(this.LoadScenario_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.cannotLoadImage)).EndInit();
            this.cannotLoadPanel.ResumeLayout(false);
            this.cannotLoadPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.beginnerIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button additionalResourcesButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox instructionsBox;
        private System.Windows.Forms.Label startTimeText;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label purposeText;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox cannotLoadImage;
        private System.Windows.Forms.Label cannotLoadText;
        private System.Windows.Forms.Panel cannotLoadPanel;
        private System.Windows.Forms.ListView scenarioListView;
        private System.Windows.Forms.ColumnHeader nameColumn;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox beginnerIcon;
        private System.Windows.Forms.ImageList listviewIcons;
    }
}
