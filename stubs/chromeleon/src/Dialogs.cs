// Stand-in for the Chromeleon SDK: its logon dialog and object picker, as plain WinForms dialogs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.UserInterface;
using Thermo.Chromeleon.Sdk.Interfaces.UserManagement;

namespace Thermo.Chromeleon.Sdk.Common
{
    /// <summary>Asks for user name, password and role; stays open until the logon succeeds or is canceled.</summary>
    internal class LogonDialog : Form
    {
        private readonly TextBox textBoxUser = new TextBox {Width = 200};
        private readonly TextBox textBoxPassword = new TextBox {Width = 200, UseSystemPasswordChar = true};
        private readonly ComboBox comboBoxRole = new ComboBox {Width = 200, DropDownStyle = ComboBoxStyle.DropDownList};
        private readonly Label labelMessage = new Label {AutoSize = true, ForeColor = Color.DarkRed};

        internal LogonDialog(ILogon aLogon)
        {
            Text = "Chromeleon Logon";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var wRoles = aLogon.AvailableRoles.ToList();
            comboBoxRole.Items.AddRange(wRoles.Select(r => (object) r.Name).ToArray());
            if (wRoles.Count > 0) comboBoxRole.SelectedIndex = 0;

            var buttonOk = new Button {Text = "OK"};
            var buttonCancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel};
            buttonOk.Click += (s, e) =>
            {
                try
                {
                    aLogon.DoSilentLogon(textBoxUser.Text, textBoxPassword.Text, wRoles.ElementAtOrDefault(comboBoxRole.SelectedIndex));
                    DialogResult = DialogResult.OK;
                }
                catch (UserManagementException ex)
                {
                    labelMessage.Text = ex.Message;
                }
            };
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            var wLayout = new TableLayoutPanel {ColumnCount = 2, AutoSize = true, Padding = new Padding(10)};
            wLayout.Controls.Add(new Label {Text = "User name:", AutoSize = true});
            wLayout.Controls.Add(textBoxUser);
            wLayout.Controls.Add(new Label {Text = "Password:", AutoSize = true});
            wLayout.Controls.Add(textBoxPassword);
            wLayout.Controls.Add(new Label {Text = "Role:", AutoSize = true});
            wLayout.Controls.Add(comboBoxRole);
            wLayout.Controls.Add(labelMessage);
            wLayout.SetColumnSpan(labelMessage, 2);
            wLayout.Controls.Add(buttonOk);
            wLayout.Controls.Add(buttonCancel);
            Controls.Add(wLayout);
        }
    }

    /// <summary>
    /// Shows the data vaults as a tree down to the injections; the items of the filtered kinds can be
    /// checked, and the checked ones are the selection.
    /// </summary>
    internal class ObjectPickerDialog : Form, IObjectPickerDialog
    {
        private readonly List<Type> Filters = new List<Type>();
        private readonly TreeView treeViewItems = new TreeView {Dock = DockStyle.Fill, CheckBoxes = true, Name = "treeViewItems"};
        private readonly Label labelFilters = new Label {Dock = DockStyle.Top, Height = 24};

        internal ObjectPickerDialog()
        {
            Text = "Select data";
            Size = new Size(420, 480);
            StartPosition = FormStartPosition.CenterScreen;

            var buttonOk = new Button {Text = "OK", DialogResult = DialogResult.OK};
            var buttonCancel = new Button {Text = "Cancel", DialogResult = DialogResult.Cancel};
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            var wButtons = new FlowLayoutPanel {Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft};
            wButtons.Controls.Add(buttonCancel);
            wButtons.Controls.Add(buttonOk);

            Controls.Add(treeViewItems);
            Controls.Add(labelFilters);
            Controls.Add(wButtons);
        }

        public void AddFilter(Type aItemType)
        {
            Filters.Add(aItemType);
        }

        public IEnumerable<Uri> SelectedUrls => Nodes(treeViewItems.Nodes).Where(n => n.Checked)
            .Select(n => (IDataItem) n.Tag).Where(IsSelectable).Select(i => i.Url).ToList();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            labelFilters.Text = "Check the " + string.Join(", ", Filters.Select(Kind)) + " items to select";
            treeViewItems.Nodes.Clear();
            foreach (var wVault in VaultStore.Vaults)
            {
                treeViewItems.Nodes.Add(Node(wVault));
            }
            treeViewItems.ExpandAll();
        }

        private bool IsSelectable(IDataItem aItem) => Filters.Any(f => f.IsInstanceOfType(aItem));

        private static string Kind(Type aType) => aType.Name.Substring(1).ToLowerInvariant();

        private TreeNode Node(IDataItem aItem)
        {
            var wKind = Filters.FirstOrDefault(f => f.IsInstanceOfType(aItem));
            var wNode = new TreeNode(aItem.Name + (wKind != null ? " (" + Kind(wKind) + ")" : "")) {Tag = aItem};
            if (aItem is IParentItem wParent && !(aItem is IInjection))
            {
                wNode.Nodes.AddRange(wParent.Children.Select(Node).ToArray());
            }
            return wNode;
        }

        private static IEnumerable<TreeNode> Nodes(TreeNodeCollection aNodes) =>
            aNodes.Cast<TreeNode>().SelectMany(n => new[] {n}.Concat(Nodes(n.Nodes)));
    }
}
