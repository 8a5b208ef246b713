namespace XMLTransformer
{
    partial class Form2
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            this.lblDCR = new System.Windows.Forms.Label();
            this.lblXSL = new System.Windows.Forms.Label();
            this.txtDCR = new System.Windows.Forms.TextBox();
            this.txtXSL = new System.Windows.Forms.TextBox();
            this.btnDCR = new System.Windows.Forms.Button();
            this.btnXSL = new System.Windows.Forms.Button();
            this.btnTransform = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblDCR
            // 
            this.lblDCR.AutoSize = true;
            this.lblDCR.Location = new System.Drawing.Point(21, 20);
            this.lblDCR.Name = "lblDCR";
            this.lblDCR.Size = new System.Drawing.Size(30, 13);
            this.lblDCR.TabIndex = 0;
            this.lblDCR.Text = "DCR";
            // 
            // lblXSL
            // 
            this.lblXSL.AutoSize = true;
            this.lblXSL.Location = new System.Drawing.Point(24, 52);
            this.lblXSL.Name = "lblXSL";
            this.lblXSL.Size = new System.Drawing.Size(27, 13);
            this.lblXSL.TabIndex = 1;
            this.lblXSL.Text = "XSL";
            // 
            // txtDCR
            // 
            this.txtDCR.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDCR.Location = new System.Drawing.Point(57, 17);
            this.txtDCR.Name = "txtDCR";
            this.txtDCR.Size = new System.Drawing.Size(335, 20);
            this.txtDCR.TabIndex = 2;
            // 
            // txtXSL
            // 
            this.txtXSL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtXSL.Location = new System.Drawing.Point(57, 48);
            this.txtXSL.Name = "txtXSL";
            this.txtXSL.Size = new System.Drawing.Size(334, 20);
            this.txtXSL.TabIndex = 3;
            // 
            // btnDCR
            // 
            this.btnDCR.Location = new System.Drawing.Point(399, 13);
            this.btnDCR.Name = "btnDCR";
            this.btnDCR.Size = new System.Drawing.Size(30, 23);
            this.btnDCR.TabIndex = 4;
            this.btnDCR.Text = "...";
            this.btnDCR.UseVisualStyleBackColor = true;
            this.btnDCR.Click += new System.EventHandler(this.btnDCR_Click);
            // 
            // btnXSL
            // 
            this.btnXSL.Location = new System.Drawing.Point(398, 47);
            this.btnXSL.Name = "btnXSL";
            this.btnXSL.Size = new System.Drawing.Size(30, 23);
            this.btnXSL.TabIndex = 5;
            this.btnXSL.Text = "...";
            this.btnXSL.UseVisualStyleBackColor = true;
            this.btnXSL.Click += new System.EventHandler(this.btnXSL_Click);
            // 
            // btnTransform
            // 
            this.btnTransform.Location = new System.Drawing.Point(317, 74);
            this.btnTransform.Name = "btnTransform";
            this.btnTransform.Size = new System.Drawing.Size(75, 23);
            this.btnTransform.TabIndex = 6;
            this.btnTransform.Text = "Transform";
            this.btnTransform.UseVisualStyleBackColor = true;
            this.btnTransform.Click += new System.EventHandler(this.btnTransform_Click);
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(449, 106);
            this.Controls.Add(this.btnTransform);
            this.Controls.Add(this.btnXSL);
            this.Controls.Add(this.btnDCR);
            this.Controls.Add(this.txtXSL);
            this.Controls.Add(this.txtDCR);
            this.Controls.Add(this.lblXSL);
            this.Controls.Add(this.lblDCR);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form2";
            this.Text = "XMLTransformer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form2_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblDCR;
        private System.Windows.Forms.Label lblXSL;
        private System.Windows.Forms.TextBox txtDCR;
        private System.Windows.Forms.TextBox txtXSL;
        private System.Windows.Forms.Button btnDCR;
        private System.Windows.Forms.Button btnXSL;
        private System.Windows.Forms.Button btnTransform;
    }
}
