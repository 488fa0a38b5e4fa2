using System;
using System.Windows.Forms;

namespace empower2mcds
{
    /// <summary>
    /// Window of an interactive run: runs the export when shown (TEmpowerInstance opens FormSelection), shows the
    /// log while it runs, then the return code.
    /// </summary>
    public partial class FormMain : Form
    {
        internal static FormMain Instance { get; private set; }

        internal int ReturnCode { get; private set; }

        private readonly TOptions Options;

        internal FormMain(TOptions aOptions)
        {
            InitializeComponent();

            Options = aOptions;
            Instance = this;
            ReturnCode = 0;

            // Stored as bool.ToString(), as the other flags.
            cbAutomaticallyClose.Checked = WindowsRegistry.GetValue(WindowsRegistry.cKeyAutomaticallyClose, "") == true.ToString();
        }

        internal void AppendText(string aText)
        {
            textBoxLog.AppendText(aText.Replace("\n", Environment.NewLine));
            // The export runs on this thread, so the log is painted as it grows.
            textBoxLog.Refresh();
        }

        /// <summary>
        /// Replaces the text after the last line break (a progress line).
        /// </summary>
        internal void ReplaceLastLine(string aText)
        {
            string text = textBoxLog.Text;
            textBoxLog.Text = text.Substring(0, text.LastIndexOf('\n') + 1) + aText;
            textBoxLog.SelectionStart = textBoxLog.TextLength;
            textBoxLog.ScrollToCaret();
            textBoxLog.Refresh();
        }

        #region Event handler
        private void FormMain_Shown(object sender, EventArgs e)
        {
            TLogger.HeaderInfo(true);

            ReturnCode = new TEmpowerInstance(Options).Run();

            labelReturnCode.Text = "Return code: " + ReturnCode;
            buttonClose.Enabled = true;
            if (cbAutomaticallyClose.Checked)
            {
                Close();
            }
        }

        private void cbAutomaticallyClose_CheckedChanged(object sender, EventArgs e)
        {
            WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAutomaticallyClose, cbAutomaticallyClose.Checked.ToString());
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            Instance = null;
        }
        #endregion
    }
}
