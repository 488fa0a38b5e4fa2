namespace empower2mcds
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
            this.groupBoxLogon = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxService = new System.Windows.Forms.ComboBox();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.treeViewProjects = new System.Windows.Forms.TreeView();
            this.groupBoxInjections = new System.Windows.Forms.GroupBox();
            this.listViewInjections = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxDirectory = new System.Windows.Forms.TextBox();
            this.buttonDirectory = new System.Windows.Forms.Button();
            this.cbOverwrite = new System.Windows.Forms.CheckBox();
            this.cbCentroid = new System.Windows.Forms.CheckBox();
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonExport = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxLogon.SuspendLayout();
            this.groupBoxInjections.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxLogon
            // 
            this.groupBoxLogon.Controls.Add(this.label1);
            this.groupBoxLogon.Controls.Add(this.textBoxUser);
            this.groupBoxLogon.Controls.Add(this.label2);
            this.groupBoxLogon.Controls.Add(this.textBoxPassword);
            this.groupBoxLogon.Controls.Add(this.label3);
            this.groupBoxLogon.Controls.Add(this.comboBoxService);
            this.groupBoxLogon.Controls.Add(this.buttonConnect);
            this.groupBoxLogon.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBoxLogon.Name = "groupBoxLogon";
            this.groupBoxLogon.Size = new System.Drawing.Size(784, 52);
            this.groupBoxLogon.TabIndex = 0;
            this.groupBoxLogon.TabStop = false;
            this.groupBoxLogon.Text = "Logon";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 22);
            this.label1.Name = "label1";
            this.label1.Text = "User:";
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(50, 19);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(130, 20);
            this.textBoxUser.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(192, 22);
            this.label2.Name = "label2";
            this.label2.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(260, 19);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(130, 20);
            this.textBoxPassword.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(402, 22);
            this.label3.Name = "label3";
            this.label3.Text = "Database:";
            // 
            // comboBoxService
            // 
            this.comboBoxService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxService.Location = new System.Drawing.Point(470, 19);
            this.comboBoxService.Name = "comboBoxService";
            this.comboBoxService.Size = new System.Drawing.Size(180, 21);
            this.comboBoxService.TabIndex = 3;
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(664, 17);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(100, 23);
            this.buttonConnect.TabIndex = 4;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // treeViewProjects
            // 
            this.treeViewProjects.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeViewProjects.HideSelection = false;
            this.treeViewProjects.Name = "treeViewProjects";
            this.treeViewProjects.Size = new System.Drawing.Size(230, 380);
            this.treeViewProjects.TabIndex = 1;
            this.treeViewProjects.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewProjects_AfterSelect);
            // 
            // groupBoxInjections
            // 
            this.groupBoxInjections.Controls.Add(this.listViewInjections);
            this.groupBoxInjections.Controls.Add(this.comboBoxType);
            this.groupBoxInjections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxInjections.Name = "groupBoxInjections";
            this.groupBoxInjections.TabIndex = 2;
            this.groupBoxInjections.TabStop = false;
            this.groupBoxInjections.Text = "Injections";
            // 
            // listViewInjections
            // 
            this.listViewInjections.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.listViewInjections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewInjections.FullRowSelect = true;
            this.listViewInjections.HideSelection = false;
            this.listViewInjections.Name = "listViewInjections";
            this.listViewInjections.TabIndex = 1;
            this.listViewInjections.View = System.Windows.Forms.View.Details;
            this.listViewInjections.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewInjections_ColumnClick);
            this.listViewInjections.SelectedIndexChanged += new System.EventHandler(this.Controls_Changed);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Sample name";
            this.columnHeader1.Width = 130;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Sample set";
            this.columnHeader2.Width = 140;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Vial";
            this.columnHeader3.Width = 70;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Tag = "Numeric";
            this.columnHeader4.Text = "Injection";
            this.columnHeader4.Width = 70;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Tag = "Numeric";
            this.columnHeader5.Text = "Injection id";
            this.columnHeader5.Width = 90;
            // 
            // comboBoxType
            // 
            this.comboBoxType.Dock = System.Windows.Forms.DockStyle.Top;
            this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxType.Items.AddRange(new object[] {
            "Whole project",
            "Chosen injections"});
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.TabIndex = 0;
            this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.Controls_Changed);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.textBoxDirectory);
            this.panel1.Controls.Add(this.buttonDirectory);
            this.panel1.Controls.Add(this.cbOverwrite);
            this.panel1.Controls.Add(this.cbCentroid);
            this.panel1.Controls.Add(this.labelMessage);
            this.panel1.Controls.Add(this.buttonExport);
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(784, 72);
            this.panel1.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 12);
            this.label4.Name = "label4";
            this.label4.Text = "Output folder:";
            // 
            // textBoxDirectory
            // 
            this.textBoxDirectory.Location = new System.Drawing.Point(90, 9);
            this.textBoxDirectory.Name = "textBoxDirectory";
            this.textBoxDirectory.Size = new System.Drawing.Size(420, 20);
            this.textBoxDirectory.TabIndex = 0;
            this.textBoxDirectory.TextChanged += new System.EventHandler(this.Controls_Changed);
            // 
            // buttonDirectory
            // 
            this.buttonDirectory.Location = new System.Drawing.Point(516, 7);
            this.buttonDirectory.Name = "buttonDirectory";
            this.buttonDirectory.Size = new System.Drawing.Size(75, 23);
            this.buttonDirectory.TabIndex = 1;
            this.buttonDirectory.Text = "Browse...";
            this.buttonDirectory.Click += new System.EventHandler(this.buttonDirectory_Click);
            // 
            // cbOverwrite
            // 
            this.cbOverwrite.AutoSize = true;
            this.cbOverwrite.Location = new System.Drawing.Point(600, 10);
            this.cbOverwrite.Name = "cbOverwrite";
            this.cbOverwrite.TabIndex = 2;
            this.cbOverwrite.Text = "Overwrite";
            // 
            // cbCentroid
            // 
            this.cbCentroid.AutoSize = true;
            this.cbCentroid.Location = new System.Drawing.Point(690, 10);
            this.cbCentroid.Name = "cbCentroid";
            this.cbCentroid.TabIndex = 3;
            this.cbCentroid.Text = "Centroid";
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.ForeColor = System.Drawing.Color.DarkRed;
            this.labelMessage.Location = new System.Drawing.Point(9, 44);
            this.labelMessage.Name = "labelMessage";
            // 
            // buttonExport
            // 
            this.buttonExport.Location = new System.Drawing.Point(600, 39);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(80, 23);
            this.buttonExport.TabIndex = 4;
            this.buttonExport.Text = "Export";
            this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(690, 39);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // FormSelection
            // 
            this.ClientSize = new System.Drawing.Size(784, 500);
            this.Controls.Add(this.groupBoxInjections);
            this.Controls.Add(this.treeViewProjects);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBoxLogon);
            this.Name = "FormSelection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "empower2mcds - Selection";
            this.groupBoxLogon.ResumeLayout(false);
            this.groupBoxLogon.PerformLayout();
            this.groupBoxInjections.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxLogon;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxUser;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxService;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.TreeView treeViewProjects;
        private System.Windows.Forms.GroupBox groupBoxInjections;
        private System.Windows.Forms.ListView listViewInjections;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ComboBox comboBoxType;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxDirectory;
        private System.Windows.Forms.Button buttonDirectory;
        private System.Windows.Forms.CheckBox cbOverwrite;
        private System.Windows.Forms.CheckBox cbCentroid;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Button buttonExport;
        private System.Windows.Forms.Button buttonCancel;
    }
}
