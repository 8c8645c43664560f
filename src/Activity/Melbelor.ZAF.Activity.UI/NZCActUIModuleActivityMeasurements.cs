/*
 * Drives a screen where the user lists trial videos, marks regions on a video frame as
 * measurements of subjects, and runs activity acquisition over one or several trials. Shapes drawn
 * or detected on the frame control become measurements of subjects in the active trial, and the
 * shapes are rebuilt from those measurements whenever the trial or its measurements change.
 * Acquisition queues trials and hands each trial's pending measurements to a processor, whose
 * Finished event advances the queue until it is empty or cancelled; post-processing then
 * re-enables the controls. Application events from the event mediator are marshalled onto the UI
 * thread before they refresh buttons and shapes.
 */
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Base.UI;
using Melbelor.ZAF.Base.UI.DataClasses_1;
using Melbelor.ZAF.Activity.Service;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.ImageProcessing;
using Melbelor.ZAF.VariableList.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Melbelor.ZAF.VariableList.UI;
using Melbelor.ZAF.Text;

namespace Melbelor.ZAF.Activity.UI
{

	/// <summary>
	/// Defines the activity measurements module UI
	/// </summary>
	public class NZCActUIModuleActivityMeasurements : NZCBaseUIModuleBase
	{

		#region Private

		/// <summary>
		/// Wraps the trials grid together with the Add and Remove Videos buttons; it is built in
		/// the constructor and unsubscribed from the event mediator when the module closes.
		/// </summary>
		private NZCActUIGridControllerTrials m_trialsGridController;
		/// <summary>
		/// Wraps the measurements grid; it receives this module as well as the main interface.
		/// </summary>
		private NZCActUIGridControllerMeasurements m_measurementsGridController;

		/// <summary>
		/// Used to process measurements to see if a detected peak takes place during a pre-defined 'Activity' shape
		/// </summary>
		private NZCActSActivityMeasurementProcessor m_processor;

		/// <summary>
		/// Used when acquisition on multiple trials is started; stores the trials to be processed
		/// </summary>
		private Queue<NZCActSActivityTrial> m_qTrialsToBeProcessed;

		/// <summary>
		/// Used to be able to analyze trials at end of Acquire All process
		/// </summary>
		private List<NZCActSActivityTrial> m_lstTrialsToBeProcessed;

		/// <summary>
		/// Number of videos being processed
		/// </summary>
		private int m_iTrialsToBeProcessed;

		/// <summary>
		/// Number of videos processed so far; this value is used to update the overall progress bar
		/// </summary>
		private int m_iProcessedTrials;

		/// <summary>
		/// Stores created shape temporarily before associating it with a subject
		/// </summary>
		private NZCBaseSShapeBase m_shapeCreated;

		/// <summary>
		/// The subjects menu shown for the last shape created, disposed when the next one is shown
		/// </summary>
		private ContextMenuStrip m_subjectsContextMenu;

		/// <summary>
		/// Delegate for ProcessorFinished event handler
		/// </summary>
		private delegate void ProcessorFinishedCallback();

		#endregion Private

		#region Designer Fields

		/// <summary>
		/// Container that owns the tooltip; Dispose releases it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label moduleTitleLabel;
		private Nevron.UI.WinForm.Controls.NLineControl nLineControl1;
		private NZCBaseUICtrlSplitContainer splitContainer1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnRemoveVideos;
		private System.Windows.Forms.Button btnAddVideos;
		private System.Windows.Forms.DataGridView trialsDataGridView;
		private System.Windows.Forms.DataGridView measurementsDataGridView;
		private System.Windows.Forms.Button btnActivitySettings;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Button btnDetectEmbryos;
		private System.Windows.Forms.Button btnAcquireAll;
		private System.Windows.Forms.Button btnAcquire;
		private System.Windows.Forms.Button btnNextTrial;
		private System.Windows.Forms.ToolTip toolTip;
		private NZCBaseUICtrlSplitContainer splitContainer2;
		private NZCBaseUICtrlVideoShapeDefinition ctrlVideoShapeDefinition;
		/// <summary>
		/// Starts hidden and is shown only while some video analysis video is missing.
		/// </summary>
		private System.Windows.Forms.Button btnUpdateVideoLocation;

		#endregion Designer Fields

		/// <summary>
		/// Creates the module: its grids, its processor and its handlers of the shape control's events
		/// </summary>
		/// <param name="mainInterface">the main window's services</param>
		public NZCActUIModuleActivityMeasurements( NZIBaseUIMainInterface mainInterface ) : base(mainInterface)
		{
			// Must run first, because the grid controllers and the shape control handlers below
			// use controls created here.
			InitializeComponent();

			// The Add and Remove Videos buttons are handed to the trials grid controller; no click
			// handler for them is wired in this class.
			m_trialsGridController = new NZCActUIGridControllerTrials(trialsDataGridView, btnAddVideos, btnRemoveVideos, mainInterface);
			m_measurementsGridController = new NZCActUIGridControllerMeasurements(measurementsDataGridView, mainInterface, this);

			m_processor = new NZCActSActivityMeasurementProcessor();
			// Finished can arrive off the UI thread, which is why OnProcessorFinished checks
			// InvokeRequired before touching controls.
			m_processor.Finished += m_processor_Finished;
			m_qTrialsToBeProcessed = new Queue<NZCActSActivityTrial>();
			m_lstTrialsToBeProcessed = new List<NZCActSActivityTrial>();

			// The shape control takes its drawing colour from the experiment settings, and
			// ShapeColorSelected writes a new choice back to them.
			ctrlVideoShapeDefinition.ShapeColor = Experiment.ActivitySettings.ShapeColor;
			// ShapeCreated and ShapeDuplicated attach new shapes to subjects, ShapeModified pushes
			// edits into measurements, and IsShapeVisible limits each shape to its measurement's
			// frame range.
			ctrlVideoShapeDefinition.ShapeCreated += ctrlVideoShapeDefinition_ShapeCreated;
			ctrlVideoShapeDefinition.ShapeModified += ctrlVideoShapeDefinition_ShapeModified;
			ctrlVideoShapeDefinition.ShapeDuplicated += ctrlVideoShapeDefinition_ShapeDuplicated;
			ctrlVideoShapeDefinition.IsShapeVisible += ctrlVideoShapeDefinition_IsShapeVisible;
			ctrlVideoShapeDefinition.ShapeColorSelected += ctrlVideoShapeDefinition_ShapeColorSelected;
		}

		/// <summary>
		/// Called when this module is opened
		/// </summary>
		public override void OnModuleOpen()
		{
			// Sizes the lower pane from the current main form height each time the module opens.
			InitializeSplitter();

			// add default activity shape
			int iTBIndex = ctrlVideoShapeDefinition.AddToolStripButton(ShapeType.Ellipse, NZCTxtStrings.Chorion, true);
			// Makes the ellipse tool just added the current drawing tool.
			ctrlVideoShapeDefinition.SelectedToolStripButtonIndex = iTBIndex;

			// make sure no rows are selected - the Select action on active trial should select first row
			trialsDataGridView.ClearSelection();

			// if there is no active trial, make first trial active
			if ( !Experiment.HasActiveActivityTrial )
			{
				// With an empty trial list nothing is selected, and the buttons that need an
				// active trial stay disabled.
				if ( Experiment.ActivityTrials.Count > 0 )
				{
					Experiment.SelectActiveActivityTrial(Experiment.ActivityTrials[ 0 ]);
				}
			}
			else
			{
				// An already active trial is selected again, so the same selection steps run for
				// it as for a newly chosen trial.
				Experiment.SelectActiveActivityTrial(Experiment.ActiveActivityTrial);
			}

			// Runs after selection so that the button states reflect the active trial.
			UpdateButtonStates();

			trialsDataGridView.Refresh();

			// Set focus to Add Videos button
			btnAddVideos.Focus();

			// If there are missing video files, instruct the User to download the missing files
			if ( Experiment.AreThereMediaFilesMissingForMeasurementType(MeasurementType.VideoAnalysis) )
				MessageBox.Show(this, NZCTxtMessages.MissingVideoFiles, NZCTxtStrings.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);

		}

