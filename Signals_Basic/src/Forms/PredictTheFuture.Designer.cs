namespace Signals_Basic.Forms
{
    partial class PredictTheFuture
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PredictTheFuture));
            this.dataListView = new Common.Widgets.SuperListView();
            this.workType = new System.Windows.Forms.ColumnHeader();
            this.Date = new System.Windows.Forms.ColumnHeader();
            this.startTime = new System.Windows.Forms.ColumnHeader();
            this.endTime = new System.Windows.Forms.ColumnHeader();
            this.location = new System.Windows.Forms.ColumnHeader();
            this.scrollableControl1 = new System.Windows.Forms.ScrollableControl();
            this.scrollableControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataListView
            // 
            resources.ApplyResources(this.dataListView, "dataListView");
            this.dataListView.BackColor = System.Drawing.Color.White;
            this.dataListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataListView.CausesValidation = false;
            this.dataListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.workType,
            this.Date,
            this.startTime,
            this.endTime,
            this.location});
            this.dataListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.dataListView.MultiSelect = false;
            this.dataListView.Name = "dataListView";
            this.dataListView.OwnerDraw = true;
            this.dataListView.Scrollable = false;
            this.dataListView.UseCompatibleStateImageBehavior = false;
            this.dataListView.View = System.Windows.Forms.View.Details;
            this.dataListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.dataListView_DrawColumnHeader);
            this.dataListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.dataListView_DrawItem);
            this.dataListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.dataListView_DrawSubItem);
            // 
            // workType
            // 
            resources.ApplyResources(this.workType, "workType");
            // 
            // Date
            // 
            resources.ApplyResources(this.Date, "Date");
            // 
            // startTime
            // 
            resources.ApplyResources(this.startTime, "startTime");
            // 
            // endTime
            // 
            resources.ApplyResources(this.endTime, "endTime");
            // 
            // location
            // 
            resources.ApplyResources(this.location, "location");
            // 
            // scrollableControl1
            // 
            resources.ApplyResources(this.scrollableControl1, "scrollableControl1");
            this.scrollableControl1.Controls.Add(this.dataListView);
            this.scrollableControl1.Name = "scrollableControl1";
            // 
            // PredictTheFuture
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.scrollableControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PredictTheFuture";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.PredictTheFuture_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PredictTheFuture_FormClosing);
            this.Resize += new System.EventHandler(this.PredictTheFuture_Resize);
            this.ResizeEnd += new System.EventHandler(this.PredictTheFuture_ResizeEnd);
            this.scrollableControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Common.Widgets.SuperListView dataListView;
        private System.Windows.Forms.ColumnHeader workType;
        private System.Windows.Forms.ColumnHeader Date;
        private System.Windows.Forms.ColumnHeader startTime;
        private System.Windows.Forms.ColumnHeader endTime;
        private System.Windows.Forms.ColumnHeader location;
        private System.Windows.Forms.ScrollableControl scrollableControl1;
    }
}
