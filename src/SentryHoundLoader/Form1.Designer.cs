namespace SentryHoundLoader
{
    partial class Form1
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
            this.label1 = new System.Windows.Forms.Label();
            this.buttonVersion = new System.Windows.Forms.Button();
            this.labelVersion = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelFileName = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.textBoxSN = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonSNSet = new System.Windows.Forms.Button();
            this.labelSNGet = new System.Windows.Forms.Label();
            this.buttonSNGet = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonPortClose = new System.Windows.Forms.Button();
            this.listBoxPorts = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Port:";
            //
            // buttonVersion
            //
            this.buttonVersion.Location = new System.Drawing.Point(15, 42);
            this.buttonVersion.Name = "buttonVersion";
            this.buttonVersion.Size = new System.Drawing.Size(75, 23);
            this.buttonVersion.TabIndex = 4;
            this.buttonVersion.Text = "Get Version";
            this.buttonVersion.UseVisualStyleBackColor = true;
            this.buttonVersion.Click += new System.EventHandler(this.buttonVersion_Click);
            //
            // labelVersion
            //
            this.labelVersion.ForeColor = System.Drawing.Color.Blue;
            this.labelVersion.Location = new System.Drawing.Point(96, 47);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(200, 23);
            this.labelVersion.TabIndex = 5;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(26, 81);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Firmware File:";
            //
            // label3
            //
            this.label3.ForeColor = System.Drawing.Color.Blue;
            this.label3.Location = new System.Drawing.Point(254, 156);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(234, 23);
            this.label3.TabIndex = 9;
            //
            // labelFileName
            //
            this.labelFileName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelFileName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelFileName.Location = new System.Drawing.Point(103, 81);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(508, 23);
            this.labelFileName.TabIndex = 10;
            //
            // buttonBrowse
            //
            this.buttonBrowse.Location = new System.Drawing.Point(617, 81);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 11;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            //
            // buttonLoad
            //
            this.buttonLoad.Location = new System.Drawing.Point(334, 152);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(75, 23);
            this.buttonLoad.TabIndex = 12;
            this.buttonLoad.Text = "Load";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            //
            // progressBar1
            //
            this.progressBar1.Location = new System.Drawing.Point(12, 195);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(718, 17);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 13;
            //
            // labelStatus
            //
            this.labelStatus.ForeColor = System.Drawing.Color.DarkGreen;
            this.labelStatus.Location = new System.Drawing.Point(12, 216);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(718, 23);
            this.labelStatus.TabIndex = 14;
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // textBoxSN
            //
            this.textBoxSN.Location = new System.Drawing.Point(395, 11);
            this.textBoxSN.Name = "textBoxSN";
            this.textBoxSN.Size = new System.Drawing.Size(77, 20);
            this.textBoxSN.TabIndex = 15;
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(360, 14);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(25, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "SN:";
            //
            // buttonSNSet
            //
            this.buttonSNSet.Location = new System.Drawing.Point(478, 9);
            this.buttonSNSet.Name = "buttonSNSet";
            this.buttonSNSet.Size = new System.Drawing.Size(43, 23);
            this.buttonSNSet.TabIndex = 17;
            this.buttonSNSet.Text = "Set*";
            this.buttonSNSet.UseVisualStyleBackColor = true;
            this.buttonSNSet.Click += new System.EventHandler(this.buttonSNSet_Click);
            //
            // labelSNGet
            //
            this.labelSNGet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelSNGet.ForeColor = System.Drawing.Color.Blue;
            this.labelSNGet.Location = new System.Drawing.Point(533, 9);
            this.labelSNGet.Name = "labelSNGet";
            this.labelSNGet.Size = new System.Drawing.Size(77, 23);
            this.labelSNGet.TabIndex = 19;
            //
            // buttonSNGet
            //
            this.buttonSNGet.Location = new System.Drawing.Point(616, 9);
            this.buttonSNGet.Name = "buttonSNGet";
            this.buttonSNGet.Size = new System.Drawing.Size(43, 23);
            this.buttonSNGet.TabIndex = 20;
            this.buttonSNGet.Text = "Get*";
            this.buttonSNGet.UseVisualStyleBackColor = true;
            this.buttonSNGet.Click += new System.EventHandler(this.buttonSNGet_Click);
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(337, 47);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(393, 13);
            this.label5.TabIndex = 21;
            this.label5.Text = "* Commands only available after power-cycle following application firmware updat" +
                "e";
            //
            // buttonPortClose
            //
            this.buttonPortClose.Location = new System.Drawing.Point(201, 8);
            this.buttonPortClose.Name = "buttonPortClose";
            this.buttonPortClose.Size = new System.Drawing.Size(53, 23);
            this.buttonPortClose.TabIndex = 22;
            this.buttonPortClose.Text = "Close";
            this.buttonPortClose.UseVisualStyleBackColor = true;
            this.buttonPortClose.Click += new System.EventHandler(this.buttonPortClose_Click);
            //
            // listBoxPorts
            //
            this.listBoxPorts.FormattingEnabled = true;
            this.listBoxPorts.Location = new System.Drawing.Point(47, 8);
            this.listBoxPorts.Name = "listBoxPorts";
            this.listBoxPorts.Size = new System.Drawing.Size(126, 30);
            this.listBoxPorts.TabIndex = 25;
            this.listBoxPorts.SelectedIndexChanged += new System.EventHandler(this.listBoxPorts_SelectedIndexChanged);
            //
            // Form1
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(742, 248);
            this.Controls.Add(this.listBoxPorts);
            this.Controls.Add(this.buttonPortClose);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.buttonSNGet);
            this.Controls.Add(this.labelSNGet);
            this.Controls.Add(this.buttonSNSet);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxSN);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.buttonLoad);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.buttonVersion);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.Text = "SentryPro Firmware Loader";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonVersion;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Button buttonLoad;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.TextBox textBoxSN;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button buttonSNSet;
        private System.Windows.Forms.Label labelSNGet;
        private System.Windows.Forms.Button buttonSNGet;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button buttonPortClose;
        private System.Windows.Forms.ListBox listBoxPorts;
    }
}
