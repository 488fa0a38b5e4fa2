namespace chromeleon2mcds
{
	public partial class FormDisplay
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
			this.textBoxOutput = new System.Windows.Forms.TextBox();
			this.panelBottom = new System.Windows.Forms.Panel();
			this.checkBoxAutomaticallyClose = new System.Windows.Forms.CheckBox();
			this.labelStatus = new System.Windows.Forms.Label();
			this.buttonClose = new System.Windows.Forms.Button();
			this.panelBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxOutput
			// 
			this.textBoxOutput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxOutput.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
			this.textBoxOutput.Multiline = true;
			this.textBoxOutput.Name = "textBoxOutput";
			this.textBoxOutput.ReadOnly = true;
			this.textBoxOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxOutput.TabIndex = 0;
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.checkBoxAutomaticallyClose);
			this.panelBottom.Controls.Add(this.labelStatus);
			this.panelBottom.Controls.Add(this.buttonClose);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(640, 40);
			this.panelBottom.TabIndex = 1;
			// 
			// checkBoxAutomaticallyClose
			// 
			this.checkBoxAutomaticallyClose.AutoSize = true;
			this.checkBoxAutomaticallyClose.Location = new System.Drawing.Point(10, 11);
			this.checkBoxAutomaticallyClose.Name = "checkBoxAutomaticallyClose";
			this.checkBoxAutomaticallyClose.TabIndex = 0;
			this.checkBoxAutomaticallyClose.Text = "Close automatically";
			this.checkBoxAutomaticallyClose.CheckedChanged += new System.EventHandler(this.checkBoxAutomaticallyClose_CheckedChanged);
			// 
			// labelStatus
			// 
			this.labelStatus.AutoSize = true;
			this.labelStatus.Location = new System.Drawing.Point(200, 13);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.TabIndex = 1;
			this.labelStatus.Text = "Exporting ...";
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonClose.Enabled = false;
			this.buttonClose.Location = new System.Drawing.Point(550, 8);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(80, 24);
			this.buttonClose.TabIndex = 2;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// FormDisplay
			// 
			this.ClientSize = new System.Drawing.Size(640, 420);
			this.Controls.Add(this.textBoxOutput);
			this.Controls.Add(this.panelBottom);
			this.Name = "FormDisplay";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "chromeleon2mcds - Export";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDisplay_FormClosing);
			this.Shown += new System.EventHandler(this.FormDisplay_Shown);
			this.panelBottom.ResumeLayout(false);
			this.panelBottom.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.TextBox textBoxOutput;
		private System.Windows.Forms.Panel panelBottom;
		private System.Windows.Forms.CheckBox checkBoxAutomaticallyClose;
		private System.Windows.Forms.Label labelStatus;
		private System.Windows.Forms.Button buttonClose;
	}
}
