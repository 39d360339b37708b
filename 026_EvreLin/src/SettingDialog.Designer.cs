namespace EvreLin
{
    partial class SettingDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingDialog));
            this._SettingFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._NameFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._NameLabel = new System.Windows.Forms.Label();
            this._NameTextBox = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._SyncPIMGroupBox = new System.Windows.Forms.GroupBox();
            this._SyncPIMPanel = new System.Windows.Forms.Panel();
            this._SyncPIMComboBox = new System.Windows.Forms.ComboBox();
            this._SyncPIMLabel2 = new System.Windows.Forms.Label();
            this._SyncPIMLabel = new System.Windows.Forms.Label();
            this._AutoStartupGroupBox = new System.Windows.Forms.GroupBox();
            this._AutoStartupCheckBox = new System.Windows.Forms.CheckBox();
            this._PreviewGroupBox = new System.Windows.Forms.GroupBox();
            this._PreviewCheckBox = new System.Windows.Forms.CheckBox();
            this._LogGroupBox = new System.Windows.Forms.GroupBox();
            this._LogPanel = new System.Windows.Forms.Panel();
            this._LogButton = new System.Windows.Forms.Button();
            this._LogLabel = new System.Windows.Forms.Label();
            this._ButtonFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._CancelButton = new System.Windows.Forms.Button();
            this._OKButton = new System.Windows.Forms.Button();
            this._SettingFlowLayoutPanel.SuspendLayout();
            this._NameFlowLayoutPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this._SyncPIMGroupBox.SuspendLayout();
            this._SyncPIMPanel.SuspendLayout();
            this._AutoStartupGroupBox.SuspendLayout();
            this._PreviewGroupBox.SuspendLayout();
            this._LogGroupBox.SuspendLayout();
            this._LogPanel.SuspendLayout();
            this._ButtonFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _SettingFlowLayoutPanel
            // 
            resources.ApplyResources(this._SettingFlowLayoutPanel, "_SettingFlowLayoutPanel");
            this._SettingFlowLayoutPanel.BackColor = System.Drawing.Color.Transparent;
            this._SettingFlowLayoutPanel.Controls.Add(this._NameFlowLayoutPanel);
            this._SettingFlowLayoutPanel.Controls.Add(this.flowLayoutPanel1);
            this._SettingFlowLayoutPanel.Controls.Add(this._ButtonFlowLayoutPanel);
            this._SettingFlowLayoutPanel.Name = "_SettingFlowLayoutPanel";
            // 
            // _NameFlowLayoutPanel
            // 
            this._NameFlowLayoutPanel.Controls.Add(this._NameLabel);
            this._NameFlowLayoutPanel.Controls.Add(this._NameTextBox);
            resources.ApplyResources(this._NameFlowLayoutPanel, "_NameFlowLayoutPanel");
            this._NameFlowLayoutPanel.MinimumSize = new System.Drawing.Size(468, 30);
            this._NameFlowLayoutPanel.Name = "_NameFlowLayoutPanel";
            // 
            // _NameLabel
            // 
            resources.ApplyResources(this._NameLabel, "_NameLabel");
            this._NameLabel.Name = "_NameLabel";
            // 
            // _NameTextBox
            // 
            resources.ApplyResources(this._NameTextBox, "_NameTextBox");
            this._NameTextBox.Name = "_NameTextBox";
            this._NameTextBox.ReadOnly = true;
            this._NameTextBox.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel1.Controls.Add(this._SyncPIMGroupBox);
            this.flowLayoutPanel1.Controls.Add(this._AutoStartupGroupBox);
            this.flowLayoutPanel1.Controls.Add(this._PreviewGroupBox);
            this.flowLayoutPanel1.Controls.Add(this._LogGroupBox);
            this.flowLayoutPanel1.MinimumSize = new System.Drawing.Size(462, 265);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // _SyncPIMGroupBox
            // 
            resources.ApplyResources(this._SyncPIMGroupBox, "_SyncPIMGroupBox");
            this._SyncPIMGroupBox.Controls.Add(this._SyncPIMPanel);
            this._SyncPIMGroupBox.Controls.Add(this._SyncPIMLabel);
            this._SyncPIMGroupBox.MinimumSize = new System.Drawing.Size(454, 90);
            this._SyncPIMGroupBox.Name = "_SyncPIMGroupBox";
            this._SyncPIMGroupBox.TabStop = false;
            // 
            // _SyncPIMPanel
            // 
            resources.ApplyResources(this._SyncPIMPanel, "_SyncPIMPanel");
            this._SyncPIMPanel.Controls.Add(this._SyncPIMComboBox);
            this._SyncPIMPanel.Controls.Add(this._SyncPIMLabel2);
            this._SyncPIMPanel.Name = "_SyncPIMPanel";
            // 
            // _SyncPIMComboBox
            // 
            resources.ApplyResources(this._SyncPIMComboBox, "_SyncPIMComboBox");
            this._SyncPIMComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._SyncPIMComboBox.FormattingEnabled = true;
            this._SyncPIMComboBox.Name = "_SyncPIMComboBox";
            // 
            // _SyncPIMLabel2
            // 
            resources.ApplyResources(this._SyncPIMLabel2, "_SyncPIMLabel2");
            this._SyncPIMLabel2.Name = "_SyncPIMLabel2";
            // 
            // _SyncPIMLabel
            // 
            resources.ApplyResources(this._SyncPIMLabel, "_SyncPIMLabel");
            this._SyncPIMLabel.Name = "_SyncPIMLabel";
            // 
            // _AutoStartupGroupBox
            // 
            resources.ApplyResources(this._AutoStartupGroupBox, "_AutoStartupGroupBox");
            this._AutoStartupGroupBox.Controls.Add(this._AutoStartupCheckBox);
            this._AutoStartupGroupBox.MinimumSize = new System.Drawing.Size(454, 55);
            this._AutoStartupGroupBox.Name = "_AutoStartupGroupBox";
            this._AutoStartupGroupBox.TabStop = false;
            // 
            // _AutoStartupCheckBox
            // 
            resources.ApplyResources(this._AutoStartupCheckBox, "_AutoStartupCheckBox");
            this._AutoStartupCheckBox.Name = "_AutoStartupCheckBox";
            this._AutoStartupCheckBox.UseVisualStyleBackColor = true;
            // 
            // _PreviewGroupBox
            // 
            resources.ApplyResources(this._PreviewGroupBox, "_PreviewGroupBox");
            this._PreviewGroupBox.Controls.Add(this._PreviewCheckBox);
            this._PreviewGroupBox.MinimumSize = new System.Drawing.Size(454, 67);
            this._PreviewGroupBox.Name = "_PreviewGroupBox";
            this._PreviewGroupBox.TabStop = false;
            // 
            // _PreviewCheckBox
            // 
            resources.ApplyResources(this._PreviewCheckBox, "_PreviewCheckBox");
            this._PreviewCheckBox.Name = "_PreviewCheckBox";
            this._PreviewCheckBox.UseVisualStyleBackColor = true;
            // 
            // _LogGroupBox
            // 
            this._LogGroupBox.Controls.Add(this._LogPanel);
            resources.ApplyResources(this._LogGroupBox, "_LogGroupBox");
            this._LogGroupBox.MinimumSize = new System.Drawing.Size(454, 80);
            this._LogGroupBox.Name = "_LogGroupBox";
            this._LogGroupBox.TabStop = false;
            // 
            // _LogPanel
            // 
            resources.ApplyResources(this._LogPanel, "_LogPanel");
            this._LogPanel.Controls.Add(this._LogButton);
            this._LogPanel.Controls.Add(this._LogLabel);
            this._LogPanel.Name = "_LogPanel";
            // 
            // _LogButton
            // 
            resources.ApplyResources(this._LogButton, "_LogButton");
            this._LogButton.Name = "_LogButton";
            this._LogButton.UseVisualStyleBackColor = true;
            this._LogButton.Click += new System.EventHandler(this._LogButton_Click);
            // 
            // _LogLabel
            // 
            resources.ApplyResources(this._LogLabel, "_LogLabel");
            this._LogLabel.Name = "_LogLabel";
            // 
            // _ButtonFlowLayoutPanel
            // 
            resources.ApplyResources(this._ButtonFlowLayoutPanel, "_ButtonFlowLayoutPanel");
            this._ButtonFlowLayoutPanel.Controls.Add(this._CancelButton);
            this._ButtonFlowLayoutPanel.Controls.Add(this._OKButton);
            this._ButtonFlowLayoutPanel.MinimumSize = new System.Drawing.Size(462, 33);
            this._ButtonFlowLayoutPanel.Name = "_ButtonFlowLayoutPanel";
            // 
            // _CancelButton
            // 
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.UseVisualStyleBackColor = true;
            // 
            // _OKButton
            // 
            resources.ApplyResources(this._OKButton, "_OKButton");
            this._OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._OKButton.Name = "_OKButton";
            this._OKButton.UseVisualStyleBackColor = true;
            // 
            // SettingDialog
            // 
            this.AcceptButton = this._OKButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this._CancelButton;
            this.Controls.Add(this._SettingFlowLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "SettingDialog";
            this.ShowInTaskbar = false;
            this._SettingFlowLayoutPanel.ResumeLayout(false);
            this._SettingFlowLayoutPanel.PerformLayout();
            this._NameFlowLayoutPanel.ResumeLayout(false);
            this._NameFlowLayoutPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this._SyncPIMGroupBox.ResumeLayout(false);
            this._SyncPIMGroupBox.PerformLayout();
            this._SyncPIMPanel.ResumeLayout(false);
            this._SyncPIMPanel.PerformLayout();
            this._AutoStartupGroupBox.ResumeLayout(false);
            this._AutoStartupGroupBox.PerformLayout();
            this._PreviewGroupBox.ResumeLayout(false);
            this._PreviewGroupBox.PerformLayout();
            this._LogGroupBox.ResumeLayout(false);
            this._LogGroupBox.PerformLayout();
            this._LogPanel.ResumeLayout(false);
            this._LogPanel.PerformLayout();
            this._ButtonFlowLayoutPanel.ResumeLayout(false);
            this._ButtonFlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.FlowLayoutPanel _SettingFlowLayoutPanel;
        private System.Windows.Forms.FlowLayoutPanel _NameFlowLayoutPanel;
        private System.Windows.Forms.Label _NameLabel;
        private System.Windows.Forms.TextBox _NameTextBox;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.GroupBox _SyncPIMGroupBox;
        private System.Windows.Forms.Panel _SyncPIMPanel;
        private System.Windows.Forms.ComboBox _SyncPIMComboBox;
        private System.Windows.Forms.Label _SyncPIMLabel2;
        private System.Windows.Forms.Label _SyncPIMLabel;
        private System.Windows.Forms.GroupBox _AutoStartupGroupBox;
        private System.Windows.Forms.CheckBox _AutoStartupCheckBox;
        private System.Windows.Forms.GroupBox _PreviewGroupBox;
        private System.Windows.Forms.CheckBox _PreviewCheckBox;
        private System.Windows.Forms.GroupBox _LogGroupBox;
        private System.Windows.Forms.Panel _LogPanel;
        private System.Windows.Forms.Button _LogButton;
        private System.Windows.Forms.Label _LogLabel;
        private System.Windows.Forms.FlowLayoutPanel _ButtonFlowLayoutPanel;
        private System.Windows.Forms.Button _CancelButton;
        private System.Windows.Forms.Button _OKButton;
    }
}
