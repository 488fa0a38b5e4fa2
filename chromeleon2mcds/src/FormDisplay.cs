using System;
using System.Windows.Forms;

namespace chromeleon2mcds
{
	/// <summary>
	/// Progress window of an interactive export: releases the run once it is shown, shows the run's
	/// messages as they come from the worker thread and, at the end, its return code.
	/// </summary>
	public partial class FormDisplay : Form
	{
		/// <summary>
		/// The window last created; kept after it closes, when the messages sent to it are ignored.
		/// </summary>
		internal static FormDisplay Instance { get; private set; }

		internal int ReturnCode { get; private set; }

		private bool IsFinished;

		internal FormDisplay()
		{
			InitializeComponent();
			Instance = this;

			checkBoxAutomaticallyClose.Checked = WindowsRegistry.GetValue(WindowsRegistry.cKeyAutomaticallyClose, "") == true.ToString();
		}

		internal void AppendText(string aText)
		{
			RunOnWindow(() => textBoxOutput.AppendText(aText.Replace("\n", Environment.NewLine)));
		}

		internal void ReplaceLastLine(string aText)
		{
			RunOnWindow(() =>
			{
				var wText = textBoxOutput.Text;
				textBoxOutput.Text = wText.Substring(0, wText.LastIndexOf('\n') + 1) + aText;
				textBoxOutput.SelectionStart = textBoxOutput.TextLength;
				textBoxOutput.ScrollToCaret();
			});
		}

		/// <summary>
		/// Called when the run has ended: shows its code, lets the window close, and closes it when
		/// "close automatically" is checked.
		/// </summary>
		internal void Finished(int aReturnCode)
		{
			ReturnCode = aReturnCode;
			RunOnWindow(() =>
			{
				IsFinished = true;
				labelStatus.Text = "Finished, return code " + aReturnCode;
				buttonClose.Enabled = true;
				if (checkBoxAutomaticallyClose.Checked)
				{
					Close();
				}
			});
		}

		/// <summary>
		/// Runs the action on the window's thread; does nothing once the window is disposed.
		/// </summary>
		private void RunOnWindow(Action aAction)
		{
			try
			{
				if (IsDisposed)
				{
					return;
				}
				if (InvokeRequired)
				{
					BeginInvoke((Action)(() => { if (!IsDisposed) aAction(); }));
				}
				else
				{
					aAction();
				}
			}
			catch (ObjectDisposedException) { }
			catch (InvalidOperationException) { }
		}

		#region Event handler
		private void FormDisplay_Shown(object sender, EventArgs e)
		{
			// The run waits for the window before it starts writing to it.
			TChromeleonInstance.ProgressWindowShown.Set();
		}

		private void FormDisplay_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!IsFinished && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
			}
		}

		private void checkBoxAutomaticallyClose_CheckedChanged(object sender, EventArgs e)
		{
			WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAutomaticallyClose, checkBoxAutomaticallyClose.Checked.ToString());
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion
	}
}
