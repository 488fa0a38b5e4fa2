namespace empower2mcds
{
    public partial class FormMain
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
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelReturnCode = new System.Windows.Forms.Label();
            this.cbAutomaticallyClose = new System.Windows.Forms.CheckBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxLog
            // 
            this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLog.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxLog.TabIndex = 0;
            this.textBoxLog.WordWrap = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelReturnCode);
            this.panel1.Controls.Add(this.cbAutomaticallyClose);
            this.panel1.Controls.Add(this.buttonClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(684, 40);
            this.panel1.TabIndex = 1;
            // 
            // labelReturnCode
            // 
            this.labelReturnCode.AutoSize = true;
            this.labelReturnCode.Location = new System.Drawing.Point(12, 13);
            this.labelReturnCode.Name = "labelReturnCode";
            this.labelReturnCode.TabIndex = 0;
            this.labelReturnCode.Text = "Exporting...";
            // 
            // cbAutomaticallyClose
            // 
            this.cbAutomaticallyClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbAutomaticallyClose.AutoSize = true;
            this.cbAutomaticallyClose.Location = new System.Drawing.Point(430, 12);
            this.cbAutomaticallyClose.Name = "cbAutomaticallyClose";
            this.cbAutomaticallyClose.TabIndex = 1;
            this.cbAutomaticallyClose.Text = "Automatically close";
            this.cbAutomaticallyClose.CheckedChanged += new System.EventHandler(this.cbAutomaticallyClose_CheckedChanged);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Enabled = false;
            this.buttonClose.Location = new System.Drawing.Point(597, 8);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(684, 461);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.panel1);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "empower2mcds";
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelReturnCode;
        private System.Windows.Forms.CheckBox cbAutomaticallyClose;
        private System.Windows.Forms.Button buttonClose;
    }
}
