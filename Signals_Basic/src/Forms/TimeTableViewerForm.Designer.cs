namespace Signals_Basic.Forms {
    partial class TimeTableViewerForm {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeTableViewerForm));
            this.PfData = new Common.Widgets.SuperListView();
            this.Station = new System.Windows.Forms.ColumnHeader();
            this.ArrivalPlan = new System.Windows.Forms.ColumnHeader();
            this.DeparturePlan = new System.Windows.Forms.ColumnHeader();
            this.TrackPlan = new System.Windows.Forms.ColumnHeader();
            this.ArrivalActual = new System.Windows.Forms.ColumnHeader();
            this.DepartureActual = new System.Windows.Forms.ColumnHeader();
            this.TrackActual = new System.Windows.Forms.ColumnHeader();
            this.DelayActual = new System.Windows.Forms.ColumnHeader();
            this.findTrain = new System.Windows.Forms.TextBox();
            this.viewConsistButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.currentLocationLabel = new System.Windows.Forms.Label();
            this.startNXLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.endNXLabel = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.maxSpeedLabel = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.trainInstructionsLabel = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.keepWindowOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // PfData
            // 
            this.PfData.Activation = System.Windows.Forms.ItemActivation.OneClick;
            resources.ApplyResources(this.PfData, "PfData");
            this.PfData.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PfData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Station,
            this.ArrivalPlan,
            this.DeparturePlan,
            this.TrackPlan,
            this.ArrivalActual,
            this.DepartureActual,
            this.TrackActual,
            this.DelayActual});
            this.PfData.ContextMenuStrip = this.contextMenuStrip;
            this.PfData.Cursor = System.Windows.Forms.Cursors.Default;
            this.PfData.Name = "PfData";
            this.PfData.TabStop = false;
            this.PfData.UseCompatibleStateImageBehavior = false;
            this.PfData.View = System.Windows.Forms.View.Details;
            this.PfData.SelectedIndexChanged += new System.EventHandler(this.PfData_SelectedIndexChanged);
            this.PfData.Enter += new System.EventHandler(this.PfData_Click);
            this.PfData.Click += new System.EventHandler(this.PfData_Click);
            // 
            // Station
            // 
            resources.ApplyResources(this.Station, "Station");
            // 
            // ArrivalPlan
            // 
            resources.ApplyResources(this.ArrivalPlan, "ArrivalPlan");
            // 
            // DeparturePlan
            // 
            resources.ApplyResources(this.DeparturePlan, "DeparturePlan");
            // 
            // TrackPlan
            // 
            resources.ApplyResources(this.TrackPlan, "TrackPlan");
            // 
            // ArrivalActual
            // 
            resources.ApplyResources(this.ArrivalActual, "ArrivalActual");
            // 
            // DepartureActual
            // 
            resources.ApplyResources(this.DepartureActual, "DepartureActual");
            // 
            // TrackActual
            // 
            resources.ApplyResources(this.TrackActual, "TrackActual");
            // 
            // DelayActual
            // 
            resources.ApplyResources(this.DelayActual, "DelayActual");
            // 
            // findTrain
            // 
            resources.ApplyResources(this.findTrain, "findTrain");
            this.findTrain.Name = "findTrain";
            this.findTrain.TextChanged += new System.EventHandler(this.findTrain_TextChanged);
            this.findTrain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.findTrain_KeyDown);
            this.findTrain.Leave += new System.EventHandler(this.findTrain_Leave);
            this.findTrain.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.findTrain_KeyPress);
            this.findTrain.Enter += new System.EventHandler(this.findTrain_Enter);
            // 
            // viewConsistButton
            // 
            resources.ApplyResources(this.viewConsistButton, "viewConsistButton");
            this.viewConsistButton.Name = "viewConsistButton";
            this.viewConsistButton.UseVisualStyleBackColor = true;
            this.viewConsistButton.Click += new System.EventHandler(this.viewConsistButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ContextMenuStrip = this.contextMenuStrip;
            this.label1.Name = "label1";
            this.label1.Click += new System.EventHandler(this.PfData_Click);
            this.label1.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // currentLocationLabel
            // 
            this.currentLocationLabel.AutoEllipsis = true;
            this.currentLocationLabel.ContextMenuStrip = this.contextMenuStrip;
            resources.ApplyResources(this.currentLocationLabel, "currentLocationLabel");
            this.currentLocationLabel.Name = "currentLocationLabel";
            this.currentLocationLabel.Click += new System.EventHandler(this.PfData_Click);
            this.currentLocationLabel.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // startNXLabel
            // 
            resources.ApplyResources(this.startNXLabel, "startNXLabel");
            this.startNXLabel.ContextMenuStrip = this.contextMenuStrip;
            this.startNXLabel.Name = "startNXLabel";
            this.startNXLabel.Click += new System.EventHandler(this.PfData_Click);
            this.startNXLabel.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ContextMenuStrip = this.contextMenuStrip;
            this.label3.Name = "label3";
            this.label3.Click += new System.EventHandler(this.PfData_Click);
            this.label3.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // endNXLabel
            // 
            resources.ApplyResources(this.endNXLabel, "endNXLabel");
            this.endNXLabel.ContextMenuStrip = this.contextMenuStrip;
            this.endNXLabel.Name = "endNXLabel";
            this.endNXLabel.Click += new System.EventHandler(this.PfData_Click);
            this.endNXLabel.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.ContextMenuStrip = this.contextMenuStrip;
            this.label6.Name = "label6";
            this.label6.Click += new System.EventHandler(this.PfData_Click);
            this.label6.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // maxSpeedLabel
            // 
            resources.ApplyResources(this.maxSpeedLabel, "maxSpeedLabel");
            this.maxSpeedLabel.ContextMenuStrip = this.contextMenuStrip;
            this.maxSpeedLabel.Name = "maxSpeedLabel";
            this.maxSpeedLabel.Click += new System.EventHandler(this.PfData_Click);
            this.maxSpeedLabel.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.ContextMenuStrip = this.contextMenuStrip;
            this.label8.Name = "label8";
            this.label8.Click += new System.EventHandler(this.PfData_Click);
            this.label8.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // trainInstructionsLabel
            // 
            resources.ApplyResources(this.trainInstructionsLabel, "trainInstructionsLabel");
            this.trainInstructionsLabel.ContextMenuStrip = this.contextMenuStrip;
            this.trainInstructionsLabel.Name = "trainInstructionsLabel";
            this.trainInstructionsLabel.Click += new System.EventHandler(this.PfData_Click);
            this.trainInstructionsLabel.Enter += new System.EventHandler(this.PfData_Click);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.keepWindowOnTopToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // keepWindowOnTopToolStripMenuItem
            // 
            this.keepWindowOnTopToolStripMenuItem.Name = "keepWindowOnTopToolStripMenuItem";
            resources.ApplyResources(this.keepWindowOnTopToolStripMenuItem, "keepWindowOnTopToolStripMenuItem");
            this.keepWindowOnTopToolStripMenuItem.Click += new System.EventHandler(this.keepWindowOnTopToolStripMenuItem_Click);
            // 
            // TimeTableViewerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ContextMenuStrip = this.contextMenuStrip;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.trainInstructionsLabel);
            this.Controls.Add(this.maxSpeedLabel);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.startNXLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.endNXLabel);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.currentLocationLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.viewConsistButton);
            this.Controls.Add(this.findTrain);
            this.Controls.Add(this.PfData);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimeTableViewerForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Deactivate += new System.EventHandler(this.TimeTableViewerForm_Deactivate);
            this.Activated += new System.EventHandler(this.TimeTableViewer_Activated);
            this.Leave += new System.EventHandler(this.TimeTableViewerForm_Leave);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TimeTableViewer_FormClosing);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Common.Widgets.SuperListView PfData;
        private System.Windows.Forms.ColumnHeader Station;
        private System.Windows.Forms.ColumnHeader ArrivalPlan;
        private System.Windows.Forms.ColumnHeader DeparturePlan;
        private System.Windows.Forms.ColumnHeader TrackPlan;
        private System.Windows.Forms.ColumnHeader ArrivalActual;
        private System.Windows.Forms.ColumnHeader DepartureActual;
        private System.Windows.Forms.ColumnHeader TrackActual;
        private System.Windows.Forms.TextBox findTrain;
        private System.Windows.Forms.Button viewConsistButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label currentLocationLabel;
        private System.Windows.Forms.Label startNXLabel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label endNXLabel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label maxSpeedLabel;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label trainInstructionsLabel;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ColumnHeader DelayActual;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem keepWindowOnTopToolStripMenuItem;
    }
}
