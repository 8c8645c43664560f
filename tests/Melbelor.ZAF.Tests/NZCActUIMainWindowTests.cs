/*
 * Drives the activity main window the way a user would, on two generated videos in a temporary
 * folder, with a Treatment variable whose values are Control and Drug. Tests click buttons, call
 * grid handlers and module methods, then check the experiment and the grids. Work that completes
 * through the message loop is waited for with Pump, which calls Application.DoEvents until a
 * condition holds or 20 seconds pass. Modal dialogs are answered by Answer, whose timer must be
 * armed before the action that opens the dialog, because ShowDialog blocks until the dialog
 * closes. Test parallelization is off for the assembly, so no other test's forms appear in
 * Application.OpenForms while these tests search it.
 */
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Activity.UI;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.UI;
using Melbelor.ZAF.VariableList.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melbelor.ZAF.Tests
{
	/// <summary>
	/// Runs what a user does through the main window and its module, on two videos of three embryos (rings), one of which moves
	/// </summary>
	public class NZCActUIMainWindowTests : IDisposable
	{
		/// <summary>
		/// An ffmpeg geq brightness expression. It draws three dark rings centred at (80, 120),
		/// (240, 80) and (220, 190), with radii 40, 40 and 35, on a grey background, plus a darker
		/// dot of radius 10 that swings with time inside the first ring, so only that ring shows
		/// movement.
		/// </summary>
		private const string m_strRings = "if(lt(abs(hypot(X-80,Y-120)-40),4)+lt(abs(hypot(X-240,Y-80)-40),4)+lt(abs(hypot(X-220,Y-190)-35),4),40,if(lt(hypot(X-80-20*sin(T*6),Y-120),10),30,176))";
		private string m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private NZCActSActivityExperiment m_experiment;
		private NZCActUIMainWindow m_window;
		private NZCActUIModuleActivityMeasurements m_module;

		public NZCActUIMainWindowTests()
		{
			Directory.CreateDirectory(m_strFolder);
			m_experiment = new NZCActSActivityExperiment() { FilePath = Path.Combine(m_strFolder, "e.xml") };
			m_experiment.Variables.Add(new NZCVlstSVariable() { ID = 1, Name = "Treatment", PredefinedValueStrings = { "Control", "Drug" }, MeasurementTypes = { MeasurementType.VideoAnalysis } });
			foreach ( string strVideo in new[] { "a.avi", "b.avi" } )
			{
				// Each video is 3 seconds at 10 fps, which is 30 grey frames of 320 by 240 encoded
				// losslessly with ffv1.
				Process.Start(new ProcessStartInfo("ffmpeg", "-v error -nostdin -f lavfi -i \"color=c=gray:s=320x240:r=10:d=3,format=gray,geq=lum='" + m_strRings +
					"'\" -c:v ffv1 " + Path.Combine(m_strFolder, strVideo)) { UseShellExecute = false }).WaitForExit();
				m_experiment.AddActivityTrial(Path.Combine(m_strFolder, strVideo));
			}
			m_window = new NZCActUIMainWindow(m_experiment);
			// Single throws unless the window holds exactly one activity measurements module,
			// which every Find searches.
			m_module = m_window.Controls.OfType<NZCActUIModuleActivityMeasurements>().Single();
			m_window.Show();
			// The window opens with the first trial active; the constructor waits until its video
			// shows an image.
			WaitForFrame();
		}

		private void WaitForFrame()
		{
			Pump(() => Find<NZCBaseUICtrlVideoShapeDefinition>("ctrlVideoShapeDefinition").GetImageClone() != null);
		}

		public void Dispose()
		{
			m_window.Close();
			Directory.Delete(m_strFolder, true);
		}

		private static void Pump( Func<bool> done )
		{
			// DoEvents lets the window handle queued messages and timers while the test thread
			// waits; the final assert fails the test if the 20 seconds ran out first.
			for ( DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; )
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			Assert.True(done());
		}

		private T Find<T>( string strName ) where T : Control
		{
			// Searches the module's whole control tree by name; Single fails unless exactly one
			// control has that name.
			return (T)m_module.Controls.Find(strName, true).Single();
		}

		private static IEnumerable<Control> AllControls( Control parent )
		{
			// Yields every descendant, each one before its own children.
			return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
		}

		/// <summary>
		/// Answers the next modal dialog or message box once it shows; the function returned tells whether it showed
		/// </summary>
		private Func<bool> Answer( DialogResult result, Action<Form> fill = null )
		{
			bool bShown = false;
			Timer timer = new Timer() { Interval = 50 };
			// The timer ticks inside the modal loop of ShowDialog, so it finds the dialog while
			// the code that opened it is still waiting.
			timer.Tick += ( sender, e ) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				if ( form != null )
				{
					// Stopped first, so that a later dialog is not answered by the same timer.
					timer.Stop();
					bShown = true;
					fill?.Invoke(form);
					// Setting DialogResult on a modal form closes it and makes ShowDialog return
					// this result. fill runs first, so the values it sets are in place when the
					// dialog closes.
					form.DialogResult = result;
				}
			};
			timer.Start();
			return () => bShown;
		}

		private void DetectEmbryos()
		{
			// Sets the detection dialog's first combo box to index 1; the tests expect every
			// detected subject to hold Drug afterwards, the second Treatment value.
			Answer(DialogResult.OK, form => AllControls(form).OfType<ComboBox>().First().SelectedIndex = 1);
			Find<Button>("btnDetectEmbryos").PerformClick();
		}

		private DataGridView MeasurementsGrid
		{
			get { return Find<DataGridView>("measurementsDataGridView"); }
		}

		private NZCActSActivityMeasurement ClickMeasurementCell( int iRow, string strColumn )
		{
			// Calls the grid's protected OnCellClick through reflection, which raises CellClick
			// for that cell without a real mouse click.
			typeof(DataGridView).GetMethod("OnCellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(MeasurementsGrid, new object[] { new DataGridViewCellEventArgs(MeasurementsGrid.Columns[ strColumn ].Index, iRow) });
			// Each grid row carries its measurement in Tag.
			return (NZCActSActivityMeasurement)MeasurementsGrid.Rows[ iRow ].Tag;
		}

		[Fact]
		public void ShowsBothTrialsWithTheFirstActiveAndItsVideoLoaded()
		{
			DataGridView grid = Find<DataGridView>("trialsDataGridView");
			// Video cells show file names only, and the selection column marks the active trial.
			Assert.Equal(new[] { "a.avi", "b.avi" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[ "VideoFileColumn" ].Value));
			Assert.Equal(new object[] { true, false }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[ "SelectionColumn" ].Value));
			Assert.Equal(m_experiment.ActivityTrials[ 0 ].VideoFilePath, m_window.VideoFileSource.VideoFilePath);

			Find<Button>("btnNextTrial").PerformClick();
			Assert.Equal(m_experiment.ActivityTrials[ 1 ].VideoFilePath, m_window.VideoFileSource.VideoFilePath);
		}

		[Fact]
		public void DetectedEmbryosBecomeSubjectsWithEllipsesInTheGrid()
		{
			DetectEmbryos();
			NZCActSActivityTrial trial = m_experiment.ActiveActivityTrial;
			Assert.Equal(3, trial.Subjects.Count);
			// The row count for each subject's single measurement, times 3, equals 3 only when
			// each measurement has exactly one row.
			Assert.Equal(new[] { 3, 3, 3 }, trial.Subjects.Select(s => MeasurementsGrid.Rows.Cast<DataGridViewRow>().Count(r => r.Tag == s.Measurements.Single()) * 3));
			Assert.All(trial.Subjects, s => Assert.Equal("Drug", s.GetVariableValue(1)));
			Assert.Equal("Drug", MeasurementsGrid.Rows[ 0 ].Cells[ "TreatmentColumn" ].Value);
		}

		[Fact]
		public void StopBeforeStartIsRefusedAndAValidStartIsTaken()
		{
			DetectEmbryos();
			// Clicking Stop takes the current frame, which here would come before the start. A
			// message shows and the stop stays 29, the last of the video's 30 frames.
			Func<bool> messageShown = Answer(DialogResult.OK);
			NZCActSActivityMeasurement measurement = ClickMeasurementCell(0, "StopColumn");
			Assert.True(messageShown());
			Assert.Equal(29, measurement.StopFrame);

			m_window.VideoFileSource.MoveToFrame(5);
			ClickMeasurementCell(0, "StartColumn");
			Assert.Equal(5, measurement.StartFrame);
			// Frame 5 at 10 fps is 0.5 seconds, shown as hours, minutes, seconds and hundredths.
			Assert.Equal("0:00:00.50", MeasurementsGrid.Rows[ 0 ].Cells[ "StartColumn" ].Value);
		}

		[Fact]
		public void AcquiringTheActiveTrialShowsResults()
		{
			DetectEmbryos();
			Find<Button>("btnAcquire").PerformClick();
			Pump(() => !m_window.IsAcquisitionStarted);
			Assert.Equal(AcquisitionStatus.AcquisitionCompleted, m_experiment.ActiveActivityTrial.AcquisitionStatus);
			Assert.Equal(Text.NZCTxtStrings.AcquisitionStatusAcquired, MeasurementsGrid.Rows[ 0 ].Cells[ "StatusColumn" ].Value);
			// Sorted by the left edge of their shapes, the ring at x 80 with the moving dot comes
			// first; only it should have a burst count above zero.
			Assert.Equal(new[] { true, false, false }, MeasurementsGrid.Rows.Cast<DataGridViewRow>().OrderBy(r => ( (NZCActSActivityMeasurement)r.Tag ).ShapeBounds.X)
				.Select(r => int.Parse((string)r.Cells[ "BCColumn" ].Value) > 0));
			Assert.Equal(Text.NZCTxtStrings.AcquisitionStatusAcquired, Find<DataGridView>("trialsDataGridView").Rows[ 0 ].Cells[ "StatusColumn" ].Value);
		}

		[Fact]
		public void CancellingAcquireAllLeavesTheTrialsNotYetAcquired()
		{
			DetectEmbryos();
			Find<Button>("btnNextTrial").PerformClick();
			WaitForFrame();
			DetectEmbryos();
			Find<Button>("btnAcquireAll").PerformClick();
			// Single fails unless the progress dialog is already open when the Acquire All click
			// returns; its only button cancels the run.
			AllControls(Application.OpenForms.OfType<NZCBaseUIDlgActionProgress>().Single()).OfType<Button>().Single().PerformClick();
			Pump(() => !m_window.IsAcquisitionStarted && !Application.OpenForms.OfType<NZCBaseUIDlgActionProgress>().Any());
			DateTime end = DateTime.Now.AddSeconds(3);
			// Pumping for three more seconds lets any queued messages run before the checks.
			Pump(() => DateTime.Now > end);
			Assert.False(m_window.IsAcquisitionStarted);
			Assert.Equal(AcquisitionStatus.NotAcquired, m_experiment.ActivityTrials[ 1 ].AcquisitionStatus);
		}

		[Fact]
		public void ActivitySettingsOpenWithoutAcquiredMeasurementsAndWithoutTheVideo()
		{
			DetectEmbryos();
			NZCActSActivityTrial trial = m_experiment.ActiveActivityTrial;
			// Building and disposing the dialog before any measurement is acquired must not fail.
			new NZCActUIDlgActivitySettings(m_window, trial).Dispose();

			Find<Button>("btnAcquire").PerformClick();
			Pump(() => !m_window.IsAcquisitionStarted);
			// With the file moved away, switching to the next trial and back makes the window
			// reload the trial, which leaves it without a video source.
			File.Move(trial.VideoFilePath, Path.Combine(m_strFolder, "gone.avi"));
			Find<Button>("btnNextTrial").PerformClick();
			m_experiment.SelectActiveActivityTrial(trial);
			Assert.Null(m_window.VideoFileSource);
			using ( NZCActUIDlgActivitySettings dlg = new NZCActUIDlgActivitySettings(m_window, trial) )
			{
				Assert.Equal(3, AllControls(dlg).OfType<ComboBox>().Single().Items.Count);
				// Armed before ShowDialog, which blocks until the timer cancels the dialog.
				Answer(DialogResult.Cancel);
				dlg.ShowDialog();
			}
		}

		[Fact]
		public void DeletingTheSelectedMeasurementRemovesItAfterConfirmation()
		{
			DetectEmbryos();
			NZCActSActivityMeasurement measurement = (NZCActSActivityMeasurement)MeasurementsGrid.Rows[ 1 ].Tag;
			MeasurementsGrid.ClearSelection();
			MeasurementsGrid.Rows[ 1 ].Selected = true;
			Answer(DialogResult.No);
			// Answering No to the confirmation keeps all three rows.
			m_module.DeleteSelectedMeasurements();
			Assert.Equal(3, MeasurementsGrid.Rows.Count);

			MeasurementsGrid.Rows[ 1 ].Selected = true;
			Answer(DialogResult.Yes);
			// Answering Yes removes the measurement from its subject and its row from the grid.
			m_module.DeleteSelectedMeasurements();
			Assert.DoesNotContain(measurement, measurement.Subject.Measurements);
			Assert.DoesNotContain(measurement, MeasurementsGrid.Rows.Cast<DataGridViewRow>().Select(r => r.Tag));
		}

		[Fact]
		public void VariableValueSetThroughTheSelectionReachesSubjectAndGrids()
		{
			DetectEmbryos();
			MeasurementsGrid.ClearSelection();
			MeasurementsGrid.Rows[ 2 ].Selected = true;
			// Only the subject of the selected row changes; the others keep Drug.
			m_module.SetVariableValueForSelectedSubjects(1, "Control");
			Assert.Equal("Control", ( (NZCActSActivityMeasurement)MeasurementsGrid.Rows[ 2 ].Tag ).Subject.GetVariableValue(1));
			Assert.Equal("Control", MeasurementsGrid.Rows[ 2 ].Cells[ "TreatmentColumn" ].Value);
			// The trial row lists its subjects' values, each one once: Drug, Drug and Control give
			// "Drug, Control".
			Assert.Equal("Drug, Control", Find<DataGridView>("trialsDataGridView").Rows[ 0 ].Cells[ "TreatmentColumn" ].Value);
		}

		[Fact]
		public void RelinkingClearsTheMissingColourOfTheRelinkedVideoCell()
		{
			string strMoved = Path.Combine(m_strFolder, "moved");
			Directory.CreateDirectory(strMoved);
			// b.avi is moved into a subfolder, so the second trial's video is missing.
			File.Move(Path.Combine(m_strFolder, "b.avi"), Path.Combine(strMoved, "b.avi"));
			m_module.SetVariableValueForSelectedSubjects(1, "Control"); // refills the trials grid
			DataGridView grid = Find<DataGridView>("trialsDataGridView");
			Assert.Equal(NZCBaseUIColors.MediaFileMissing, grid.Rows[ 1 ].Cells[ "VideoFileColumn" ].Style.BackColor);
			// Relinking to the subfolder finds b.avi there; the same grid's cell loses the missing
			// colour without the test refilling it.
			m_experiment.UpdateMediaLocationForMeasurementType(MeasurementType.VideoAnalysis, strMoved);
			Assert.NotEqual(NZCBaseUIColors.MediaFileMissing, grid.Rows[ 1 ].Cells[ "VideoFileColumn" ].Style.BackColor);
		}
	}
}
