/*
 * Lets the user tune burst detection and see the bursts it finds. The constructor loads the
 * trial's measurement data if it is not loaded yet, keeps only Complete measurements, and builds
 * one numeric box per setting from the experiment's activity settings. Any box change recomputes
 * results for every kept measurement and repaints the chart. Choosing a measurement plots its
 * activity values, sets the frame slider to its frame span and moves the video there. The slider
 * then drives the shared video source frame by frame.
 */
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.UI;
using Melbelor.ZAF.Text;
using Melbelor.ZAF.VideoSource;
using Nevron.Chart.WinForm;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Melbelor.ZAF.Activity.UI
{
	/// <summary>
	/// Lets the user set the burst-detection settings, previewing the bursts they give on the trial's measurements
	/// </summary>
	public class NZCActUIDlgActivitySettings : Form
	{
		#region Private

		/// <summary>
		/// May be null; every use goes through a null-conditional.
		/// </summary>
		private NZCVsrcSVideoFileSource m_videoFileSource;

		/// <summary>
		/// The trial's Complete measurements, in the order of the measurement box
		/// </summary>
		private List<NZCActSActivityMeasurement> m_lstMeasurements;

		private NumericUpDown m_nudOnset;
		private NumericUpDown m_nudOffset;
		private NumericUpDown m_nudInterval;
		private NumericUpDown m_nudDuration;
		private ComboBox m_cboMeasurement = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 250 };
		private NChartControl m_chartControl = new NChartControl() { Size = new Size(500, 200) };
		private NZCActUIActivityPlotHairlineAndBurstsPaintCallback m_paintCallback;
		private TrackBar m_trbFrame = new TrackBar() { TickStyle = TickStyle.None, Anchor = AnchorStyles.Left | AnchorStyles.Right };

		#endregion Private

		/// <summary>
		/// Creates the dialog with the experiment's settings, previewing them on the trial's Complete measurements
		/// </summary>
		public NZCActUIDlgActivitySettings( NZIBaseUIMainInterface mainInterface, NZCActSActivityTrial trial )
		{
			if ( !trial.IsMeasurementDataLoaded )
				trial.LoadMeasurementData(mainInterface.Experiment.GetTrialMeasurementDataFolder(MeasurementType.VideoAnalysis));
			// The combo box items are built from this list in the same order, so a combo index is
			// a list index.
			m_lstMeasurements = trial.Subjects.SelectMany(s => s.Measurements).Where(m => m.AcquisitionStatus == MeasurementAcquisitionStatus.Complete).ToList();
			m_videoFileSource = mainInterface.VideoFileSource;
			// The callback draws the hairline and bursts over the chart for whichever measurement
			// is passed to SetMeasurement.
			m_paintCallback = new NZCActUIActivityPlotHairlineAndBurstsPaintCallback(m_chartControl, m_videoFileSource);
			m_chartControl.Charts[ 0 ].PaintCallback = m_paintCallback;

			NZCActSActivitySettings settings = mainInterface.Experiment.ActivitySettings;
			TableLayoutPanel tbl = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true };
			// Thresholds run from 0 to 255 in steps of 0.1; interval and duration run from 0 to
			// 10000 in whole frames.
			m_nudOnset = AddNumericBox(tbl, NZCTxtStrings.ActivityOnsetThreshold, 255, 0.1m, settings.ActivityOnsetThreshold);
			m_nudOffset = AddNumericBox(tbl, NZCTxtStrings.ActivityOffsetThreshold, 255, 0.1m, settings.ActivityOffsetThreshold);
			m_nudInterval = AddNumericBox(tbl, NZCTxtStrings.MinimumInterPeakInterval, 10000, 1, settings.MinimimumInterPeaksInterval);
			m_nudDuration = AddNumericBox(tbl, NZCTxtStrings.MinimumPeakDuration, 10000, 1, settings.MinimumPeakDuration);
			NZCBaseUIDlgAddSubjects.AddRow(tbl, NZCTxtStrings.Measurement, m_cboMeasurement);
			NZCBaseUIDlgAddSubjects.InitDialog(this, NZCTxtStrings.ActivitySettings, tbl, m_chartControl, m_trbFrame);

			m_cboMeasurement.Items.AddRange(m_lstMeasurements.Select(m => m.Subject.Name + " - " + m.Name).ToArray());
			m_cboMeasurement.SelectedIndexChanged += cboMeasurement_SelectedIndexChanged;
			m_trbFrame.Scroll += trbFrame_Scroll;
			// Each box's starting value is set before its handler is attached, so the first
			// results are computed here explicitly.
			RecalculateMeasurements(null, null);
			// This fires SelectedIndexChanged, which shows the first measurement; with no
			// measurements the combo and chart stay empty.
			if ( m_lstMeasurements.Count > 0 )
				m_cboMeasurement.SelectedIndex = 0;
		}

		/// <summary>
		/// A burst starts where the activity reaches this value
		/// </summary>
		public double ActivityOnset
		{
			get { return (double)m_nudOnset.Value; }
		}

		/// <summary>
		/// A burst ends where the activity falls below this value
		/// </summary>
		public double ActivityOffset
		{
			get { return (double)m_nudOffset.Value; }
		}

		/// <summary>
		/// Bursts closer than this number of frames are merged
		/// </summary>
		public int MinimumInterPeaksInterval
		{
			get { return (int)m_nudInterval.Value; }
		}

		/// <summary>
		/// Bursts shorter than this number of frames are dropped
		/// </summary>
		public int MinimumPeakDuration
		{
			get { return (int)m_nudDuration.Value; }
		}

		private NumericUpDown AddNumericBox( TableLayoutPanel tbl, string strLabel, decimal dMaximum, decimal dIncrement, double dValue )
		{
			// An increment below 1, e.g. 0.1, gives two decimals. The Value is set inside the
			// initializer, before ValueChanged is attached, so building one box never recalculates
			// while later boxes are still null. A value outside 0 to dMaximum throws.
			NumericUpDown nud = new NumericUpDown() { Maximum = dMaximum, Increment = dIncrement, DecimalPlaces = dIncrement < 1 ? 2 : 0, Value = (decimal)dValue };
			nud.ValueChanged += RecalculateMeasurements;
			NZCBaseUIDlgAddSubjects.AddRow(tbl, strLabel, nud);
			return nud;
		}

		#region Event Handlers

		/// <summary>
		/// Recomputes all measurements, not just the shown one, so every result matches the current
		/// settings.
		/// </summary>
		private void RecalculateMeasurements( object sender, EventArgs e )
		{
			foreach ( NZCActSActivityMeasurement measurement in m_lstMeasurements )
				measurement.CalculateResults(ActivityOnset, ActivityOffset, MinimumInterPeaksInterval, MinimumPeakDuration);
			m_chartControl.Invalidate();
		}

		private void cboMeasurement_SelectedIndexChanged( object sender, EventArgs e )
		{
			NZCActSActivityMeasurement measurement = m_lstMeasurements[ m_cboMeasurement.SelectedIndex ];
			m_paintCallback.SetMeasurement(measurement);
			m_chartControl.Charts[ 0 ].LineValues = measurement.ActivityValues;
			// The range is set before Value so the clamped value below is always accepted.
			m_trbFrame.SetRange((int)measurement.StartFrame, (int)measurement.StopFrame);
			// Clamps the video's current frame into the measurement's span, e.g. start 100, stop
			// 500, current 20 gives 100; without a video source it starts at StartFrame.
			m_trbFrame.Value = (int)Math.Max(measurement.StartFrame, Math.Min(measurement.StopFrame, m_videoFileSource?.CurrentFrame ?? measurement.StartFrame));
			// Setting Value in code raises no Scroll event, so the video is moved here directly.
			trbFrame_Scroll(null, null);
			m_chartControl.Invalidate();
		}

		private void trbFrame_Scroll( object sender, EventArgs e )
		{
			// Moves the shared video source, so other views of it follow the slider.
			m_videoFileSource?.MoveToFrame(m_trbFrame.Value);
		}

		#endregion Event Handlers
	}
}
