using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace openlab2mcds
{
    /// <summary>
    /// The window of an interactive run: logs on, lets FormSelection choose what to export, runs
    /// the export on a worker thread while the log shows its progress, then shows the return code.
    /// </summary>
    public partial class FormMain : Form
    {
        internal static FormMain Instance { get; private set; }

        internal TOptions Options { get; private set; }

        /// <summary>
        /// 1 (canceled) until an export has run.
        /// </summary>
        internal int ReturnCode { get; private set; }

        private bool IsExporting;

        internal FormMain(TOptions aOptions)
        {
            InitializeComponent();

            Instance = this;
            Options = aOptions;
            ReturnCode = 1;

            textBoxUser.Text = !string.IsNullOrEmpty(Options.UserName) ? Options.UserName : WindowsRegistry.GetValue(WindowsRegistry.cKeyLastUserName, "");
            checkBoxAutomaticallyClose.Checked = WindowsRegistry.GetValue(WindowsRegistry.cKeyAutomaticallyClose, "") == true.ToString();

            TLogger.HeaderInfo(true);
        }

        /// <summary>
        /// Safe from any thread: a worker's text is handed to the UI thread.
        /// </summary>
        internal void AppendText(string aText)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(AppendText), aText);
                return;
            }
            textBoxLog.AppendText(aText.Replace("\n", Environment.NewLine));
        }

        /// <summary>
        /// Replaces the text after the last line break, for progress lines.
        /// </summary>
        internal void ReplaceLastLine(string aText)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(ReplaceLastLine), aText);
                return;
            }
            string text = textBoxLog.Text;
            textBoxLog.Text = text.Substring(0, text.LastIndexOf('\n') + 1) + aText;
            textBoxLog.SelectionStart = textBoxLog.TextLength;
            textBoxLog.ScrollToCaret();
        }

        private async void buttonLogin_Click(object sender, EventArgs e)
        {
            string password = Utils_Crypt.EncryptString(textBoxPassword.Text);
            TOpenlabInstance instance = new TOpenlabInstance(textBoxUser.Text, password);
            bool isLogged = false;
            string errorMessage = "";
            try
            {
                isLogged = instance.Login();
                errorMessage = instance.LoginErrorMessage;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            if (!isLogged)
            {
                AppendText($"\n [X] Login failed: {errorMessage}\n\n");
                return;
            }

            Options.UserTicket = instance.GetUserTicket();
            Options.UserName = textBoxUser.Text;
            Options.Password = password;
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastUserName, textBoxUser.Text);
            panelLogin.Enabled = false;
            AppendText($"Logged on as {Options.UserName}\n");

            using (FormSelection formSelection = new FormSelection(Options))
            {
                if (formSelection.ShowDialog(this) != DialogResult.OK)
                {
                    Close();
                    return;
                }
            }

            IsExporting = true;
            buttonClose.Enabled = false;
            // Run blocks until the export ends, so it must not run on the UI thread.
            ReturnCode = await Task.Run(() => new TOpenlabInstance(Options).Run());
            IsExporting = false;
            AppendText($"\nReturn code: {ReturnCode}\n");
            buttonClose.Enabled = true;

            if (checkBoxAutomaticallyClose.Checked)
                Close();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void checkBoxAutomaticallyClose_CheckedChanged(object sender, EventArgs e)
        {
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAutomaticallyClose, checkBoxAutomaticallyClose.Checked.ToString());
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = IsExporting;
        }
    }
}
