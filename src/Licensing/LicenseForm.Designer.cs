namespace iMiniArchiver.Licensing
{
    partial class LicenseForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.bNotAccept = new System.Windows.Forms.Button();
            this.bAccept = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.White;
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(401, 439);
            this.textBox1.TabIndex = 3;
            // 
            // bNotAccept
            // 
            this.bNotAccept.Location = new System.Drawing.Point(338, 456);
            this.bNotAccept.Name = "bNotAccept";
            this.bNotAccept.Size = new System.Drawing.Size(75, 23);
            this.bNotAccept.TabIndex = 0;
            this.bNotAccept.Text = "Not Accept";
            this.bNotAccept.UseVisualStyleBackColor = true;
            this.bNotAccept.Click += new System.EventHandler(this.bNotAccept_Click);
            // 
            // bAccept
            // 
            this.bAccept.Location = new System.Drawing.Point(257, 456);
            this.bAccept.Name = "bAccept";
            this.bAccept.Size = new System.Drawing.Size(75, 23);
            this.bAccept.TabIndex = 2;
            this.bAccept.Text = "Accept";
            this.bAccept.UseVisualStyleBackColor = true;
            this.bAccept.Click += new System.EventHandler(this.bAccept_Click);
            // 
            // LicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(422, 491);
            this.Controls.Add(this.bAccept);
            this.Controls.Add(this.bNotAccept);
            this.Controls.Add(this.textBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(430, 518);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(430, 518);
            this.Name = "LicenceForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "License";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button bNotAccept;
        private System.Windows.Forms.Button bAccept;

    }
}
