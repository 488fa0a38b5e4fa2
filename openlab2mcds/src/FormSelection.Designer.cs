using System.Windows.Forms;

namespace openlab2mcds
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSelection));
            this.groupBoxDataSelection = new System.Windows.Forms.GroupBox();
            this.treeViewDataSelection = new System.Windows.Forms.TreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxCurrentProject = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelProjectInfo = new System.Windows.Forms.Label();
            this.progressBarProjectInfo = new System.Windows.Forms.ProgressBar();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.cbOverwrite = new System.Windows.Forms.CheckBox();
            this.textBoxDirectory = new System.Windows.Forms.TextBox();
            this.buttonDirectory = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.groupBoxInjections = new System.Windows.Forms.GroupBox();
            this.listViewInjections = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.imageListDataSelection = new System.Windows.Forms.ImageList(this.components);
            this.groupBoxDataSelection.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBoxInjections.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxDataSelection
            // 
            this.groupBoxDataSelection.Controls.Add(this.treeViewDataSelection);
            this.groupBoxDataSelection.Controls.Add(this.panel2);
            this.groupBoxDataSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxDataSelection.Location = new System.Drawing.Point(0, 0);
            this.groupBoxDataSelection.Name = "groupBoxDataSelection";
            this.groupBoxDataSelection.Size = new System.Drawing.Size(258, 430);
            this.groupBoxDataSelection.TabIndex = 1;
            this.groupBoxDataSelection.TabStop = false;
            this.groupBoxDataSelection.Text = "DataSelection";
            // 
            // treeViewDataSelection
            // 
            this.treeViewDataSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewDataSelection.HideSelection = false;
            this.treeViewDataSelection.Location = new System.Drawing.Point(3, 52);
            this.treeViewDataSelection.Name = "treeViewDataSelection";
            this.treeViewDataSelection.Size = new System.Drawing.Size(252, 375);
            this.treeViewDataSelection.TabIndex = 0;
            this.treeViewDataSelection.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewDataSelection_AfterSelect);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.comboBoxCurrentProject);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(3, 16);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(252, 36);
            this.panel2.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Project: ";
            // 
            // comboBoxCurrentProject
            // 
            this.comboBoxCurrentProject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxCurrentProject.FormattingEnabled = true;
            this.comboBoxCurrentProject.Location = new System.Drawing.Point(61, 6);
            this.comboBoxCurrentProject.Name = "comboBoxCurrentProject";
            this.comboBoxCurrentProject.Size = new System.Drawing.Size(188, 21);
            this.comboBoxCurrentProject.TabIndex = 1;
            this.comboBoxCurrentProject.SelectedIndexChanged += new System.EventHandler(this.comboBoxCurrentProject_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelProjectInfo);
            this.panel1.Controls.Add(this.progressBarProjectInfo);
            this.panel1.Controls.Add(this.buttonExport);
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(3, 510);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(778, 48);
            this.panel1.TabIndex = 1;
            // 
            // labelProjectInfo
            // 
            this.labelProjectInfo.AutoSize = true;
            this.labelProjectInfo.Location = new System.Drawing.Point(93, 18);
            this.labelProjectInfo.Name = "labelProjectInfo";
            this.labelProjectInfo.Size = new System.Drawing.Size(34, 13);
            this.labelProjectInfo.TabIndex = 4;
            this.labelProjectInfo.Text = "         ";
            // 
            // progressBarProjectInfo
            // 
            this.progressBarProjectInfo.Location = new System.Drawing.Point(12, 18);
            this.progressBarProjectInfo.Name = "progressBarProjectInfo";
            this.progressBarProjectInfo.Size = new System.Drawing.Size(75, 13);
            this.progressBarProjectInfo.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBarProjectInfo.TabIndex = 1;
            this.progressBarProjectInfo.Visible = false;
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExport.Location = new System.Drawing.Point(610, 13);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(75, 23);
            this.buttonExport.TabIndex = 1;
            this.buttonExport.Text = "&Export";
            this.buttonExport.UseVisualStyleBackColor = true;
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(691, 13);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 0;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // cbOverwrite
            // 
            this.cbOverwrite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbOverwrite.Location = new System.Drawing.Point(698, 48);
            this.cbOverwrite.Name = "cbOverwrite";
            this.cbOverwrite.Size = new System.Drawing.Size(74, 17);
            this.cbOverwrite.TabIndex = 5;
            this.cbOverwrite.Text = "Overwrite";
            this.cbOverwrite.UseVisualStyleBackColor = true;
            // 
            // textBoxDirectory
            // 
            this.textBoxDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDirectory.Location = new System.Drawing.Point(103, 45);
            this.textBoxDirectory.Name = "textBoxDirectory";
            this.textBoxDirectory.Size = new System.Drawing.Size(508, 20);
            this.textBoxDirectory.TabIndex = 3;
            // 
            // buttonDirectory
            // 
            this.buttonDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDirectory.Location = new System.Drawing.Point(617, 44);
            this.buttonDirectory.Name = "buttonDirectory";
            this.buttonDirectory.Size = new System.Drawing.Size(75, 23);
            this.buttonDirectory.TabIndex = 2;
            this.buttonDirectory.Text = "&Browse";
            this.buttonDirectory.UseVisualStyleBackColor = true;
            this.buttonDirectory.Click += new System.EventHandler(this.buttonBrowser_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.groupBox1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(3, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(778, 80);
            this.panel3.TabIndex = 2;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cbOverwrite);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.textBoxDirectory);
            this.groupBox1.Controls.Add(this.comboBoxType);
            this.groupBox1.Controls.Add(this.buttonDirectory);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(778, 80);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Output directory:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Selection mode:";
            // 
            // comboBoxType
            // 
            this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxType.FormattingEnabled = true;
            this.comboBoxType.Items.AddRange(new object[] {
            "Folder",
            "Sequences",
            "Injections"});
            this.comboBoxType.Location = new System.Drawing.Point(103, 15);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(88, 21);
            this.comboBoxType.TabIndex = 0;
            this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.comboBoxType_SelectedIndexChanged);
            // 
            // groupBoxInjections
            // 
            this.groupBoxInjections.Controls.Add(this.listViewInjections);
            this.groupBoxInjections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxInjections.Location = new System.Drawing.Point(0, 0);
            this.groupBoxInjections.Name = "groupBoxInjections";
            this.groupBoxInjections.Size = new System.Drawing.Size(516, 430);
            this.groupBoxInjections.TabIndex = 3;
            this.groupBoxInjections.TabStop = false;
            this.groupBoxInjections.Text = "Injection List";
            // 
            // listViewInjections
            // 
            this.listViewInjections.AllowColumnReorder = true;
            this.listViewInjections.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader6,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader8,
            this.columnHeader7,
            this.columnHeader9});
            this.listViewInjections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewInjections.FullRowSelect = true;
            this.listViewInjections.HideSelection = false;
            this.listViewInjections.Location = new System.Drawing.Point(3, 16);
            this.listViewInjections.Name = "listViewInjections";
            this.listViewInjections.Size = new System.Drawing.Size(510, 411);
            this.listViewInjections.TabIndex = 0;
            this.listViewInjections.UseCompatibleStateImageBehavior = false;
            this.listViewInjections.View = System.Windows.Forms.View.Details;
            this.listViewInjections.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListViewInjections_ColumnClick);
            this.listViewInjections.SelectedIndexChanged += new System.EventHandler(this.listViewInjections_SelectedIndexChanged);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Sample name";
            this.columnHeader2.Width = 76;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Data file";
            this.columnHeader3.Width = 51;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Description";
            this.columnHeader6.Width = 65;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Order No";
            this.columnHeader4.Width = 55;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Inj. #";
            this.columnHeader5.Width = 36;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Vial";
            this.columnHeader8.Width = 29;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Injection time";
            this.columnHeader7.Width = 74;
            // 
            // columnHeader9
            // 
            this.columnHeader9.Text = "Sequence";
            this.columnHeader9.Width = 124;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 80);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBoxDataSelection);
            this.splitContainer1.Panel1MinSize = 150;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.groupBoxInjections);
            this.splitContainer1.Panel2MinSize = 150;
            this.splitContainer1.Size = new System.Drawing.Size(778, 430);
            this.splitContainer1.SplitterDistance = 258;
            this.splitContainer1.TabIndex = 3;
            // 
            // imageListDataSelection
            // 
            this.imageListDataSelection.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListDataSelection.ImageStream")));
            this.imageListDataSelection.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListDataSelection.Images.SetKeyName(0, "directory.png");
            this.imageListDataSelection.Images.SetKeyName(1, "sequence.png");
            // 
            // FormSelection
            // 
            this.AcceptButton = this.buttonExport;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "FormSelection";
            this.Padding = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.Text = "Select Openlab Elements";
            this.Load += new System.EventHandler(this.FormSelection_Load);
            this.groupBoxDataSelection.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBoxInjections.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        
        #endregion
        }

        private GroupBox groupBoxDataSelection;
        private Panel panel1;
        private Panel panel3;
        private Label label1;
        private ComboBox comboBoxType;
        private GroupBox groupBoxInjections;
        private SplitContainer splitContainer1;
        private System.Windows.Forms.ListView listViewInjections;
        private ColumnHeader columnHeader3;
        private TextBox textBoxDirectory;
        private Button buttonDirectory;
        private Button buttonExport;
        private Button buttonCancel;
        private ProgressBar progressBarProjectInfo;
        private Label labelProjectInfo;
        private CheckBox cbOverwrite;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader8;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader9;
        private TreeView treeViewDataSelection;
        private Panel panel2;
        private Label label2;
        private ComboBox comboBoxCurrentProject;
        private ImageList imageListDataSelection;
        private GroupBox groupBox1;
        private Label label3;
    }
}
