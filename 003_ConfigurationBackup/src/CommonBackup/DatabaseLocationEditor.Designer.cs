namespace ConfigurationBackup.CommonBackup
{
    partial class DatabaseLocationEditor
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

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtServerName = new System.Windows.Forms.TextBox();
            this.rbOther = new System.Windows.Forms.RadioButton();
            this.rbLocalHost = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cmdDirs = new System.Windows.Forms.Button();
            this.txtBackupsPath = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtServerName);
            this.groupBox1.Controls.Add(this.rbOther);
            this.groupBox1.Controls.Add(this.rbLocalHost);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(237, 78);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Сервер базы данных";
            // 
            // txtServerName
            // 
            this.txtServerName.Location = new System.Drawing.Point(74, 42);
            this.txtServerName.Name = "txtServerName";
            this.txtServerName.Size = new System.Drawing.Size(151, 20);
            this.txtServerName.TabIndex = 4;
            // 
            // rbOther
            // 
            this.rbOther.AutoSize = true;
            this.rbOther.Location = new System.Drawing.Point(6, 42);
            this.rbOther.Name = "rbOther";
            this.rbOther.Size = new System.Drawing.Size(62, 17);
            this.rbOther.TabIndex = 3;
            this.rbOther.Text = "Другой";
            this.rbOther.UseVisualStyleBackColor = true;
            // 
            // rbLocalHost
            // 
            this.rbLocalHost.AutoSize = true;
            this.rbLocalHost.Checked = true;
            this.rbLocalHost.Location = new System.Drawing.Point(6, 19);
            this.rbLocalHost.Name = "rbLocalHost";
            this.rbLocalHost.Size = new System.Drawing.Size(14, 13);
            this.rbLocalHost.TabIndex = 2;
            this.rbLocalHost.TabStop = true;
            this.rbLocalHost.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cmdDirs);
            this.groupBox2.Controls.Add(this.txtBackupsPath);
            this.groupBox2.Location = new System.Drawing.Point(3, 87);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(237, 55);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Путь к базе данных";
            // 
            // cmdDirs
            // 
            this.cmdDirs.Location = new System.Drawing.Point(199, 19);
            this.cmdDirs.Name = "cmdDirs";
            this.cmdDirs.Size = new System.Drawing.Size(26, 20);
            this.cmdDirs.TabIndex = 1;
            this.cmdDirs.Text = "...";
            this.cmdDirs.UseVisualStyleBackColor = true;
            this.cmdDirs.Click += new System.EventHandler(this.cmdDirs_Click);
            // 
            // txtBackupsPath
            // 
            this.txtBackupsPath.Location = new System.Drawing.Point(6, 19);
            this.txtBackupsPath.Name = "txtBackupsPath";
            this.txtBackupsPath.Size = new System.Drawing.Size(187, 20);
            this.txtBackupsPath.TabIndex = 0;
            // 
            // DatabaseLocationEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "DatabaseLocationEditor";
            this.Size = new System.Drawing.Size(245, 146);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbOther;
        private System.Windows.Forms.RadioButton rbLocalHost;
        private System.Windows.Forms.TextBox txtServerName;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button cmdDirs;
        private System.Windows.Forms.TextBox txtBackupsPath;
    }
}
