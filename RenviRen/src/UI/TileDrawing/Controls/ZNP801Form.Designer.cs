using System.ComponentModel;
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.Controls
{
    partial class ZNP801Form : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        PictureBox pictureBox;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem smallSizeToolStripMenuItem;
        private ToolStripMenuItem normalSizeToolStripMenuItem;
        private ToolStripMenuItem largeSizeToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem insideOutsideOfWindowToolStripMenuItem;
        private ToolStripMenuItem stayOnTopToolStripMenuItem;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZNP801Form));
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.smallSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.normalSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.largeSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.insideOutsideOfWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stayOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.AccessibleDescription = null;
            this.contextMenuStrip.AccessibleName = null;
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.BackgroundImage = null;
            this.contextMenuStrip.Font = null;
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.smallSizeToolStripMenuItem,
            this.normalSizeToolStripMenuItem,
            this.largeSizeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.insideOutsideOfWindowToolStripMenuItem,
            this.stayOnTopToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // smallSizeToolStripMenuItem
            // 
            this.smallSizeToolStripMenuItem.AccessibleDescription = null;
            this.smallSizeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.smallSizeToolStripMenuItem, "smallSizeToolStripMenuItem");
            this.smallSizeToolStripMenuItem.BackgroundImage = null;
            this.smallSizeToolStripMenuItem.Name = "smallSizeToolStripMenuItem";
            this.smallSizeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.smallSizeToolStripMenuItem.Click += new System.EventHandler(this.smallSizeToolStripMenuItem_Click);
            // 
            // normalSizeToolStripMenuItem
            // 
            this.normalSizeToolStripMenuItem.AccessibleDescription = null;
            this.normalSizeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.normalSizeToolStripMenuItem, "normalSizeToolStripMenuItem");
            this.normalSizeToolStripMenuItem.BackgroundImage = null;
            this.normalSizeToolStripMenuItem.Name = "normalSizeToolStripMenuItem";
            this.normalSizeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.normalSizeToolStripMenuItem.Click += new System.EventHandler(this.normalSizeToolStripMenuItem_Click);
            // 
            // largeSizeToolStripMenuItem
            // 
            this.largeSizeToolStripMenuItem.AccessibleDescription = null;
            this.largeSizeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.largeSizeToolStripMenuItem, "largeSizeToolStripMenuItem");
            this.largeSizeToolStripMenuItem.BackgroundImage = null;
            this.largeSizeToolStripMenuItem.Name = "largeSizeToolStripMenuItem";
            this.largeSizeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.largeSizeToolStripMenuItem.Click += new System.EventHandler(this.largeSizeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.AccessibleDescription = null;
            this.toolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // insideOutsideOfWindowToolStripMenuItem
            // 
            this.insideOutsideOfWindowToolStripMenuItem.AccessibleDescription = null;
            this.insideOutsideOfWindowToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.insideOutsideOfWindowToolStripMenuItem, "insideOutsideOfWindowToolStripMenuItem");
            this.insideOutsideOfWindowToolStripMenuItem.BackgroundImage = null;
            this.insideOutsideOfWindowToolStripMenuItem.Name = "insideOutsideOfWindowToolStripMenuItem";
            this.insideOutsideOfWindowToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.insideOutsideOfWindowToolStripMenuItem.Click += new System.EventHandler(this.insideOutsideOfWindowToolStripMenuItem_Click);
            // 
            // stayOnTopToolStripMenuItem
            // 
            this.stayOnTopToolStripMenuItem.AccessibleDescription = null;
            this.stayOnTopToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.stayOnTopToolStripMenuItem, "stayOnTopToolStripMenuItem");
            this.stayOnTopToolStripMenuItem.BackgroundImage = null;
            this.stayOnTopToolStripMenuItem.Name = "stayOnTopToolStripMenuItem";
            this.stayOnTopToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.stayOnTopToolStripMenuItem.Click += new System.EventHandler(this.stayOnTopToolStripMenuItem_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.AccessibleDescription = null;
            this.pictureBox.AccessibleName = null;
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.BackgroundImage = null;
            this.pictureBox.Font = null;
            this.pictureBox.ImageLocation = null;
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            // 
            // ZNP801Form
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.pictureBox);
            this.Font = null;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ZNP801Form";
            this.Enter += new System.EventHandler(this.ZNP801Form_Enter);
            this.Leave += new System.EventHandler(this.ZNP801Form_Leave);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ZNP801Form_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ZNP801Form_KeyDown);
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
