namespace ObroLor
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListBox listBox_info;
        private System.Windows.Forms.Button button_runLiveUpdate;
        private System.Windows.Forms.Button button_openLocalFolder;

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
            this.listBox_info = new System.Windows.Forms.ListBox();
            this.button_runLiveUpdate = new System.Windows.Forms.Button();
            this.button_openLocalFolder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listBox_info
            // 
            this.listBox_info.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBox_info.FormattingEnabled = true;
            this.listBox_info.ItemHeight = 12;
            this.listBox_info.Location = new System.Drawing.Point(3, 9);
            this.listBox_info.Name = "listBox_info";
            this.listBox_info.Size = new System.Drawing.Size(577, 304);
            this.listBox_info.TabIndex = 0;
            // 
            // button_runLiveUpdate
            // 
            this.button_runLiveUpdate.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button_runLiveUpdate.Location = new System.Drawing.Point(163, 319);
            this.button_runLiveUpdate.Name = "button_runLiveUpdate";
            this.button_runLiveUpdate.Size = new System.Drawing.Size(124, 31);
            this.button_runLiveUpdate.TabIndex = 1;
            this.button_runLiveUpdate.Text = "Run Live Update";
            this.button_runLiveUpdate.UseVisualStyleBackColor = true;
            this.button_runLiveUpdate.Click += new System.EventHandler(this.button_runLiveUpdate_Click);
            // 
            // button_openLocalFolder
            // 
            this.button_openLocalFolder.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button_openLocalFolder.Location = new System.Drawing.Point(293, 319);
            this.button_openLocalFolder.Name = "button_openLocalFolder";
            this.button_openLocalFolder.Size = new System.Drawing.Size(124, 31);
            this.button_openLocalFolder.TabIndex = 2;
            this.button_openLocalFolder.Text = "Open Local Folder";
            this.button_openLocalFolder.UseVisualStyleBackColor = true;
            this.button_openLocalFolder.Click += new System.EventHandler(this.button_openLocalFolder_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(583, 353);
            this.Controls.Add(this.button_openLocalFolder);
            this.Controls.Add(this.button_runLiveUpdate);
            this.Controls.Add(this.listBox_info);
            this.Name = "Form1";
            this.Text = "ObroLor Downloader";
            this.ResumeLayout(false);

        }

        #endregion


    }
}
