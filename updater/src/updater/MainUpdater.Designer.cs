namespace updater {
    partial class MainUpdater {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox updates;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button downloadbtn;
        private System.Windows.Forms.Label statuslbl;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing ) {
            if ( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.updates = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.downloadbtn = new System.Windows.Forms.Button();
            this.statuslbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // updates
            // 
            this.updates.FormattingEnabled = true;
            this.updates.Location = new System.Drawing.Point(12, 33);
            this.updates.Name = "updates";
            this.updates.Size = new System.Drawing.Size(335, 238);
            this.updates.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(255, 305);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(92, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Exit";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // downloadbtn
            // 
            this.downloadbtn.Location = new System.Drawing.Point(12, 305);
            this.downloadbtn.Name = "downloadbtn";
            this.downloadbtn.Size = new System.Drawing.Size(237, 23);
            this.downloadbtn.TabIndex = 2;
            this.downloadbtn.Text = "Download and install updates";
            this.downloadbtn.UseVisualStyleBackColor = true;
            this.downloadbtn.Click += new System.EventHandler(this.downloadbtn_Click);
            // 
            // statuslbl
            // 
            this.statuslbl.AutoSize = true;
            this.statuslbl.Location = new System.Drawing.Point(18, 281);
            this.statuslbl.Name = "statuslbl";
            this.statuslbl.Size = new System.Drawing.Size(16, 13);
            this.statuslbl.TabIndex = 4;
            this.statuslbl.Text = "...";
            // 
            // MainUpdater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(359, 342);
            this.Controls.Add(this.statuslbl);
            this.Controls.Add(this.downloadbtn);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.updates);
            this.Name = "MainUpdater";
            this.Text = "Tibialoader Updater";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
