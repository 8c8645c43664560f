/*
 * Hosts the activity module and owns the active trial's video source, which the module reaches
 * through the VideoFileSource property. Experiment events drive the window through
 * OnApplicationEvent, always on the UI thread. A trial selection or relink loads that trial's
 * video, replacing the old source. Acquisition events enable or disable the frame bar. Progress
 * events open, update and close one progress dialog. Arriving frames move the frame bar and label,
 * and closing the window shuts the module before releasing the video.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.UI;
using Melbelor.ZAF.Text;
using Melbelor.ZAF.VideoSource;

namespace Melbelor.ZAF.Activity.UI
{
	/// <summary>
	/// The main window: hosts the activity module, holds the active trial's video with its frame bar, and shows the progress dialog
	/// </summary>
	public class NZCActUIMainWindow : Form, NZIBaseUIMainInterface
	{
		#region Private

		private NZCActUIModuleActivityMeasurements m_module;
		private TrackBar m_trackBarFrame = new TrackBar() { Dock = DockStyle.Fill, TickStyle = TickStyle.None, Enabled = false };
		private Label m_lblFrame = new Label() { Dock = DockStyle.Right, Width = 160, TextAlign = ContentAlignment.MiddleLeft };
		private NZCBaseUIDlgActionProgress m_dlgProgress;

		#endregion Private

		/// <summary>
		/// Creates the window for the experiment, with its module
		/// </summary>
		public NZCActUIMainWindow( NZCActSActivityExperiment experiment )
		{
			Experiment = experiment;
			Text = NZCTxtStrings.ApplicationName + " - " + experiment.FilePath;
			Size = new Size(1280, 900);
			StartPosition = FormStartPosition.CenterScreen;

			// the window hears of a trial's selection before the module, so that the video is loaded first
			Experiment.EventMediator.Subscribe(OnApplicationEvent);
			m_module = new NZCActUIModuleActivityMeasurements(this) { Dock = DockStyle.Fill };

			Panel panelFrameBar = new Panel() { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(10, 0, 10, 0) };
			panelFrameBar.Controls.AddRange(new Control[] { m_trackBarFrame, m_lblFrame });
			Controls.AddRange(new Control[] { m_module, panelFrameBar });
			// Scroll is raised only by the user, so setting Value when a frame arrives does not
			// seek again.
			m_trackBarFrame.Scroll += ( sender, e ) => VideoFileSource.MoveToFrame(m_trackBarFrame.Value);

			Shown += MainWindow_Shown;
			// The module closes first, while the video still exists; ReleaseVideo then announces
			// the release and disposes the source.
			FormClosed += ( sender, e ) => { m_module.OnModuleClose(); ReleaseVideo(); };
		}

		#region NZIBaseUIMainInterface

		/// <summary>The open experiment</summary>
		public NZCActSActivityExperiment Experiment { get; private set; }

		/// <summary>This window</summary>
		public Form MainForm
		{
			get { return this; }
		}

		/// <summary>The active trial's video; null when none is loaded</summary>
		public NZCVsrcSVideoFileSource VideoFileSource { get; private set; }

		/// <summary>True while an acquisition runs</summary>
		public bool IsAcquisitionStarted { get; set; }

		#endregion NZIBaseUIMainInterface

		private void MainWindow_Shown( object sender, EventArgs e )
		{
			m_module.OnModuleOpen();
			// Runs after the module has opened, so the module can react to the missing video
			// files.
			if ( Experiment.AreThereMediaFilesMissingForMeasurementType(MeasurementType.VideoAnalysis) )
				Experiment.EventMediator.Send(ApplicationEvent.MissingMediaFileLocationUpdated);
		}

		private void OnApplicationEvent( ApplicationEvent e, NZCBaseSEventHintBase hint )
		{
			if ( InvokeRequired )
			{
				// Invoke waits until the UI thread has handled the event, so a sender on another
				// thread blocks until then.
				Invoke(new ApplicationEventHandler(OnApplicationEvent), e, hint);
				return;
			}

			switch ( e )
			{
				case ApplicationEvent.ActivityTrialSelected:
				case ApplicationEvent.MediaFileRelinked:
					LoadActiveTrialVideo();
					break;

				case ApplicationEvent.ActionProgressAcquisitionModeChanged:
				case ApplicationEvent.ActionProgressMeasurementCalculated:
					// The bar stays usable only with a loaded video and no acquisition running.
					m_trackBarFrame.Enabled = VideoFileSource != null && !IsAcquisitionStarted;
					break;

				case ApplicationEvent.ActionProgressDialogOpened:
				case ApplicationEvent.ActionProgressDialogOpenedMultipleVideos:
					// The hint must carry a (caption, show Cancel) pair, or the cast throws.
					Tuple<string, bool> caption = ( (NZCBaseSEventHint<Tuple<string, bool>>)hint ).Data;
					m_dlgProgress = new NZCBaseUIDlgActionProgress(Experiment.EventMediator, caption.Item1, caption.Item2);
					m_dlgProgress.Show(this);
					// Refresh paints the dialog now, before the sender's long action continues.
					m_dlgProgress.Refresh();
					break;

				case ApplicationEvent.ActionProgressCaptionUpdated:
					// Updates are dropped while no dialog is open.
					m_dlgProgress?.SetCaption(( (NZCBaseSEventHint<string>)hint ).Data);
					break;

				case ApplicationEvent.ActionProgressProgressUpdated:
					m_dlgProgress?.SetProgress(( (NZCBaseSEventHint<int>)hint ).Data);
					break;

				case ApplicationEvent.ActionProgressDialogClosed:
					m_dlgProgress?.Close();
					m_dlgProgress = null;
					break;
			}
		}

		#region Video

		private void LoadActiveTrialVideo()
		{
			NZCActSActivityTrial trial = Experiment.ActiveActivityTrial;
			// The same file already loaded is kept, so the current frame is not reset to 0.
			if ( VideoFileSource != null && trial != null && VideoFileSource.VideoFilePath == trial.VideoFilePath )
				return;

			ReleaseVideo();
			// Without the media file or with a NaN frame rate, the trial stays without video and
			// the bar disabled.
			if ( trial != null && trial.MediaFilePresent && !double.IsNaN(trial.VideoFrameRate) )
			{
				VideoFileSource = new NZCVsrcSVideoFileSource(trial.VideoFilePath);
				VideoFileSource.FrameArrived += VideoFileSource_FrameArrived;
				// For example, 250 frames give a Maximum of 249; an empty video gives 0, not -1.
				m_trackBarFrame.Maximum = (int)Math.Max(0, VideoFileSource.DurationInFrames - 1);
				m_trackBarFrame.Value = 0;
				m_trackBarFrame.Enabled = !IsAcquisitionStarted;
				// Sent before frame 0 is requested, so handlers that subscribe to FrameArrived on
				// this event also get that frame.
				Experiment.EventMediator.Send(ApplicationEvent.VideoSourceObtained);
				VideoFileSource.MoveToFrame(0);
			}
		}

		private void ReleaseVideo()
		{
			if ( VideoFileSource != null )
			{
				// Sent before Dispose so listeners can let go of the source while it is still
				// valid.
				Experiment.EventMediator.Send(ApplicationEvent.VideoSourceAboutToBeReleased);
				VideoFileSource.Dispose();
				VideoFileSource = null;
				m_trackBarFrame.Enabled = false;
				m_lblFrame.Text = string.Empty;
			}
		}

		private void VideoFileSource_FrameArrived( FrameEventArgs e )
		{
			// frames also arrive on the acquisition's thread, which holds the source meanwhile: never wait for the UI here
			string strFrame = NZCTxtStrings.Frame + NZCTxtStrings.Space + e.FrameNumber + "  " + NZCBaseUIUtils.ConvertFrameNumberToTimeStampString(e.FrameNumber, VideoFileSource.FrameRate);
			BeginInvoke(new Action(() =>
			{
				// Frame numbers past the bar's end are capped, e.g. frame 260 with Maximum 249
				// shows 249.
				m_trackBarFrame.Value = (int)Math.Min(e.FrameNumber, m_trackBarFrame.Maximum);
				m_lblFrame.Text = strFrame;
			}));
		}

		#endregion Video
	}
}
