using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenviRen.UI.TileDrawing.Controls
{
    partial class ZoomPresetControl : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label nameLabel;
        private ContextMenuStrip context;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripMenuItem setAsCurrentToolStripMenuItem;
        private TextBox textBox;
        private Button okButton;
        private Label numberLabel;
        private FlowLayoutPanel flowLayoutPanel;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZoomPresetControl));
            this.nameLabel = new System.Windows.Forms.Label();
            this.context = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setAsCurrentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textBox = new System.Windows.Forms.TextBox();
            this.numberLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.okButton = new System.Windows.Forms.Button();
            this.context.SuspendLayout();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.AccessibleDescription = null;
            this.nameLabel.AccessibleName = null;
            resources.ApplyResources(this.nameLabel, "nameLabel");
            this.nameLabel.AutoEllipsis = true;
            this.nameLabel.BackColor = System.Drawing.Color.Transparent;
            this.nameLabel.ContextMenuStrip = this.context;
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Click += new System.EventHandler(this.nameLabel_Click);
            // 
            // context
            // 
            this.context.AccessibleDescription = null;
            this.context.AccessibleName = null;
            resources.ApplyResources(this.context, "context");
            this.context.BackgroundImage = null;
            this.context.Font = null;
            this.context.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem,
            this.setAsCurrentToolStripMenuItem});
            this.context.Name = "context";
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.AccessibleDescription = null;
            this.renameToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.renameToolStripMenuItem, "renameToolStripMenuItem");
            this.renameToolStripMenuItem.BackgroundImage = null;
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            // 
            // setAsCurrentToolStripMenuItem
            // 
            this.setAsCurrentToolStripMenuItem.AccessibleDescription = null;
            this.setAsCurrentToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.setAsCurrentToolStripMenuItem, "setAsCurrentToolStripMenuItem");
            this.setAsCurrentToolStripMenuItem.BackgroundImage = null;
            this.setAsCurrentToolStripMenuItem.Name = "setAsCurrentToolStripMenuItem";
            this.setAsCurrentToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.setAsCurrentToolStripMenuItem.Click += new System.EventHandler(this.setAsCurrentToolStripMenuItem_Click);
            // 
            // textBox
            // 
            this.textBox.AccessibleDescription = null;
            this.textBox.AccessibleName = null;
            resources.ApplyResources(this.textBox, "textBox");
            this.textBox.BackgroundImage = null;
            this.textBox.Name = "textBox";
            this.textBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_KeyDown);
            this.textBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
            // 
            // numberLabel
            // 
            this.numberLabel.AccessibleDescription = null;
            this.numberLabel.AccessibleName = null;
            resources.ApplyResources(this.numberLabel, "numberLabel");
            this.numberLabel.Name = "numberLabel";
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.AccessibleDescription = null;
            this.flowLayoutPanel.AccessibleName = null;
            resources.ApplyResources(this.flowLayoutPanel, "flowLayoutPanel");
            this.flowLayoutPanel.BackgroundImage = null;
            this.flowLayoutPanel.Controls.Add(this.numberLabel);
            this.flowLayoutPanel.Controls.Add(this.nameLabel);
            this.flowLayoutPanel.Controls.Add(this.textBox);
            this.flowLayoutPanel.Controls.Add(this.okButton);
            this.flowLayoutPanel.Font = null;
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            // 
            // okButton
            // 
            this.okButton.AccessibleDescription = null;
            this.okButton.AccessibleName = null;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.BackgroundImage = null;
            this.okButton.Font = null;
            this.okButton.Image = global::RenviRen.Properties.Resources.accept;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // ZoomPresetControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ContextMenuStrip = this.context;
            this.Controls.Add(this.flowLayoutPanel);
            this.Font = null;
            this.Name = "ZoomPresetControl";
            this.Click += new System.EventHandler(this.ZoomPresetControl_Click);
            this.context.ResumeLayout(false);
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
