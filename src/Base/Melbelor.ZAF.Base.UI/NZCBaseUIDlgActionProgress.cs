using System;
using System.Windows.Forms;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Text;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// Shows the progress of a long action; its Cancel sends ActionProgressDialogCancelled
	/// </summary>
	public class NZCBaseUIDlgActionProgress : Form
	{
		private Label m_lblCaption = new Label() { AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(0, 0, 0, 8) };
		private ProgressBar m_progressBar = new ProgressBar() { Dock = DockStyle.Top, Style = ProgressBarStyle.Marquee };
		private Button m_btnCancel = new Button() { Text = NZCTxtStrings.Cancel, Dock = DockStyle.Bottom };

		/// <summary>
		/// Creates the dialog; bCancel shows its Cancel button
		/// </summary>
		public NZCBaseUIDlgActionProgress( NZCBaseSEventMediator eventMediator, string strCaption, bool bCancel )
		{
			Text = NZCTxtStrings.ApplicationName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = false;
			ShowInTaskbar = false;
			ClientSize = new System.Drawing.Size(360, 100);
			Padding = new Padding(12);
			Controls.AddRange(new Control[] { m_progressBar, m_lblCaption, m_btnCancel });
			m_lblCaption.Text = strCaption;
			m_btnCancel.Visible = bCancel;
			m_btnCancel.Click += ( sender, e ) => eventMediator.Send(ApplicationEvent.ActionProgressDialogCancelled);
		}

		/// <summary>
		/// Sets the text above the bar
		/// </summary>
		public void SetCaption( string strCaption )
		{
			m_lblCaption.Text = strCaption;
		}

		/// <summary>
		/// Shows the progress in percent
		/// </summary>
		public void SetProgress( int iPercent )
		{
			m_progressBar.Style = ProgressBarStyle.Continuous;
			m_progressBar.Value = Math.Min(100, iPercent);
		}
	}
}
