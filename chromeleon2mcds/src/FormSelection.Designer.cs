namespace chromeleon2mcds
{
	public partial class FormSelection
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
			this.groupBoxSelection = new System.Windows.Forms.GroupBox();
			this.listViewSelection = new System.Windows.Forms.ListView();
			this.columnHeaderType = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.panelSelect = new System.Windows.Forms.Panel();
			this.buttonSelect = new System.Windows.Forms.Button();
			this.labelDataVault = new System.Windows.Forms.Label();
			this.panelOutput = new System.Windows.Forms.Panel();
			this.labelDirectory = new System.Windows.Forms.Label();
			this.textBoxDirectory = new System.Windows.Forms.TextBox();
			this.buttonDirectory = new System.Windows.Forms.Button();
			this.cbOverwrite = new System.Windows.Forms.CheckBox();
			this.buttonExport = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBoxSelection.SuspendLayout();
			this.panelSelect.SuspendLayout();
			this.panelOutput.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxSelection
			// 
			this.groupBoxSelection.Controls.Add(this.listViewSelection);
			this.groupBoxSelection.Controls.Add(this.panelSelect);
			this.groupBoxSelection.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxSelection.Name = "groupBoxSelection";
			this.groupBoxSelection.TabIndex = 0;
			this.groupBoxSelection.TabStop = false;
			this.groupBoxSelection.Text = "Data selection";
			// 
			// listViewSelection
			// 
			this.listViewSelection.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeaderType,
			this.columnHeaderName});
			this.listViewSelection.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewSelection.FullRowSelect = true;
			this.listViewSelection.HideSelection = false;
			this.listViewSelection.Name = "listViewSelection";
			this.listViewSelection.TabIndex = 1;
			this.listViewSelection.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderType
			// 
			this.columnHeaderType.Text = "Type";
			this.columnHeaderType.Width = 100;
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 360;
			// 
			// panelSelect
			// 
			this.panelSelect.Controls.Add(this.buttonSelect);
			this.panelSelect.Controls.Add(this.labelDataVault);
			this.panelSelect.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSelect.Name = "panelSelect";
			this.panelSelect.Size = new System.Drawing.Size(500, 36);
			this.panelSelect.TabIndex = 0;
			// 
			// buttonSelect
			// 
			this.buttonSelect.Location = new System.Drawing.Point(6, 6);
			this.buttonSelect.Name = "buttonSelect";
			this.buttonSelect.Size = new System.Drawing.Size(110, 24);
			this.buttonSelect.TabIndex = 0;
			this.buttonSelect.Text = "Select data...";
			this.buttonSelect.Click += new System.EventHandler(this.buttonSelect_Click);
			// 
			// labelDataVault
			// 
			this.labelDataVault.AutoSize = true;
			this.labelDataVault.Location = new System.Drawing.Point(126, 11);
			this.labelDataVault.Name = "labelDataVault";
			this.labelDataVault.TabIndex = 1;
			// 
			// panelOutput
			// 
			this.panelOutput.Controls.Add(this.labelDirectory);
			this.panelOutput.Controls.Add(this.textBoxDirectory);
			this.panelOutput.Controls.Add(this.buttonDirectory);
			this.panelOutput.Controls.Add(this.cbOverwrite);
			this.panelOutput.Controls.Add(this.buttonExport);
			this.panelOutput.Controls.Add(this.buttonCancel);
			this.panelOutput.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelOutput.Name = "panelOutput";
			this.panelOutput.Size = new System.Drawing.Size(500, 72);
			this.panelOutput.TabIndex = 1;
			// 
			// labelDirectory
			// 
			this.labelDirectory.AutoSize = true;
			this.labelDirectory.Location = new System.Drawing.Point(6, 11);
			this.labelDirectory.Name = "labelDirectory";
			this.labelDirectory.TabIndex = 0;
			this.labelDirectory.Text = "Output folder:";
			// 
			// textBoxDirectory
			// 
			this.textBoxDirectory.Location = new System.Drawing.Point(100, 8);
			this.textBoxDirectory.Name = "textBoxDirectory";
			this.textBoxDirectory.Size = new System.Drawing.Size(350, 20);
			this.textBoxDirectory.TabIndex = 1;
			this.textBoxDirectory.TextChanged += new System.EventHandler(this.textBoxDirectory_TextChanged);
			// 
			// buttonDirectory
			// 
			this.buttonDirectory.Location = new System.Drawing.Point(456, 6);
			this.buttonDirectory.Name = "buttonDirectory";
			this.buttonDirectory.Size = new System.Drawing.Size(36, 24);
			this.buttonDirectory.TabIndex = 2;
			this.buttonDirectory.Text = "...";
			this.buttonDirectory.Click += new System.EventHandler(this.buttonBrowser_Click);
			// 
			// cbOverwrite
			// 
			this.cbOverwrite.AutoSize = true;
			this.cbOverwrite.Location = new System.Drawing.Point(100, 40);
			this.cbOverwrite.Name = "cbOverwrite";
			this.cbOverwrite.TabIndex = 3;
			this.cbOverwrite.Text = "Overwrite";
			// 
			// buttonExport
			// 
			this.buttonExport.Location = new System.Drawing.Point(326, 38);
			this.buttonExport.Name = "buttonExport";
			this.buttonExport.Size = new System.Drawing.Size(80, 24);
			this.buttonExport.TabIndex = 4;
			this.buttonExport.Text = "Export";
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(412, 38);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 24);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// FormSelection
			// 
			this.ClientSize = new System.Drawing.Size(500, 400);
			this.Controls.Add(this.groupBoxSelection);
			this.Controls.Add(this.panelOutput);
			this.Name = "FormSelection";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "chromeleon2mcds";
			this.Shown += new System.EventHandler(this.FormSelection_Shown);
			this.groupBoxSelection.ResumeLayout(false);
			this.panelSelect.ResumeLayout(false);
			this.panelSelect.PerformLayout();
			this.panelOutput.ResumeLayout(false);
			this.panelOutput.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox groupBoxSelection;
		private System.Windows.Forms.ListView listViewSelection;
		private System.Windows.Forms.ColumnHeader columnHeaderType;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.Panel panelSelect;
		private System.Windows.Forms.Button buttonSelect;
		private System.Windows.Forms.Label labelDataVault;
		private System.Windows.Forms.Panel panelOutput;
		private System.Windows.Forms.Label labelDirectory;
		private System.Windows.Forms.TextBox textBoxDirectory;
		private System.Windows.Forms.Button buttonDirectory;
		private System.Windows.Forms.CheckBox cbOverwrite;
		private System.Windows.Forms.Button buttonExport;
		private System.Windows.Forms.Button buttonCancel;
	}
}
