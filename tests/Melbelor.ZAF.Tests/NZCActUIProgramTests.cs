/*
 * Runs the program's entry point with and without an experiment file and checks the messages it
 * shows, whether Relink Videos is offered, and what it saves on close. Run arms a WinForms timer
 * that ticks inside Program.Main's message loop. The timer answers any modal dialog with OK. Once
 * the main window is visible, it records the relink button's visibility and closes the window so
 * that Main can return.
 */
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Activity.UI;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Melbelor.ZAF.Tests
{
	public class NZCActUIProgramTests : IDisposable
	{
		private string m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public NZCActUIProgramTests()
		{
			Directory.CreateDirectory(m_strFolder);
		}

		public void Dispose()
		{
			Directory.Delete(m_strFolder, true);
		}

		/// <summary>
		/// Runs the program with the arguments, answers its message boxes with OK and closes its window once shown; tells whether a message showed and Relink Videos did
		/// </summary>
		private Tuple<bool, bool> Run( params string[] args )
		{
			bool bWarned = false, bRelinkShown = false;
			Timer timer = new Timer() { Interval = 100 };
			timer.Tick += ( sender, e ) =>
			{
				Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				NZCActUIMainWindow window = Application.OpenForms.OfType<NZCActUIMainWindow>().FirstOrDefault();
				if ( modal != null )
				{
					bWarned = true;
					modal.DialogResult = DialogResult.OK;
				}
				else if ( window != null && window.Visible )
				{
					timer.Stop();
					// Pending messages run before Visible is read, so the recorded button state is
					// the one after the window has shown.
					Application.DoEvents();
					bRelinkShown = window.Controls.Find("btnUpdateVideoLocation", true).Single().Visible;
					window.Close();
				}
			};
			timer.Start();
			Program.Main(args);
			timer.Stop();
			return new Tuple<bool, bool>(bWarned, bRelinkShown);
		}

		[Fact]
		public void StartCreatesOrOpensTheExperimentWarnsOfMissingVideosAndSavesOnClose()
		{
			// With no arguments, a message shows and the relink button does not.
			Assert.Equal(new Tuple<bool, bool>(true, false), Run());
			string strFile = Path.Combine(m_strFolder, "e.xml");
			// A path to a file that does not exist yet opens without a message, and closing the
			// window saves the experiment there, as the Open below shows.
			Assert.Equal(new Tuple<bool, bool>(false, false), Run(strFile));
			NZCActSActivityExperiment experiment = NZCActSActivityExperiment.Open(strFile);
			Assert.Empty(experiment.ActivityTrials);

			experiment.AddActivityTrial(Path.Combine(m_strFolder, "gone.avi"));
			experiment.Save();
			// A trial whose video is missing brings both the warning and the relink button.
			Assert.Equal(new Tuple<bool, bool>(true, true), Run(strFile));
			Assert.Equal(1, NZCActSActivityExperiment.Open(strFile).ActiveActivityTrialID);
		}
	}
}