		/// <summary>
		/// Called just before this module is closed
		/// </summary>
		public override void OnModuleClose()
		{
			base.OnModuleClose();

			// Stops both grid controllers from reacting to mediator events once the module is
			// closed.
			m_trialsGridController.UnsubscribeFromEventMediator();
			m_measurementsGridController.UnsubscribeFromEventMediator();
		}

		/// <summary>
		/// Deletes selection
		/// </summary>
		public override void DeleteSelection()
		{
			// The prompt appears only when AskForDeleteSelectionConfirmation returns true and
			// fills the message; otherwise deletion goes ahead without asking, and any answer but
			// Yes cancels it.
			bool bProceed = true;
			string strConfirmationMessage = string.Empty;
			if ( AskForDeleteSelectionConfirmation(ref strConfirmationMessage) )
				if ( MessageBox.Show(strConfirmationMessage, NZCTxtStrings.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes )
					bProceed = false;

			if ( bProceed )
			{
				DeleteSelectionImpl();
				ResetSelection();
			}
		}

		/// <summary>
		/// Called when delete individuals with selected measurements command is executed
		/// </summary>
		/// <param name="bDeleteSubjectWhenNoMeasurementsLeft">
		/// indicates whether or not subject need be delete when no measurements are left
		/// </param>
		public override void DeleteSelectedMeasurements( bool bDeleteSubjectWhenNoMeasurementsLeft = false )
		{
			// Same confirmation rule as DeleteSelection; the flag is passed through unchanged to
			// DeleteSelectedMeasurementsImpl.
			bool bProceed = true;
			string strConfirmationMessage = string.Empty;
			if ( AskForDeleteMeasurementsConfirmation(ref strConfirmationMessage) )
				if ( MessageBox.Show(strConfirmationMessage, NZCTxtStrings.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes )
					bProceed = false;

			if ( bProceed )
			{
				DeleteSelectedMeasurementsImpl(bDeleteSubjectWhenNoMeasurementsLeft);
				ResetSelection();
			}
		}

		/// <summary>
		/// Called when delete selected subjects command is executed
		/// </summary>
		public override void DeleteSelectedSubjects()
		{
			// Same confirmation rule as DeleteSelection; afterwards the selection is reset.
			bool bProceed = true;
			string strConfirmationMessage = string.Empty;
			if ( AskForDeleteSubjectsConfirmation(ref strConfirmationMessage) )
				if ( MessageBox.Show(strConfirmationMessage, NZCTxtStrings.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes )
					bProceed = false;

			if ( bProceed )
			{
				DeleteSelectedSubjectsImpl();
				ResetSelection();
			}
		}

		/// <summary>
		/// Called before EditVariableValuesForSelectedSubjects is called
		/// </summary>
		/// <returns> </returns>
		public override bool GetShowEditVariableValuesForSelectedSubjects()
		{
			// True only when at least one subject variable is selected for video analysis,
			// matching the early exit in EditVariableValuesForSelectedSubjects.
			return Experiment.GetVariablesSelectedForMeasurementType(VariableType.Subject, MeasurementType.VideoAnalysis).Count > 0;
		}

		/// <summary>
		/// Called when edit variable values for selected subjects command is executed
		/// </summary>
		public override void EditVariableValuesForSelectedSubjects()
		{
			ReadOnlyCollection<NZCVlstSVariable> lstVariables = Experiment.GetVariablesSelectedForMeasurementType(VariableType.Subject, MeasurementType.VideoAnalysis);

			if ( lstVariables.Count > 0 )
			{
				// get current variable values for this subject
				List<Tuple<long, string>> lstOldValues = new List<Tuple<long, string>>();
				// Seeds the dialog with one current value per variable, taken from the first
				// selected subject that has one, because the break leaves only the inner loop. For
				// example, with two subjects where only the second has a value for variable 5,
				// that value is used; a variable that no selected subject has gets no entry.
				foreach ( NZCVlstSVariable variable in lstVariables )
				{
					foreach ( NZCBaseSSubjectBase subject in SelectedSubjects )
					{
						if ( subject.HasVariableValue(variable.ID) )
						{
							lstOldValues.Add(new Tuple<long, string>(variable.ID, subject.GetVariableValue(variable.ID)));
							break;
						}
					}
				}

				// open dialog box
				NZCVlstUIDlgSelectValuesForMultipleVariables dlg = new NZCVlstUIDlgSelectValuesForMultipleVariables(lstVariables, lstOldValues);
				// The values are applied only on OK; cancelling leaves every subject unchanged.
				if ( dlg.ShowDialog() == DialogResult.OK )
				{
					// update selected subjects' variable values
					SetVariableValuesForSelectedSubjects(dlg.IVValues);
				}
			}
		}

		/// <summary>
		/// Handles application event
		/// </summary>
		/// <param name="e">application event</param>
		/// <param name="hint">event params</param>
		protected override void OnApplicationEvent( ApplicationEvent e, NZCBaseSEventHintBase hint )
		{
			// Mediator events can arrive off the UI thread; Invoke runs the handler on the UI
			// thread and waits for it to finish.
			if ( InvokeRequired )
			{
				ApplicationEventHandler cb = new ApplicationEventHandler(this.HandleApplicationEvent);
				this.Invoke(cb, new object[] { e, hint });
			}
			else
				HandleApplicationEvent(e, hint);
		}

		private void HandleApplicationEvent( ApplicationEvent e, NZCBaseSEventHintBase hint )
		{
			// Trial deletions need no work here. Events that change the acquisition mode or the
			// results only refresh the buttons, while events that change the trial or its
			// measurements also rebuild the shapes.
			switch ( e )
			{
				case ApplicationEvent.ActivityTrialDeleted:
				case ApplicationEvent.ActivityTrialDeleteAll:
					break;

				case ApplicationEvent.ActionProgressAcquisitionModeChanged:
				case ApplicationEvent.ActionProgressMeasurementCalculated:
				case ApplicationEvent.MeasurementsCalculated:
					UpdateButtonStates();
					break;

				case ApplicationEvent.ActivityTrialSelected:
				case ApplicationEvent.MeasurementsAdded:
				case ApplicationEvent.MeasurementsDeleted:
				case ApplicationEvent.MeasurementDataLoaded:
					UpdateButtonStates();
					UpdateShapesInShapeDefinitionControl();
					break;

				case ApplicationEvent.MediaFileRelinked:
					// Assumes an active trial exists. If its video is back, the shapes are
					// rebuilt; if not, the control is emptied and loses its video source.
					if ( Experiment.ActiveActivityTrial.MediaFilePresent )
						UpdateShapesInShapeDefinitionControl();
					else
					{
						ctrlVideoShapeDefinition.ClearShapes();
						ctrlVideoShapeDefinition.SetVideoFileSource(null);
					}
					UpdateButtonStates();
					break;

				case ApplicationEvent.MissingMediaFileLocationUpdated:
					// The relink button stays visible only while some video for this measurement
					// type is still missing.
					btnUpdateVideoLocation.Visible = Experiment.AreThereMediaFilesMissingForMeasurementType(MeasurementType.VideoAnalysis);
					break;

				case ApplicationEvent.VideoSourceObtained:
					ctrlVideoShapeDefinition.SetVideoFileSource(MainInterface.VideoFileSource);
					break;

				case ApplicationEvent.VideoSourceAboutToBeReleased:
					// Detaches the shape control before the video source is released.
					ctrlVideoShapeDefinition.UnsubscribeFromVideoSource();
					break;

				case ApplicationEvent.ActionProgressDialogCancelled:
					OnActionProgressDialogCancelled();
					break;
			}
		}

		#region Event Handlers

		#region UI Handlers						
		
		private void btnDetectEmbryos_Click( object sender, EventArgs e )
		{
			OnDetectEmbryos();
		}

		private void btnNextTrial_Click( object sender, EventArgs e )
		{
			OnSelectNextTrial();
		}

		private void btnAcquire_Click( object sender, EventArgs e )
		{
			OnAcquire();
		}

		private void btnAcquireAll_Click( object sender, EventArgs e )
		{
			OnAcquireAll();
		}	

		private void btnActivitySettings_Click( object sender, EventArgs e )
		{
			OnActivitySettings();
		}

		private void OnActivitySettings()
		{
			// The dialog receives the active trial. On OK its four thresholds are stored, and the
			// results of completed measurements in every trial are recomputed with them.
			NZCActUIDlgActivitySettings dlg = new NZCActUIDlgActivitySettings(MainInterface, Experiment.ActiveActivityTrial);
			if ( dlg.ShowDialog() == DialogResult.OK )
			{
				Experiment.ActivitySettings.ActivityOnsetThreshold = dlg.ActivityOnset;
				Experiment.ActivitySettings.ActivityOffsetThreshold = dlg.ActivityOffset;
				Experiment.ActivitySettings.MinimimumInterPeaksInterval = dlg.MinimumInterPeaksInterval;
				Experiment.ActivitySettings.MinimumPeakDuration = dlg.MinimumPeakDuration;


				// Trials whose data is not yet loaded are loaded from the video analysis data
				// folder first, so every trial gets the new thresholds and not only the active
				// one.
				foreach ( NZCActSActivityTrial trial in Experiment.ActivityTrials )
				{
					// load data if not loaded
					if ( !trial.IsMeasurementDataLoaded )
						trial.LoadMeasurementData(Experiment.GetTrialMeasurementDataFolder(MeasurementType.VideoAnalysis));

					foreach ( NZCActSActivitySubject subject in trial.Subjects )
					{
						foreach ( NZCActSActivityMeasurement measurement in subject.Measurements )
						{
							// Only measurements with Complete status are recalculated; each one
							// sends MeasurementsCalculated, whose handler here refreshes the
							// buttons.
							if ( measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Complete )
							{
								measurement.CalculateResults(Experiment.ActivitySettings.ActivityOnsetThreshold, Experiment.ActivitySettings.ActivityOffsetThreshold, Experiment.ActivitySettings.MinimimumInterPeaksInterval, Experiment.ActivitySettings.MinimumPeakDuration);

								EventMediator.Send(ApplicationEvent.MeasurementsCalculated, new NZCBaseSEventHint<NZCBaseSMeasurementBase>(measurement));
							}
						}
					}
				}
			}
			else
			{
				// On cancel, only the active trial's completed measurements are recomputed with
				// the stored thresholds, and no events are sent.
				foreach ( NZCActSActivitySubject subject in Experiment.ActiveActivityTrial.Subjects )
					foreach ( NZCActSActivityMeasurement measurement in subject.Measurements )
						if ( measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Complete )
							measurement.CalculateResults(Experiment.ActivitySettings.ActivityOnsetThreshold, Experiment.ActivitySettings.ActivityOffsetThreshold, Experiment.ActivitySettings.MinimimumInterPeaksInterval, Experiment.ActivitySettings.MinimumPeakDuration);
			}
		}

		private void OnUpdateVideoLocation()
		{
			// The folder picker hides its new-folder button; on OK the chosen folder is passed to
			// the experiment as the media location for video analysis.
			FolderBrowserDialog dlgFolderBrowser = new FolderBrowserDialog();
			dlgFolderBrowser.Description = NZCTxtMessages.SelectMissingActivityVideosFolder;
			dlgFolderBrowser.ShowNewFolderButton = false;

			if ( dlgFolderBrowser.ShowDialog() == DialogResult.OK )
				Experiment.UpdateMediaLocationForMeasurementType(MeasurementType.VideoAnalysis, dlgFolderBrowser.SelectedPath);
		}

		private void OnDetectEmbryos()
		{
			// Detection replaces every subject of the active trial. The wait cursor and the
			// progress dialog cover only the detection step.
			Cursor.Current = Cursors.WaitCursor;

			// if subjects already exist, delete them

			if ( Experiment.ActiveActivityTrial.Subjects.Count > 0 )
				Experiment.ActiveActivityTrial.DeleteAllSubjects();

			// show "Detecting embryos..." dialog box
			EventMediator.Send(ApplicationEvent.ActionProgressDialogOpened, new NZCBaseSEventHint<Tuple<string, bool>>(new Tuple<string, bool>(NZCTxtMessages.DetectingEmbryos, false)));


			// get current video frame
			Bitmap bmpSourceImage = ctrlVideoShapeDefinition.GetImageClone();

			// initialize detector helper class

			NZCIPCircleDetector detector = new NZCIPCircleDetector();
			// The detector is sized to the current frame. ProcessImage fills the circle count and
			// the centre and radius lists, which the loop below reads by the same index.
			detector.Init(bmpSourceImage.Width, bmpSourceImage.Height);

			// do circle detection

			int iCircles = 0;
			List<Point> lstNewCenterPoints = new List<Point>();
			List<int> lstNewRadii = new List<int>();
			detector.ProcessImage(bmpSourceImage, ref iCircles, lstNewCenterPoints, lstNewRadii);

			// hide "Detecting embryos..." dialog box
			EventMediator.Send(ApplicationEvent.ActionProgressDialogClosed);
			Cursor.Current = Cursors.Default;

			// add shapes with calculated coordinates into shape definitions control

			List<NZCBaseSShapeBase> lstShapesCreated = new List<NZCBaseSShapeBase>();

			if ( iCircles > 0 )
			{
				// define bounding rectangles for each detected ellipse and add them as temporary shapes to shape definitions control

				for ( int i = 0; i < iCircles; i++ )
				{
					Point ptCenter = lstNewCenterPoints[ i ];
					int iRadius = lstNewRadii[ i ];
					// Builds the bounding square of each circle: centre (50, 60) with radius 20
					// gives a 40 by 40 square at (30, 40) whose right edge is 70. Squares crossing
					// the frame are dropped. In a 640 pixel wide frame the right edge must be at
					// most 639, and a centre at x 10 with radius 20 gives x -10, so that circle is
					// skipped.
					Rectangle rcTemp = new Rectangle(ptCenter.X - iRadius, ptCenter.Y - iRadius, iRadius * 2, iRadius * 2);

					// make sure shape is within video frame

					if ( rcTemp.X >= 0 && rcTemp.Y >= 0 && rcTemp.Right <= bmpSourceImage.Width - 1 && rcTemp.Bottom <= bmpSourceImage.Height - 1 )
						lstShapesCreated.Add(new NZCBaseSShapeEllipse(string.Empty, rcTemp));
				}

				// add temporary shapes into shape definition control

				ctrlVideoShapeDefinition.SetShapes(lstShapesCreated);
				// The detected shapes are drawn before the variables dialog opens.
				ctrlVideoShapeDefinition.Refresh();

				// let user select values for subject variables

				bool bContinue = true;
				// The variables dialog opens only when subject variables exist; cancelling it
				// clears the detected shapes and adds no subjects.
				ReadOnlyCollection<NZCVlstSVariable> lstVariables = Experiment.GetVariablesSelectedForMeasurementType(VariableType.Subject, MeasurementType.VideoAnalysis);
				List<Tuple<long, string>> lstValues = new List<Tuple<long, string>>();

				if ( lstVariables.Count > 0 )
				{
					NZCVlstUIDlgSelectValuesForMultipleVariables dlg = new NZCVlstUIDlgSelectValuesForMultipleVariables(lstVariables, null);
					if ( dlg.ShowDialog() == DialogResult.OK )
						lstValues.AddRange(dlg.IVValues);
					else
						bContinue = false;
				}

				if ( bContinue )
				{
					// associate shapes created with variable values

					Experiment.ActiveActivityTrial.AddSubjects(lstShapesCreated.Count, lstValues);

					// copy shapes into measurements, associate measurements with shapes and vice versa

					for ( int i = 0; i < lstShapesCreated.Count; i++ )
					{
						// One subject is added per kept shape. Pairing Subjects[i] with the i-th
						// shape relies on the trial holding only the subjects just added, which
						// the deletion at the start of this method provides.
						NZCBaseSShapeBase shape = lstShapesCreated[ i ];

						// Each measurement runs from the current frame to the last frame of the
						// video and keeps a resized copy of the analysed frame. The label and Tag
						// link the shape back to the measurement for later edits and visibility
						// checks.
						NZCActSActivityMeasurement measurement = Experiment.ActiveActivityTrial.Subjects[ i ].AddMeasurement(
							Convert.ToInt32(MainInterface.VideoFileSource.CurrentFrame), Convert.ToInt32(MainInterface.VideoFileSource.DurationInFrames - 1),
							shape.ShapeType, shape.ShapePoints, shape.ShapeBounds, NZCIPUtils.ResizeBitmap(bmpSourceImage, 125));

						shape.Label = measurement.Label;
						shape.Tag = measurement;
					}
				}
				else
				{
					// clear shapes created by the circle detector
					ctrlVideoShapeDefinition.ClearShapes();
				}

				// update ctrlVideoShapeDefinition with template shapes
				ctrlVideoShapeDefinition.Refresh();
			}
			else
				MessageBox.Show("No embryos detected...");

			// The frame clone is disposed on every path, including when nothing is detected and
			// when the dialog is cancelled.
			bmpSourceImage.Dispose();
			bmpSourceImage = null;
		}

		#endregion UI Handlers

		#region Handlers for Methods triggered by UI Handlers

		private void OnSelectNextTrial()
		{
			Experiment.SelectNextTrialForMeasurementType(MeasurementType.VideoAnalysis);
		}

		private void OnAcquire()
		{
			// For a single trial, the queue and the list hold only the active trial, which also
			// clears any leftovers from an earlier run.
			m_qTrialsToBeProcessed.Clear();
			m_qTrialsToBeProcessed.Enqueue(Experiment.ActiveActivityTrial);

			m_lstTrialsToBeProcessed.Clear();
			m_lstTrialsToBeProcessed.Add(Experiment.ActiveActivityTrial);

			StartAcquisition();
		}

		private void OnAcquireAll()
		{
			m_qTrialsToBeProcessed.Clear();
			m_lstTrialsToBeProcessed.Clear();

			// Only trials whose video is present and which are not acquired or only partially
			// acquired are queued. The list keeps the same trials after the queue empties, for the
			// error check in PerformPostProcessingActions.
			foreach ( NZCActSActivityTrial trial in Experiment.ActivityTrials )
				if ( trial.MediaFilePresent )
					if ( trial.AcquisitionStatus == AcquisitionStatus.NotAcquired || trial.AcquisitionStatus == AcquisitionStatus.PartiallyAcquired )
					{
						m_qTrialsToBeProcessed.Enqueue(trial);
						m_lstTrialsToBeProcessed.Add(trial);
					}

			// With no eligible trial the queue is empty and StartAcquisition does nothing.
			StartAcquisition();
		}

		private void StartAcquisition()
		{
			// check number of videos selected for acquisition
			if ( m_qTrialsToBeProcessed.Count > 0 )
			{
				// this will disable GUI controls that would result in the change of data
				// NOTE: be sure to enable GUI controls by setting isAcquisitionStarted to false when finished 
				MainInterface.IsAcquisitionStarted = true;
				// This event makes HandleApplicationEvent call UpdateButtonStates, which disables
				// the controls while IsAcquisitionStarted is true.
				EventMediator.Send(ApplicationEvent.ActionProgressAcquisitionModeChanged);

				// Determine whether One Video or Multiple Videos message should be displayed in the Action Progress Window
				m_iTrialsToBeProcessed = m_qTrialsToBeProcessed.Count;
				m_iProcessedTrials = 0;
				if ( m_iTrialsToBeProcessed == 1 )
					EventMediator.Send(ApplicationEvent.ActionProgressDialogOpened, new NZCBaseSEventHint<Tuple<string, bool>>(new Tuple<string, bool>(string.Empty, true)));
				else
					EventMediator.Send(ApplicationEvent.ActionProgressDialogOpenedMultipleVideos, new NZCBaseSEventHint<Tuple<string, bool>>(new Tuple<string, bool>(string.Empty, true)));

				// While acquisition runs, frame-arrived updates in the shape control are limited
				// using the video frame rate; PerformPostProcessingActions lifts the limit.
				ctrlVideoShapeDefinition.SetLimitFrameArrivedUpdates(true, Convert.ToInt32(MainInterface.VideoFileSource.FrameRate));
				Cursor.Current = Cursors.WaitCursor;

				// Only the first trial starts here; the rest are dequeued one by one as the
				// processor reports Finished.
				NZCActSActivityTrial trial = m_qTrialsToBeProcessed.Dequeue();
				AcquireTrial(trial);
			}
		}

		/// <summary>
		/// Makes the trial active first, then gives the processor the main interface's current
		/// video source and the trial's measurements with status Next.
		/// </summary>
		private void AcquireTrial(NZCActSActivityTrial trial)
		{
			// switch subjects to displayed trial & measurements

			Experiment.SelectActiveActivityTrial(trial);

			// retrieve list of measurements to process

			List<NZCActSActivityMeasurement> lstMeasurements = new List<NZCActSActivityMeasurement>();

			foreach ( NZCActSActivitySubject subject in trial.Subjects )
			{
				foreach ( NZCActSActivityMeasurement measurement in subject.Measurements )
				{
					// Measurements with any other status are skipped, so a trial with nothing
					// pending gives the processor an empty list.
					if ( measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Next )
					{
						lstMeasurements.Add(measurement);
					}
				}
			}

			// actual processing is done in a separate thread
			// calling application is informed about progress (by frame) by event processor.OnFrameProcessed             

			m_processor.SetVideoFileSource(MainInterface.VideoFileSource);
			m_processor.ProcessMeasurements(lstMeasurements.Cast<NZCBaseSActivityMeasurementBase>().ToList());

			// The caption is the Processing string, a space, the video file name and the ellipsis
			// string.
			StringBuilder str = new StringBuilder();
			str.Append(NZCTxtStrings.Processing);
			str.Append(NZCTxtStrings.Space);
			str.Append(Path.GetFileName(trial.VideoFilePath));
			str.Append(NZCTxtStrings.DotDotDot);
			EventMediator.Send(ApplicationEvent.ActionProgressCaptionUpdated, new NZCBaseSEventHint<string>(str.ToString()));
		}

		private void OnActionProgressDialogCancelled()
		{
			// Acts only during acquisition. Clearing the queue keeps further trials from being
			// dequeued, and post-processing runs at once.
			if ( MainInterface.IsAcquisitionStarted )
			{
				m_qTrialsToBeProcessed.Clear();
				m_processor.CancelProcessing();
				PerformPostProcessingActions();
			}
		}

		private void OnProcessorFinished()
		{
			// Finished may come from the processing thread; Invoke reruns this method on the UI
			// thread.
			if ( InvokeRequired )
			{
				ProcessorFinishedCallback cb = new ProcessorFinishedCallback(OnProcessorFinished);
				Invoke(cb);
			}
			else
			{
				// if there are videos to process, select next one if available
				if ( m_qTrialsToBeProcessed.Count > 0 )
				{
					// shows progress bar (current progress expressed as number of processed videos vs. number of videos to process)

					m_iProcessedTrials++;
					// The count goes up only when another trial remains. With 4 trials, finishing
					// the first gives 1/4*100 = 25 and finishing the third gives 75; finishing the
					// last takes the else branch, so no 100 is sent from here.
					EventMediator.Send(ApplicationEvent.ActionProgressProgressUpdated, new NZCBaseSEventHint<int>(Convert.ToInt32(((double)m_iProcessedTrials / m_iTrialsToBeProcessed) * 100)));

					// get next trial

					NZCActSActivityTrial trial = m_qTrialsToBeProcessed.Dequeue();
					AcquireTrial(trial);
				}
				else
					PerformPostProcessingActions();
			}
		}

		/// <summary>
		/// Ends every acquisition run, whether it finished normally or was cancelled: it closes the
		/// progress dialog, lifts the frame update limit, restores the cursor and re-enables the
		/// controls.
		/// </summary>
		private void PerformPostProcessingActions()
		{
			// hide progress bar
			EventMediator.Send(ApplicationEvent.ActionProgressDialogClosed);

			ctrlVideoShapeDefinition.SetLimitFrameArrivedUpdates(false, 25);

			// detaches OnShapeDefinitionControlUpdateDone handler

			if ( MainInterface.VideoFileSource != null )
				MainInterface.VideoFileSource.SetHandleAtEnd(true);

			Cursor.Current = Cursors.Default;

			// this will switch on GUI controls disabled while processing was running
			// NOTE: call this whenever processing has ended or might have ended

			MainInterface.IsAcquisitionStarted = false;
			// Its handler refreshes the buttons now that IsAcquisitionStarted is false.
			EventMediator.Send(ApplicationEvent.ActionProgressMeasurementCalculated);

			// if needed, warn user that during acquisition some video sources were not playable anymore

			int iMissingFrames = 0;

			// Counts trials of the whole run left with VideoError. The message wording depends on
			// how many trials were in the run, not on how many of them failed.
			foreach ( NZCActSActivityTrial trial in m_lstTrialsToBeProcessed )
				if ( trial.AcquisitionStatus == AcquisitionStatus.VideoError )
					iMissingFrames++;

			if ( iMissingFrames > 0 )
			{
				if ( m_lstTrialsToBeProcessed.Count == 1 )
					MessageBox.Show(NZCTxtMessages.VideoErrorMissingFramesSingleVideo, NZCTxtStrings.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else
					MessageBox.Show(NZCTxtMessages.VideoErrorMissingFramesMultipleVideos, NZCTxtStrings.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#endregion Handlers for Methods triggered by UI Handlers

		#region Base Module Method Implementations

		/// <summary>
		/// The copy is needed because deleting measurements with true may also remove subjects; the
		/// Contains check below skips subjects that are already gone.
		/// </summary>
		private void DeleteSelectionImpl()
		{
			// create a copy of current list of explicitly selected subjects (list will update as you delete individuals) 
			List<NZCActSActivitySubject> lstExplicitlySelectedSubjects = new List<NZCActSActivitySubject>(ExplicitlySelectedSubjects.Cast<NZCActSActivitySubject>());

			// delete selected measurements 

			DeleteSelectedMeasurementsImpl(true);

			// delete selected individuals from the copy
			foreach ( NZCActSActivitySubject subject in lstExplicitlySelectedSubjects )
				if ( Experiment.ActiveActivityTrial.Subjects.Contains(subject) )
					Experiment.ActiveActivityTrial.DeleteSubjects(new List<NZCActSActivitySubject>() { subject });
		}

		private void DeleteSelectedSubjectsImpl()
		{
			// create a copy of current list of selected subjects (list will update as you delete individuals) 
			List<NZCActSActivitySubject> lstExplicitlySelectedSubjects = new List<NZCActSActivitySubject>(SelectedSubjects.Cast<NZCActSActivitySubject>());

			// delete selected individuals from the copy
			Experiment.ActiveActivityTrial.DeleteSubjects(lstExplicitlySelectedSubjects);
		}

		/// <summary>
		/// Works on a copy, so deletions do not change the sequence being looped over. A subject
		/// left with no measurements is removed only when the flag is true.
		/// </summary>
		private void DeleteSelectedMeasurementsImpl( bool bDeleteSubjectWhenNoMeasurementsLeft = false )
		{
			// create a copy of current list of selected measurements (list will update as you delete measurements)
			List<NZCActSActivityMeasurement> lstSelectedMeasurements = new List<NZCActSActivityMeasurement>(SelectedMeasurements.Cast<NZCActSActivityMeasurement>());

			// delete selected measurements from the copy
			foreach ( NZCActSActivityMeasurement measurement in lstSelectedMeasurements )
			{
				NZCActSActivitySubject subject = measurement.Subject;
				subject.DeleteMeasurement(measurement);

				if ( subject.Measurements.Count == 0 )
					if ( bDeleteSubjectWhenNoMeasurementsLeft )
						Experiment.ActiveActivityTrial.DeleteSubjects(new List<NZCActSActivitySubject>() { subject });
			}
		}

		#endregion Base Module Method Implementations

		#region Media Shapes Events

		/// <summary>
		/// The shape is kept in m_shapeCreated, which the menu handlers and
		/// CreateNewSubjectForShapeCreated read later. When subjects exist, a menu lists each
		/// subject tagged with itself, then a separator and an untagged add-subjects item; when
		/// there are none, the add-subjects dialog opens directly.
		/// </summary>
		private void ctrlVideoShapeDefinition_ShapeCreated( NZCBaseSShapeBase e )
		{
			m_shapeCreated = e;

			// Display context menu
			if ( Experiment.ActiveActivityTrial.Subjects.Count > 0 )
			{
				// the menu shown for the previous shape has closed by now
				if ( m_subjectsContextMenu != null )
					m_subjectsContextMenu.Dispose();
				m_subjectsContextMenu = new ContextMenuStrip();
				foreach ( NZCActSActivitySubject subject in Experiment.ActiveActivityTrial.Subjects )
					m_subjectsContextMenu.Items.Add(subject.Name).Tag = subject;

				m_subjectsContextMenu.Items.Add("-");
				m_subjectsContextMenu.Items.Add(NZCTxtStrings.ContextMenuAddSubjects, null, (EventHandler)contextMenu_AddSubject);

				m_subjectsContextMenu.ItemClicked += new ToolStripItemClickedEventHandler(contextMenu_ItemClicked);
				m_subjectsContextMenu.Closing += new ToolStripDropDownClosingEventHandler(contextMenu_Closing);
				m_subjectsContextMenu.Show(Cursor.Position);
			}
			else
			{
				// Create new subject 
				CreateNewSubjectForShapeCreated();
			}
		}

		/// <summary>
		/// Clicking any item, including add subjects, closes the menu with ItemClicked and keeps
		/// the shape; any other close reason deletes it.
		/// </summary>
		private void contextMenu_Closing( object sender, ToolStripDropDownClosingEventArgs e )
		{
			// Erase shape if user does not select a subject.
			if ( e.CloseReason != ToolStripDropDownCloseReason.ItemClicked )
				ctrlVideoShapeDefinition.DeleteShape(m_shapeCreated);
		}

		/// <summary>
		/// The add-subjects item also raises this event, but its null Tag skips it here; its own
		/// click handler deals with it.
		/// </summary>
		private void contextMenu_ItemClicked( object sender, ToolStripItemClickedEventArgs e )
		{
			// Only subject items carry a tag.
			if ( null != e.ClickedItem.Tag )
			{
				NZCActSActivitySubject subject = (NZCActSActivitySubject)e.ClickedItem.Tag;
				
				// Adds measurement to subject and associates it with the shape.
				AddShapeToSubject(m_shapeCreated, subject);

				ResetSelection();
				AddShapeToSelection(m_shapeCreated);
				ctrlVideoShapeDefinition.Refresh();
			}
		}

		private void contextMenu_AddSubject( object sender, EventArgs e )
		{
			// Create new subject
			CreateNewSubjectForShapeCreated();

			// Context menu closes automatically.
		}

		/// <summary>
		/// Shape edits are copied into the measurement through its subject; this relies on Tag
		/// holding the measurement, as AddShapeToSubject sets it.
		/// </summary>
		private void ctrlVideoShapeDefinition_ShapeModified( NZCBaseSShapeBase e )
		{
			NZCActSActivityMeasurement measurement = (NZCActSActivityMeasurement)e.Tag;
			measurement.Subject.UpdateMeasurementShape(measurement, e.ShapePoints, e.ShapeBounds);
		}

		/// <summary>
		/// A duplicate goes through the same flow as a new shape: it is attached to a chosen or new
		/// subject, or deleted.
		/// </summary>
		private void ctrlVideoShapeDefinition_ShapeDuplicated( NZCBaseSShapeBase shapeOriginal, NZCBaseSShapeBase shapeDuplicate )
		{
			// Display context menu for the duplicate shape
			ctrlVideoShapeDefinition_ShapeCreated(shapeDuplicate);
		}

		/// <summary>
		/// Shapes without a measurement are always visible. Others show only while the current
		/// frame lies between the measurement's start and stop frames, inclusive; start 10 and stop
		/// 99 show frames 10 to 99. With no video source, bVisible keeps its incoming value.
		/// </summary>
		private void ctrlVideoShapeDefinition_IsShapeVisible( NZCBaseSShapeBase e, ref bool bVisible )
		{
			NZCActSActivityMeasurement measurement = (NZCActSActivityMeasurement)e.Tag;

			if ( measurement == null )
			{
				bVisible = true;
				return;
			}

			if ( MainInterface.VideoFileSource != null )
			{
				long lCurrentFrame = MainInterface.VideoFileSource.CurrentFrame;
				bVisible = lCurrentFrame >= measurement.StartFrame && lCurrentFrame <= measurement.StopFrame;
			}
		}

		private void ctrlVideoShapeDefinition_ShapeColorSelected( object sender, ColorSelectedArg e )
		{
			Experiment.ActivitySettings.ShapeColor = e.Color;
		}

		#endregion Media Shapes Events

		#region Processor Events

		private void m_processor_Finished( object sender, EventArgs e )
		{
			OnProcessorFinished();
		}

		#endregion Processor Events

		#region Splitter

		private void splitContainer1_SplitterMoved( object sender, SplitterEventArgs e )
		{
			// When splitter is moved, update zoom percentage display of shape definition control 
			// because panel actual width is now different
			ctrlVideoShapeDefinition.UpdateZoomPercentage();
		}

		private void splitContainer2_SplitterMoved( object sender, SplitterEventArgs e )
		{
			// When splitter is moved, update zoom percentage display of shape definition control 
			// because panel actual width is now different
			ctrlVideoShapeDefinition.UpdateZoomPercentage();
		}

		#endregion Splitter

		#endregion Event Handlers


		#region Methods

		/// <summary>
		/// Disposes of resources
		/// </summary>
		/// <param name="disposing">indicates whether or not managed resources should be disposed</param>
		protected override void Dispose( bool disposing )
		{
			// Only the components container is disposed here; it owns the tooltip.
			if ( disposing && components != null )
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Initialization

		private void InitializeSplitter()
		{
			// The lower pane boundary follows the main form height, so a 1000 pixel form puts the
			// splitter at 650.
			splitContainer2.SplitterWidth = 10;
			splitContainer2.SplitterDistance = MainInterface.MainForm.Height - 350;
		}

		private void btnUpdateVideoLocation_Click( object sender, EventArgs e )
		{
			OnUpdateVideoLocation();
		}

		#endregion Initialization

		#region GUI Button States

		private void UpdateButtonStates()
		{
			// Every button and the shape control are disabled while acquisition runs. Acquire
			// needs a present video and a trial that is not yet fully acquired; settings need a
			// trial that is at least partially acquired.
			btnNextTrial.Enabled = Experiment.IsThereANextTrialForMeasurementType(MeasurementType.VideoAnalysis) && !MainInterface.IsAcquisitionStarted;
			btnDetectEmbryos.Enabled = Experiment.HasActiveActivityTrial && Experiment.ActiveActivityTrial.MediaFilePresent
				&& !MainInterface.IsAcquisitionStarted;
			btnAcquire.Enabled = Experiment.HasActiveActivityTrial && Experiment.ActiveActivityTrial.MediaFilePresent
				&& (	  Experiment.ActiveActivityTrial.AcquisitionStatus == AcquisitionStatus.NotAcquired 
					   || Experiment.ActiveActivityTrial.AcquisitionStatus == AcquisitionStatus.PartiallyAcquired)
				&& !MainInterface.IsAcquisitionStarted;
			btnAcquireAll.Enabled = Experiment.AreThereTrialsToBeAcquiredForMeasurement(MeasurementType.VideoAnalysis) && !MainInterface.IsAcquisitionStarted;
			btnActivitySettings.Enabled = Experiment.HasActiveActivityTrial &&
													 Experiment.ActiveActivityTrial.MediaFilePresent &&
													 ( Experiment.ActiveActivityTrial.AcquisitionStatus == AcquisitionStatus.AcquisitionCompleted
														|| Experiment.ActiveActivityTrial.AcquisitionStatus == AcquisitionStatus.PartiallyAcquired )
													 && !MainInterface.IsAcquisitionStarted;


			ctrlVideoShapeDefinition.EnableControls(!MainInterface.IsAcquisitionStarted);
		}

		#endregion GUI Button States

		#region Shapes

		private void UpdateShapesInShapeDefinitionControl()
		{
			// Rebuilds every shape from the active trial's measurements and skips measurements
			// that yield no shape; with no active trial the control is emptied.
			List<NZCBaseSShapeBase> lstShapes = new List<NZCBaseSShapeBase>();

			if ( Experiment.HasActiveActivityTrial )
			{
				foreach ( NZCActSActivitySubject subject in Experiment.ActiveActivityTrial.Subjects )
				{
					foreach ( NZCActSActivityMeasurement measurement in subject.Measurements )
					{
						NZCBaseSShapeBase shape = NZCBaseSUtils.GenerateShapeFromMeasurement(measurement);
						if ( shape != null )
							lstShapes.Add(shape);
					}
				}
			}

			ctrlVideoShapeDefinition.SetShapes(lstShapes);
		}

		private void AddShapeToSubject( NZCBaseSShapeBase shape, NZCActSActivitySubject subject )
		{
			// The frame clone is used only for the resized copy and is disposed right after. The
			// measurement spans the current frame to the last frame, and the label and Tag link
			// the shape to it.
			Bitmap bmpImage = ctrlVideoShapeDefinition.GetImageClone();
			NZCActSActivityMeasurement measurement = subject.AddMeasurement(
				Convert.ToInt32(MainInterface.VideoFileSource.CurrentFrame), Convert.ToInt32(MainInterface.VideoFileSource.DurationInFrames - 1),
				shape.ShapeType, shape.ShapePoints, shape.ShapeBounds, NZCIPUtils.ResizeBitmap(bmpImage, 125));
			bmpImage.Dispose();

			shape.Label = measurement.Label;
			shape.Tag = measurement;
		}

		#endregion Shapes

		#endregion Methods

		#region Detected Circles

		/// <summary>
		/// The dialog receives the subject variables, a flag and the stored template option. On OK,
		/// subjects are added, the shape goes to the first new subject and is selected, and the
		/// template option is saved; on cancel the shape is deleted.
		/// </summary>
		private void CreateNewSubjectForShapeCreated()
		{
			// Display create subject dialog
			NZCBaseUIDlgAddSubjects dlgAddSubjects = new NZCBaseUIDlgAddSubjects(Experiment.GetVariablesSelectedForMeasurementType(VariableType.Subject, MeasurementType.VideoAnalysis),
				true, Experiment.ActivitySettings.DrawTemplateShapes);

			if ( dlgAddSubjects.ShowDialog() == DialogResult.OK )
			{
				// Add subjects
				List<NZCActSActivitySubject> lstNewSubjects = Experiment.ActiveActivityTrial.AddSubjects(dlgAddSubjects.NrOfSubjects, dlgAddSubjects.IVValues);

				// Get first new subject, use it to create measurement of the shape. 
				NZCActSActivitySubject firstNewSubject = lstNewSubjects[0];

				// Adds source shape as measurement to first new subject.
				AddShapeToSubject(m_shapeCreated, firstNewSubject);

				ResetSelection();
				AddShapeToSelection(m_shapeCreated);

				// Save the drawTemplates option.
				Experiment.ActivitySettings.DrawTemplateShapes = dlgAddSubjects.IsDrawTemplateShapesCheckBoxChecked;

				// Handle multiple subjects option.
				if ( dlgAddSubjects.NrOfSubjects > 1 && dlgAddSubjects.IsDrawTemplateShapesCheckBoxChecked )
				{
					// Clone & add the shape to remaining new subjects.
					Point point = new Point(20, 20);
					// Each extra subject gets a clone placed in rows starting at (20, 20) with 20
					// pixel gaps, wrapping to a new row when the clone would pass the video width.
					// With a 100 by 80 shape in 640 wide video, clones land at (20, 20), (140, 20)
					// and so on up to (500, 20); the sixth would need 620+100 > 640, so it moves
					// to (20, 120).
					for ( int i = 1; i < dlgAddSubjects.NrOfSubjects; i++ )
					{
						// Clone the shape for the next new subject.
						NZCBaseSShapeBase newShape = m_shapeCreated.Clone();

						// Update The point of the shape object. Start at top left corner.
						if ( ( point.X + newShape.ShapeBounds.Width ) > Experiment.ActiveActivityTrial.VideoWidth )
						{
							point.X = 20;
							point.Y += newShape.ShapeBounds.Height + 20;
						}

						// Add offset based on initial shape location
						Point location = newShape.ShapeBounds.Location;
						// The offset is the target point minus the clone's current top-left
						// corner, so the clone's bounds start exactly at that point.
						newShape.ApplyOffset(new Size(point.X - location.X, point.Y - location.Y));

						// Add the new measurement.
						AddShapeToSubject(newShape, lstNewSubjects[i]);

						// Add empty space between shapes
						point.X += newShape.ShapeBounds.Width + 20;
					}
				}

				ctrlVideoShapeDefinition.Refresh();
			}
			else
			{
				// Delete shape since no subject to place it on.
				ctrlVideoShapeDefinition.DeleteShape(m_shapeCreated);
			}
		}

		#endregion Detected Circles

		#region Component Designer generated code

		/// <summary>
		/// Builds the layout: a four-row table holds the title, a line, a 10 pixel spacer and a
		/// split container. Its left side has the video buttons over the trials grid; its right
		/// side has the action buttons over a horizontal split with the shape control on top and
		/// the measurements grid below, kept at least 100 pixels high.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.nLineControl1 = new Nevron.UI.WinForm.Controls.NLineControl();
			this.splitContainer1 = new NZCBaseUICtrlSplitContainer();
			this.trialsDataGridView = new System.Windows.Forms.DataGridView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnUpdateVideoLocation = new System.Windows.Forms.Button();
			this.btnRemoveVideos = new System.Windows.Forms.Button();
			this.btnAddVideos = new System.Windows.Forms.Button();
			this.splitContainer2 = new NZCBaseUICtrlSplitContainer();
			this.ctrlVideoShapeDefinition = new NZCBaseUICtrlVideoShapeDefinition();
			this.measurementsDataGridView = new System.Windows.Forms.DataGridView();
			this.panel3 = new System.Windows.Forms.Panel();
			this.btnActivitySettings = new System.Windows.Forms.Button();
			this.btnAcquireAll = new System.Windows.Forms.Button();
			this.btnAcquire = new System.Windows.Forms.Button();
			this.btnNextTrial = new System.Windows.Forms.Button();
			this.btnDetectEmbryos = new System.Windows.Forms.Button();
			this.moduleTitleLabel = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trialsDataGridView)).BeginInit();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.measurementsDataGridView)).BeginInit();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.nLineControl1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.moduleTitleLabel, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 10);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(1009, 753);
			this.tableLayoutPanel1.TabIndex = 1;
			// 
			// nLineControl1
			// 
			this.nLineControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.nLineControl1.Location = new System.Drawing.Point(3, 27);
			this.nLineControl1.Name = "nLineControl1";
			this.nLineControl1.Size = new System.Drawing.Size(1003, 2);
			this.nLineControl1.Text = "nLineControl1";
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(3, 45);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.AutoScroll = true;
			this.splitContainer1.Panel1.Controls.Add(this.trialsDataGridView);
			this.splitContainer1.Panel1.Controls.Add(this.panel1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
			this.splitContainer1.Panel2.Controls.Add(this.panel3);
			this.splitContainer1.Size = new System.Drawing.Size(1003, 705);
			this.splitContainer1.SplitterDistance = 450;
			this.splitContainer1.SplitterWidth = 6;
			this.splitContainer1.TabIndex = 2;
			this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
			// 
			// trialsDataGridView
			// 
			this.trialsDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.trialsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.trialsDataGridView.Location = new System.Drawing.Point(3, 35);
			this.trialsDataGridView.Name = "trialsDataGridView";
			this.trialsDataGridView.Size = new System.Drawing.Size(444, 667);
			this.trialsDataGridView.TabIndex = 4;
			// 
			// panel1
			// 
			this.panel1.AutoSize = true;
			this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel1.Controls.Add(this.btnUpdateVideoLocation);
			this.panel1.Controls.Add(this.btnRemoveVideos);
			this.panel1.Controls.Add(this.btnAddVideos);
			this.panel1.Location = new System.Drawing.Point(3, 3);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(298, 29);
			this.panel1.TabIndex = 3;
			// 
			// btnUpdateVideoLocation
			// 
			this.btnUpdateVideoLocation.AutoSize = true;
			this.btnUpdateVideoLocation.Location = new System.Drawing.Point(204, 3);
			this.btnUpdateVideoLocation.Name = "btnUpdateVideoLocation";
			this.btnUpdateVideoLocation.Size = new System.Drawing.Size(91, 23);
			this.btnUpdateVideoLocation.TabIndex = 2;
			this.btnUpdateVideoLocation.Text = "Relink Videos...";
			this.btnUpdateVideoLocation.UseVisualStyleBackColor = true;
			this.btnUpdateVideoLocation.Visible = false;
			this.btnUpdateVideoLocation.Click += new System.EventHandler(this.btnUpdateVideoLocation_Click);
			// 
			// btnRemoveVideos
			// 
			this.btnRemoveVideos.AutoSize = true;
			this.btnRemoveVideos.Location = new System.Drawing.Point(91, 3);
			this.btnRemoveVideos.Name = "btnRemoveVideos";
			this.btnRemoveVideos.Size = new System.Drawing.Size(92, 23);
			this.btnRemoveVideos.TabIndex = 1;
			this.btnRemoveVideos.Text = "Remove Videos";
			this.btnRemoveVideos.UseVisualStyleBackColor = true;
			// 
			// btnAddVideos
			// 
			this.btnAddVideos.AutoSize = true;
			this.btnAddVideos.Location = new System.Drawing.Point(0, 3);
			this.btnAddVideos.Name = "btnAddVideos";
			this.btnAddVideos.Size = new System.Drawing.Size(80, 23);
			this.btnAddVideos.TabIndex = 0;
			this.btnAddVideos.Text = "Add Videos...";
			this.btnAddVideos.UseVisualStyleBackColor = true;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer2.Location = new System.Drawing.Point(3, 35);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.AutoScroll = true;
			this.splitContainer2.Panel1.Controls.Add(this.ctrlVideoShapeDefinition);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.measurementsDataGridView);
			this.splitContainer2.Panel2MinSize = 100;
			this.splitContainer2.Size = new System.Drawing.Size(537, 670);
			this.splitContainer2.SplitterDistance = 332;
			this.splitContainer2.TabIndex = 3;
			this.splitContainer2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer2_SplitterMoved);
			// 
			// ctrlVideoShapeDefinition
			// 
			this.ctrlVideoShapeDefinition.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ctrlVideoShapeDefinition.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ctrlVideoShapeDefinition.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ctrlVideoShapeDefinition.Location = new System.Drawing.Point(0, 0);
			this.ctrlVideoShapeDefinition.Margin = new System.Windows.Forms.Padding(0);
			this.ctrlVideoShapeDefinition.Name = "ctrlVideoShapeDefinition";
			this.ctrlVideoShapeDefinition.SelectedToolStripButtonIndex = 0;
			this.ctrlVideoShapeDefinition.ShowZoomButtons = true;
			this.ctrlVideoShapeDefinition.Size = new System.Drawing.Size(537, 332);
			this.ctrlVideoShapeDefinition.TabIndex = 0;
			// 
			// measurementsDataGridView
			// 
			this.measurementsDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.measurementsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.measurementsDataGridView.Location = new System.Drawing.Point(0, 0);
			this.measurementsDataGridView.Margin = new System.Windows.Forms.Padding(0);
			this.measurementsDataGridView.Name = "measurementsDataGridView";
			this.measurementsDataGridView.Size = new System.Drawing.Size(537, 331);
			this.measurementsDataGridView.TabIndex = 2;
			// 
			// panel3
			// 
			this.panel3.AutoSize = true;
			this.panel3.Controls.Add(this.btnActivitySettings);
			this.panel3.Controls.Add(this.btnAcquireAll);
			this.panel3.Controls.Add(this.btnAcquire);
			this.panel3.Controls.Add(this.btnNextTrial);
			this.panel3.Controls.Add(this.btnDetectEmbryos);
			this.panel3.Location = new System.Drawing.Point(3, 3);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(442, 29);
			this.panel3.TabIndex = 2;
			// 
			// btnActivitySettings
			// 
			this.btnActivitySettings.AutoSize = true;
			this.btnActivitySettings.Location = new System.Drawing.Point(329, 3);
			this.btnActivitySettings.Name = "btnActivitySettings";
			this.btnActivitySettings.Size = new System.Drawing.Size(110, 23);
			this.btnActivitySettings.TabIndex = 3;
			this.btnActivitySettings.Text = "Activity Settings...";
			this.btnActivitySettings.UseVisualStyleBackColor = true;
			this.btnActivitySettings.Click += new System.EventHandler(this.btnActivitySettings_Click);
			// 
			// btnAcquireAll
			// 
			this.btnAcquireAll.AutoSize = true;
			this.btnAcquireAll.Location = new System.Drawing.Point(232, 3);
			this.btnAcquireAll.Name = "btnAcquireAll";
			this.btnAcquireAll.Size = new System.Drawing.Size(76, 23);
			this.btnAcquireAll.TabIndex = 5;
			this.btnAcquireAll.Text = "Acquire All...";
			this.btnAcquireAll.UseVisualStyleBackColor = true;
			this.btnAcquireAll.Click += new System.EventHandler(this.btnAcquireAll_Click);
			// 
			// btnAcquire
			// 
			this.btnAcquire.AutoSize = true;
			this.btnAcquire.Location = new System.Drawing.Point(151, 3);
			this.btnAcquire.Name = "btnAcquire";
			this.btnAcquire.Size = new System.Drawing.Size(75, 23);
			this.btnAcquire.TabIndex = 4;
			this.btnAcquire.Text = "Acquire...";
			this.btnAcquire.UseVisualStyleBackColor = true;
			this.btnAcquire.Click += new System.EventHandler(this.btnAcquire_Click);
			// 
			// btnNextTrial
			// 
			this.btnNextTrial.AutoSize = true;
			this.btnNextTrial.Location = new System.Drawing.Point(107, 3);
			this.btnNextTrial.Name = "btnNextTrial";
			this.btnNextTrial.Size = new System.Drawing.Size(23, 23);
			this.btnNextTrial.TabIndex = 3;
			this.btnNextTrial.Text = ">";
			this.btnNextTrial.UseVisualStyleBackColor = true;
			this.btnNextTrial.Click += new System.EventHandler(this.btnNextTrial_Click);
			// 
			// btnDetectEmbryos
			// 
			this.btnDetectEmbryos.AutoSize = true;
			this.btnDetectEmbryos.Location = new System.Drawing.Point(0, 3);
			this.btnDetectEmbryos.Name = "btnDetectEmbryos";
			this.btnDetectEmbryos.Size = new System.Drawing.Size(101, 23);
			this.btnDetectEmbryos.TabIndex = 0;
			this.btnDetectEmbryos.Text = "Detect Embryos...";
			this.btnDetectEmbryos.UseVisualStyleBackColor = true;
			this.btnDetectEmbryos.Click += new System.EventHandler(this.btnDetectEmbryos_Click);
			// 
			// moduleTitleLabel
			// 
			this.moduleTitleLabel.AutoSize = true;
			this.moduleTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.moduleTitleLabel.Location = new System.Drawing.Point(3, 0);
			this.moduleTitleLabel.Name = "moduleTitleLabel";
			this.moduleTitleLabel.Size = new System.Drawing.Size(206, 24);
			this.moduleTitleLabel.TabIndex = 0;
			this.moduleTitleLabel.Text = "-activity measurements-";
			// 
			// NZCActUIModuleActivityMeasurements
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "NZCActUIModuleActivityMeasurements";
			this.Size = new System.Drawing.Size(1024, 768);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trialsDataGridView)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.measurementsDataGridView)).EndInit();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion Component Designer generated code

	}

}
