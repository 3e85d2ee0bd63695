namespace RenviRen.UI
{
    partial class TransceiverCommPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransceiverCommPanel));
            this.splitContainer1 = new Common.Widgets.SuperSplitter();
            this.commMessageWindow = new System.Windows.Forms.Label();
            this.scrollableControl1 = new System.Windows.Forms.ScrollableControl();
            this.conversationWindow = new Common.Widgets.SuperListView();
            this.Channel = new System.Windows.Forms.ColumnHeader();
            this.transmitter = new System.Windows.Forms.ColumnHeader();
            this.text = new System.Windows.Forms.ColumnHeader();
            this.scrollableControl2 = new System.Windows.Forms.ScrollableControl();
            this.statementChooserPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.scrollableControl1.SuspendLayout();
            this.scrollableControl2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.BackColor = System.Drawing.Color.Transparent;
            this.splitContainer1.ControlBorders = Common.Widgets.SuperSplitter.Borders.None;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.splitContainer1.Panel1.Controls.Add(this.commMessageWindow);
            this.splitContainer1.Panel1.Controls.Add(this.scrollableControl1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel2.Controls.Add(this.scrollableControl2);
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            this.splitContainer1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.splitContainer_MouseDown);
            this.splitContainer1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.splitContainer_MouseUp);
            // 
            // commMessageWindow
            // 
            resources.ApplyResources(this.commMessageWindow, "commMessageWindow");
            this.commMessageWindow.AutoEllipsis = true;
            this.commMessageWindow.BackColor = System.Drawing.SystemColors.Window;
            this.commMessageWindow.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.commMessageWindow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.commMessageWindow.Name = "commMessageWindow";
            // 
            // scrollableControl1
            // 
            resources.ApplyResources(this.scrollableControl1, "scrollableControl1");
            this.scrollableControl1.BackColor = System.Drawing.SystemColors.Window;
            this.scrollableControl1.Controls.Add(this.conversationWindow);
            this.scrollableControl1.Name = "scrollableControl1";
            // 
            // conversationWindow
            // 
            this.conversationWindow.AllowDrop = true;
            resources.ApplyResources(this.conversationWindow, "conversationWindow");
            this.conversationWindow.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.conversationWindow.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Channel,
            this.transmitter,
            this.text});
            this.conversationWindow.FullRowSelect = true;
            this.conversationWindow.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.conversationWindow.HideSelection = false;
            this.conversationWindow.MultiSelect = false;
            this.conversationWindow.Name = "conversationWindow";
            this.conversationWindow.OwnerDraw = true;
            this.conversationWindow.Scrollable = false;
            this.conversationWindow.ShowGroups = false;
            this.conversationWindow.UseCompatibleStateImageBehavior = false;
            this.conversationWindow.View = System.Windows.Forms.View.Details;
            this.conversationWindow.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.conversationWindow_DrawColumnHeader);
            this.conversationWindow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.conversationWindow_MouseDown);
            this.conversationWindow.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.conversationWindow_DrawSubItem);
            // 
            // Channel
            // 
            resources.ApplyResources(this.Channel, "Channel");
            // 
            // transmitter
            // 
            resources.ApplyResources(this.transmitter, "transmitter");
            // 
            // text
            // 
            resources.ApplyResources(this.text, "text");
            // 
            // scrollableControl2
            // 
            resources.ApplyResources(this.scrollableControl2, "scrollableControl2");
            this.scrollableControl2.BackColor = System.Drawing.SystemColors.Window;
            this.scrollableControl2.Controls.Add(this.statementChooserPanel);
            this.scrollableControl2.Name = "scrollableControl2";
            // 
            // statementChooserPanel
            // 
            resources.ApplyResources(this.statementChooserPanel, "statementChooserPanel");
            this.statementChooserPanel.BackColor = System.Drawing.SystemColors.Window;
            this.statementChooserPanel.MinimumSize = new System.Drawing.Size(5, 1);
            this.statementChooserPanel.Name = "statementChooserPanel";
            // 
            // TransceiverCommPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransceiverCommPanel";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.TransceiverCommPanel_Load);
            this.Activated += new System.EventHandler(this.Panel_Enter);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TransceiverCommPanel_FormClosed);
            this.Deactivate += new System.EventHandler(this.Panel_Leave);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.scrollableControl1.ResumeLayout(false);
            this.scrollableControl2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Common.Widgets.SuperListView conversationWindow;
        private System.Windows.Forms.ColumnHeader Channel;
        private System.Windows.Forms.ColumnHeader transmitter;
        private System.Windows.Forms.ColumnHeader text;
        private System.Windows.Forms.FlowLayoutPanel statementChooserPanel;
        private System.Windows.Forms.ScrollableControl scrollableControl1;
        private System.Windows.Forms.ScrollableControl scrollableControl2;
        private System.Windows.Forms.Label commMessageWindow;
        public Common.Widgets.SuperSplitter splitContainer1;
    }
}
