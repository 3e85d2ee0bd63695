namespace Signals_Basic.Writtenorders
{
    partial class RRCrossingWOControlModern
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
            try
            {
                canvas.Image.Dispose();
            }
            catch
            {
            }
            try
            {
                fontFamily.Dispose();
            }
            catch
            {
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
            this.canvas = new System.Windows.Forms.PictureBox();
            this.stationCombo = new System.Windows.Forms.ComboBox();
            this.crossing1Combo = new System.Windows.Forms.ComboBox();
            this.crossing2Combo = new System.Windows.Forms.ComboBox();
            this.crossing3Combo = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).BeginInit();
            this.SuspendLayout();
            // 
            // canvas
            // 
            this.canvas.Image = global::Signals_Basic.Properties.Resources.wo_rrcrossing_modern;
            this.canvas.Location = new System.Drawing.Point(0, 0);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(428, 600);
            this.canvas.TabIndex = 0;
            this.canvas.TabStop = false;
            this.canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.canvas_MouseMove);
            // 
            // stationCombo
            // 
            this.stationCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stationCombo.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.stationCombo.FormattingEnabled = true;
            this.stationCombo.Location = new System.Drawing.Point(73, 135);
            this.stationCombo.Name = "stationCombo";
            this.stationCombo.Size = new System.Drawing.Size(337, 24);
            this.stationCombo.TabIndex = 1;
            this.stationCombo.SelectedIndexChanged += new System.EventHandler(this.stationCombo_SelectedIndexChanged);
            // 
            // crossing1Combo
            // 
            this.crossing1Combo.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.crossing1Combo.FormattingEnabled = true;
            this.crossing1Combo.Location = new System.Drawing.Point(73, 219);
            this.crossing1Combo.MaxDropDownItems = 99;
            this.crossing1Combo.Name = "crossing1Combo";
            this.crossing1Combo.Size = new System.Drawing.Size(71, 24);
            this.crossing1Combo.TabIndex = 2;
            this.crossing1Combo.SelectedIndexChanged += new System.EventHandler(this.crossing1Combo_SelectedIndexChanged);
            // 
            // crossing2Combo
            // 
            this.crossing2Combo.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.crossing2Combo.FormattingEnabled = true;
            this.crossing2Combo.Location = new System.Drawing.Point(184, 219);
            this.crossing2Combo.MaxDropDownItems = 99;
            this.crossing2Combo.Name = "crossing2Combo";
            this.crossing2Combo.Size = new System.Drawing.Size(71, 24);
            this.crossing2Combo.TabIndex = 3;
            this.crossing2Combo.SelectedIndexChanged += new System.EventHandler(this.crossing2Combo_SelectedIndexChanged);
            // 
            // crossing3Combo
            // 
            this.crossing3Combo.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.crossing3Combo.FormattingEnabled = true;
            this.crossing3Combo.Location = new System.Drawing.Point(294, 219);
            this.crossing3Combo.MaxDropDownItems = 99;
            this.crossing3Combo.Name = "crossing3Combo";
            this.crossing3Combo.Size = new System.Drawing.Size(71, 24);
            this.crossing3Combo.TabIndex = 4;
            this.crossing3Combo.SelectedIndexChanged += new System.EventHandler(this.crossing3Combo_SelectedIndexChanged);
            // 
            // RRCrossingWOControlModern
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.crossing3Combo);
            this.Controls.Add(this.crossing2Combo);
            this.Controls.Add(this.crossing1Combo);
            this.Controls.Add(this.stationCombo);
            this.Controls.Add(this.canvas);
            this.Name = "RRCrossingWOControlModern";
            this.Size = new System.Drawing.Size(428, 600);
            ((System.ComponentModel.ISupportInitialize)(this.canvas)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox canvas;
        private System.Windows.Forms.ComboBox stationCombo;
        private System.Windows.Forms.ComboBox crossing1Combo;
        private System.Windows.Forms.ComboBox crossing2Combo;
        private System.Windows.Forms.ComboBox crossing3Combo;
    }
}
