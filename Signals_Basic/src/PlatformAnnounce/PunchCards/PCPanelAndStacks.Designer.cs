namespace Signals_Basic.PlatformAnnounce.PunchCards
{
    partial class PCPanelAndStacks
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Signals_Basic.PlatformAnnounce.PunchCards.PCPanelAndStacks));
            this.moveLeft = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.moveRight = new System.Windows.Forms.Button();
            this.insertCardFromMain = new System.Windows.Forms.Button();
            this.insertCardFromSpare = new System.Windows.Forms.Button();
            this.removeCardButton = new System.Windows.Forms.Button();
            this.cardOptionsButton = new System.Windows.Forms.Button();
            this.cardOptionsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewLeftCardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewRightCardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.sortLeftCardsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortRightCardsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.resetAllPanicToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disableExpertOptionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.cancelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.spareStack = new Signals_Basic.PlatformAnnounce.PunchCards.PunchCardSet();
            this.mainStack = new Signals_Basic.PlatformAnnounce.PunchCards.PunchCardSet();
            this.punchCardPanel1 = new Signals_Basic.PlatformAnnounce.PunchCards.PunchCardPanel();
            this.cardOptionsMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // moveLeft
            // 
            resources.ApplyResources(this.moveLeft, "moveLeft");
            this.moveLeft.BackColor = System.Drawing.Color.Transparent;
            this.moveLeft.Image = global::Signals_Basic.Properties.Resources.arrow_left;
            this.moveLeft.Name = "moveLeft";
            this.toolTip1.SetToolTip(this.moveLeft, resources.GetString("moveLeft.ToolTip"));
            this.moveLeft.UseVisualStyleBackColor = false;
            this.moveLeft.Click += new System.EventHandler(this.moveLeft_Click);
            // 
            // moveRight
            // 
            resources.ApplyResources(this.moveRight, "moveRight");
            this.moveRight.BackColor = System.Drawing.Color.Transparent;
            this.moveRight.Image = global::Signals_Basic.Properties.Resources.arrow_right;
            this.moveRight.Name = "moveRight";
            this.toolTip1.SetToolTip(this.moveRight, resources.GetString("moveRight.ToolTip"));
            this.moveRight.UseVisualStyleBackColor = false;
            this.moveRight.Click += new System.EventHandler(this.moveRight_Click);
            // 
            // insertCardFromMain
            // 
            resources.ApplyResources(this.insertCardFromMain, "insertCardFromMain");
            this.insertCardFromMain.BackColor = System.Drawing.Color.Transparent;
            this.insertCardFromMain.Image = global::Signals_Basic.Properties.Resources.arrow_left_up;
            this.insertCardFromMain.Name = "insertCardFromMain";
            this.toolTip1.SetToolTip(this.insertCardFromMain, resources.GetString("insertCardFromMain.ToolTip"));
            this.insertCardFromMain.UseVisualStyleBackColor = false;
            this.insertCardFromMain.Click += new System.EventHandler(this.insertCardFromMain_Click);
            // 
            // insertCardFromSpare
            // 
            resources.ApplyResources(this.insertCardFromSpare, "insertCardFromSpare");
            this.insertCardFromSpare.BackColor = System.Drawing.Color.Transparent;
            this.insertCardFromSpare.Image = global::Signals_Basic.Properties.Resources.arrow_left_up;
            this.insertCardFromSpare.Name = "insertCardFromSpare";
            this.toolTip1.SetToolTip(this.insertCardFromSpare, resources.GetString("insertCardFromSpare.ToolTip"));
            this.insertCardFromSpare.UseVisualStyleBackColor = false;
            this.insertCardFromSpare.Click += new System.EventHandler(this.insertCardFromSpare_Click);
            // 
            // removeCardButton
            // 
            resources.ApplyResources(this.removeCardButton, "removeCardButton");
            this.removeCardButton.BackColor = System.Drawing.Color.Transparent;
            this.removeCardButton.Image = global::Signals_Basic.Properties.Resources.cross;
            this.removeCardButton.Name = "removeCardButton";
            this.toolTip1.SetToolTip(this.removeCardButton, resources.GetString("removeCardButton.ToolTip"));
            this.removeCardButton.UseVisualStyleBackColor = false;
            this.removeCardButton.Click += new System.EventHandler(this.removeCardButton_Click);
            // 
            // cardOptionsButton
            // 
            resources.ApplyResources(this.cardOptionsButton, "cardOptionsButton");
            this.cardOptionsButton.BackColor = System.Drawing.Color.Transparent;
            this.cardOptionsButton.Image = global::Signals_Basic.Properties.Resources.cards;
            this.cardOptionsButton.Name = "cardOptionsButton";
            this.toolTip1.SetToolTip(this.cardOptionsButton, resources.GetString("cardOptionsButton.ToolTip"));
            this.cardOptionsButton.UseVisualStyleBackColor = false;
            this.cardOptionsButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // cardOptionsMenu
            // 
            resources.ApplyResources(this.cardOptionsMenu, "cardOptionsMenu");
            this.cardOptionsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewLeftCardToolStripMenuItem,
            this.viewRightCardToolStripMenuItem,
            this.toolStripMenuItem1,
            this.sortLeftCardsToolStripMenuItem,
            this.sortRightCardsToolStripMenuItem,
            this.toolStripMenuItem2,
            this.resetAllPanicToolStripMenuItem,
            this.disableExpertOptionToolStripMenuItem,
            this.toolStripMenuItem3,
            this.cancelToolStripMenuItem});
            this.cardOptionsMenu.Name = "cardOptionsMenu";
            this.cardOptionsMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolTip1.SetToolTip(this.cardOptionsMenu, resources.GetString("cardOptionsMenu.ToolTip"));
            this.cardOptionsMenu.Opening += new System.ComponentModel.CancelEventHandler(this.cardOptionsMenu_Opening);
            // 
            // viewLeftCardToolStripMenuItem
            // 
            resources.ApplyResources(this.viewLeftCardToolStripMenuItem, "viewLeftCardToolStripMenuItem");
            this.viewLeftCardToolStripMenuItem.Name = "viewLeftCardToolStripMenuItem";
            this.viewLeftCardToolStripMenuItem.Click += new System.EventHandler(this.viewLeftCardToolStripMenuItem_Click);
            // 
            // viewRightCardToolStripMenuItem
            // 
            resources.ApplyResources(this.viewRightCardToolStripMenuItem, "viewRightCardToolStripMenuItem");
            this.viewRightCardToolStripMenuItem.Name = "viewRightCardToolStripMenuItem";
            this.viewRightCardToolStripMenuItem.Click += new System.EventHandler(this.viewRightCardToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // sortLeftCardsToolStripMenuItem
            // 
            resources.ApplyResources(this.sortLeftCardsToolStripMenuItem, "sortLeftCardsToolStripMenuItem");
            this.sortLeftCardsToolStripMenuItem.Name = "sortLeftCardsToolStripMenuItem";
            this.sortLeftCardsToolStripMenuItem.Click += new System.EventHandler(this.sortLeftCardsToolStripMenuItem_Click);
            // 
            // sortRightCardsToolStripMenuItem
            // 
            resources.ApplyResources(this.sortRightCardsToolStripMenuItem, "sortRightCardsToolStripMenuItem");
            this.sortRightCardsToolStripMenuItem.Name = "sortRightCardsToolStripMenuItem";
            this.sortRightCardsToolStripMenuItem.Click += new System.EventHandler(this.sortRightCardsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            // 
            // resetAllPanicToolStripMenuItem
            // 
            resources.ApplyResources(this.resetAllPanicToolStripMenuItem, "resetAllPanicToolStripMenuItem");
            this.resetAllPanicToolStripMenuItem.BackColor = System.Drawing.SystemColors.Control;
            this.resetAllPanicToolStripMenuItem.Image = global::Signals_Basic.Properties.Resources.exclamation;
            this.resetAllPanicToolStripMenuItem.Name = "resetAllPanicToolStripMenuItem";
            this.resetAllPanicToolStripMenuItem.Click += new System.EventHandler(this.resetAllPanicToolStripMenuItem_Click);
            // 
            // disableExpertOptionToolStripMenuItem
            // 
            resources.ApplyResources(this.disableExpertOptionToolStripMenuItem, "disableExpertOptionToolStripMenuItem");
            this.disableExpertOptionToolStripMenuItem.Name = "disableExpertOptionToolStripMenuItem";
            this.disableExpertOptionToolStripMenuItem.Click += new System.EventHandler(this.disableExpertOptionToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            // 
            // cancelToolStripMenuItem
            // 
            resources.ApplyResources(this.cancelToolStripMenuItem, "cancelToolStripMenuItem");
            this.cancelToolStripMenuItem.Name = "cancelToolStripMenuItem";
            this.cancelToolStripMenuItem.Click += new System.EventHandler(this.cancelToolStripMenuItem_Click);
            // 
            // spareStack
            // 
            resources.ApplyResources(this.spareStack, "spareStack");
            this.spareStack.BackColor = System.Drawing.Color.White;
            this.spareStack.Name = "spareStack";
            this.toolTip1.SetToolTip(this.spareStack, resources.GetString("spareStack.ToolTip"));
            // 
            // mainStack
            // 
            resources.ApplyResources(this.mainStack, "mainStack");
            this.mainStack.BackColor = System.Drawing.Color.White;
            this.mainStack.Name = "mainStack";
            this.toolTip1.SetToolTip(this.mainStack, resources.GetString("mainStack.ToolTip"));
            // 
            // punchCardPanel1
            // 
            resources.ApplyResources(this.punchCardPanel1, "punchCardPanel1");
            this.punchCardPanel1.AnnounceSystem = null;
            this.punchCardPanel1.BackColor = System.Drawing.Color.White;
            this.punchCardPanel1.Name = "punchCardPanel1";
            this.toolTip1.SetToolTip(this.punchCardPanel1, resources.GetString("punchCardPanel1.ToolTip"));
            // 
            // PCPanelAndStacks
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.cardOptionsButton);
            this.Controls.Add(this.removeCardButton);
            this.Controls.Add(this.insertCardFromSpare);
            this.Controls.Add(this.insertCardFromMain);
            this.Controls.Add(this.moveRight);
            this.Controls.Add(this.moveLeft);
            this.Controls.Add(this.spareStack);
            this.Controls.Add(this.mainStack);
            this.Controls.Add(this.punchCardPanel1);
            this.Name = "PCPanelAndStacks";
            this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.cardOptionsMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public PunchCardPanel punchCardPanel1;
        public PunchCardSet mainStack;
        public PunchCardSet spareStack;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button moveLeft;
        private System.Windows.Forms.Button moveRight;
        private System.Windows.Forms.Button insertCardFromMain;
        private System.Windows.Forms.Button insertCardFromSpare;
        private System.Windows.Forms.Button removeCardButton;
        private System.Windows.Forms.Button cardOptionsButton;
        private System.Windows.Forms.ContextMenuStrip cardOptionsMenu;
        private System.Windows.Forms.ToolStripMenuItem viewLeftCardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewRightCardToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem sortLeftCardsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortRightCardsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem resetAllPanicToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disableExpertOptionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem cancelToolStripMenuItem;
    }
}
