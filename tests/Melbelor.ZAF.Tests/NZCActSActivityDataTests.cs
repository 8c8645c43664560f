/*
 * Exercises the activity experiment model without any video: burst detection and the results
 * derived from it, how a trial's acquisition status follows its measurements, saving and reopening
 * an experiment, the order of events on adding, selecting and removing trials, and relinking
 * missing videos. xUnit builds a new instance for each test, so every test gets its own temporary
 * folder and a fresh experiment whose file lies in it. Dispose deletes the folder with everything
 * the test wrote. Events that the experiment's mediator publishes are collected in order in
 * m_lstEvents, and tests clear that list right before the step they check.
 */
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.VariableList.Service;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Melbelor.ZAF.Tests
{
	public class NZCActSActivityDataTests : IDisposable
	{
		private string m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private NZCActSActivityExperiment m_experiment;
		/// <summary>
		/// Filled by the subscription made in the constructor; the hint argument is dropped.
		/// </summary>
		private List<ApplicationEvent> m_lstEvents = new List<ApplicationEvent>();

		public NZCActSActivityDataTests()
		{
			Directory.CreateDirectory(m_strFolder);
			m_experiment = new NZCActSActivityExperiment() { FilePath = Path.Combine(m_strFolder, "e.xml") };
			m_experiment.EventMediator.Subscribe(( e, hint ) => m_lstEvents.Add(e));
		}

		public void Dispose()
		{
			Directory.Delete(m_strFolder, true);
		}

		/// <summary>
		/// The file need not exist. A frame rate of 10 makes each frame a tenth of a second, which
		/// the expected durations below rely on.
		/// </summary>
		private NZCActSActivityTrial AddTrial( string strName )
		{
			NZCActSActivityTrial trial = m_experiment.AddActivityTrial(Path.Combine(m_strFolder, strName));
			trial.VideoFrameRate = 10;
			return trial;
		}

		/// <summary>
		/// Each call adds a new subject to the trial and gives it one ellipse measurement from
		/// iStart to iStop, with bounds (1, 2, 10, 10) that the save test reads back.
		/// </summary>
		private NZCActSActivityMeasurement AddMeasurement( NZCActSActivityTrial trial, int iStart, int iStop )
		{
			NZCActSActivitySubject subject = trial.AddSubjects(1, new List<Tuple<long, string>>())[ 0 ];
			return subject.AddMeasurement(iStart, iStop, ShapeType.Ellipse, new List<Point>() { new Point(1, 2), new Point(11, 12) }, new Rectangle(1, 2, 10, 10), null);
		}

		[Fact]
		public void BurstsStartAtOnsetEndBelowOffsetMergeWithinIntervalAndDropWhenShort()
		{
			// Frames 10 to 29 give 20 values, one per frame.
			NZCActSActivityMeasurement measurement = AddMeasurement(AddTrial("a.avi"), 10, 29);
			// burst 1-3, a short one at 6 merged into it (gap 2 < 3), 9 is between the thresholds, 12 is alone and short
			measurement.ActivityValues = new List<double>() { 0, 4, 2, 2, 0, 0, 4, 0, 0, 2, 0, 0, 5, 0, 0, 0, 0, 0, 0, 0 };
			// The expected numbers fit onset 3, offset 1.5, a merge gap of 3 frames and a minimum
			// length of 2 frames. The burst starts at index 1 (4 ≥ 3), runs through index 3 and
			// stops at index 4 (0 < 1.5). Index 6 is 2 frames later, so it merges, giving indices
			// 1 to 6. Index 12 is 5 frames later, so it stays apart and, being 1 frame long, is
			// dropped.
			measurement.CalculateResults(3, 1.5, 3, 2);

			// A burst holds its start frame and length: StartFrame 10 plus index 1 gives 11, and
			// indices 1 to 6 give 6 frames.
			Assert.Equal(new[] { new Tuple<long, long>(11, 6) }, measurement.Bursts);
			// 6 of 20 frames is 30% burst and 70% inactivity. At 10 fps that is 0.6 s of burst and
			// 1.4 s without, and one burst in the 2 s measurement is 30 a minute. Rounding to 6
			// places keeps floating-point error out of the comparison.
			Assert.Equal(new double[] { 30, 70, 0.6, 0.6, 1.4, 1, 30 }, new double[] { measurement.BurstActivityPercentage, measurement.InactivityPercentage,
				measurement.TotalBurstDurationInSeconds, measurement.MeanBurstDurationInSeconds, measurement.TotalInactivityDurationInSeconds,
				measurement.BurstCount, measurement.BurstCountPerMinute }.Select(d => Math.Round(d, 6)));

			// a burst still running at the end counts; no bursts give no mean duration
			measurement.CalculateResults(3, 1.5, 0, 8);
			// Without merging, the pieces are 3, 1 and 1 frames long, all under the minimum of 8.
			Assert.Empty(measurement.Bursts);
			Assert.True(double.IsNaN(measurement.MeanBurstDurationInSeconds));
			// Index 19 is the last frame, 29, so a burst there has no later frame below the offset
			// to end it.
			measurement.ActivityValues[ 19 ] = 9;
			measurement.CalculateResults(3, 1.5, 0, 1);
			// Frame 29, 1 frame long, passes the minimum of 1.
			Assert.Equal(new Tuple<long, long>(29, 1), measurement.Bursts.Last());
		}

		[Fact]
		public void TrialStatusFollowsItsMeasurements()
		{
			NZCActSActivityTrial trial = m_experiment.AddActivityTrial(Path.Combine(m_strFolder, "not-a-video.avi"));
			Assert.Equal(AcquisitionStatus.Undefined, trial.AcquisitionStatus);
			trial.VideoFrameRate = 10;
			Assert.Equal(AcquisitionStatus.NoSubjectsDefined, trial.AcquisitionStatus);
			trial.AddSubjects(1, new List<Tuple<long, string>>());
			Assert.Equal(AcquisitionStatus.NoMeasurementsDefined, trial.AcquisitionStatus);
			// Each AddMeasurement adds its own subject, so the trial ends with three subjects, two
			// of them measured.
			NZCActSActivityMeasurement first = AddMeasurement(trial, 0, 9);
			NZCActSActivityMeasurement second = AddMeasurement(trial, 0, 9);
			Assert.Equal(AcquisitionStatus.NotAcquired, trial.AcquisitionStatus);
			first.AcquisitionStatus = MeasurementAcquisitionStatus.Complete;
			// One Complete measurement out of two gives PartiallyAcquired; both give
			// AcquisitionCompleted.
			Assert.Equal(AcquisitionStatus.PartiallyAcquired, trial.AcquisitionStatus);
			second.AcquisitionStatus = MeasurementAcquisitionStatus.Complete;
			Assert.Equal(AcquisitionStatus.AcquisitionCompleted, trial.AcquisitionStatus);
			// A missing-frames error on any measurement outweighs the other's Complete status.
			second.AcquisitionStatus = MeasurementAcquisitionStatus.ErrorMissingFrames;
			Assert.Equal(AcquisitionStatus.VideoError, trial.AcquisitionStatus);

			// a new range makes an acquired measurement Next again, and says so
			m_lstEvents.Clear();
			// The stop frame moves from 9 to 5 on a Complete measurement.
			first.StopFrame = 5;
			Assert.Equal(MeasurementAcquisitionStatus.Next, first.AcquisitionStatus);
			// The range change and the status reset together publish a single event.
			Assert.Equal(new[] { ApplicationEvent.MeasurementChanged }, m_lstEvents.ToArray());
		}

		[Fact]
		public void SavedExperimentOpensWithAllItsParts()
		{
			// The reopened experiment must list this variable among subject variables for video
			// analysis, with its predefined values in order.
			m_experiment.Variables.Add(new NZCVlstSVariable() { ID = 7, Name = "Dose", PredefinedValueStrings = { "Low", "High" }, MeasurementTypes = { MeasurementType.VideoAnalysis } });
			m_experiment.ActivitySettings.ActivityOnsetThreshold = 8.5;
			m_experiment.ActivitySettings.ShapeColor = Color.Red;
			// An empty trial comes first, so the measured trial is the second one and the active
			// one, at index 1.
			AddTrial("a.avi");
			NZCActSActivityMeasurement measurement = AddMeasurement(AddTrial("b.avi"), 2, 5);
			measurement.Subject.SetVariableValue(7, "High");
			// With thresholds 3 and 1.5, indices 1 and 2 form one burst of 2 out of 4 frames, so
			// the saved results are 50% and one burst.
			measurement.ActivityValues = new List<double>() { 0, 4.25, 4, 0 };
			measurement.AcquisitionStatus = MeasurementAcquisitionStatus.Complete;
			measurement.CalculateResults(3, 1.5, 0, 1);
			m_experiment.SelectActiveActivityTrial(measurement.Subject.Trial);
			m_experiment.Save();

			NZCActSActivityExperiment experiment = NZCActSActivityExperiment.Open(m_experiment.FilePath);
			Assert.Equal(new[] { "Dose" }, experiment.GetVariablesSelectedForMeasurementType(VariableType.Subject, MeasurementType.VideoAnalysis).Select(v => v.Name));
			Assert.Equal(new[] { "Low", "High" }, experiment.Variables[ 0 ].PredefinedValueStrings);
			Assert.Equal(8.5, experiment.ActivitySettings.ActivityOnsetThreshold);
			// Compared as ARGB because a Color read back from its value is not equal to the named
			// Color.Red, whose equality also checks the name.
			Assert.Equal(Color.Red.ToArgb(), experiment.ActivitySettings.ShapeColor.ToArgb());
			Assert.Equal(2, experiment.ActivityTrials.Count);
			NZCActSActivityTrial trial = experiment.ActiveActivityTrial;
			// The active trial is restored as an object of the reopened experiment's own list.
			Assert.Same(experiment.ActivityTrials[ 1 ], trial);
			Assert.Equal("High", trial.GetIVValuesString(7));
			NZCActSActivityMeasurement loaded = trial.Subjects[ 0 ].Measurements[ 0 ];
			// Loading links each measurement back to its subject and that subject to its trial.
			Assert.Same(trial, loaded.Subject.Trial);
			Assert.Equal(new object[] { 2L, 5L, MeasurementAcquisitionStatus.Complete, new Rectangle(1, 2, 10, 10), 50.0, 1 },
				new object[] { loaded.StartFrame, loaded.StopFrame, loaded.AcquisitionStatus, loaded.ShapeBounds, loaded.BurstActivityPercentage, loaded.BurstCount });

			// the activity data comes from the data folder when the trial is selected
			Assert.False(trial.IsMeasurementDataLoaded);
			experiment.SelectActiveActivityTrial(trial);
			Assert.Equal(new List<double>() { 0, 4.25, 4, 0 }, loaded.ActivityValues);
		}

		[Fact]
		public void AddingSelectingAndRemovingTrialsSendTheirEventsInOrder()
		{
			NZCActSActivityTrial first = AddTrial("a.avi");
			NZCActSActivityTrial second = AddTrial("b.avi");
			// Each added trial publishes ItemsAdded once.
			Assert.Equal(new[] { ApplicationEvent.ItemsAdded, ApplicationEvent.ItemsAdded }, m_lstEvents.ToArray());

			m_lstEvents.Clear();
			Assert.True(m_experiment.SelectActiveActivityTrial(first));
			Assert.Equal(new[] { ApplicationEvent.SubjectsSwitched, ApplicationEvent.ActivityTrialSelected }, m_lstEvents.ToArray());
			// The first trial is active and the second follows it.
			Assert.True(m_experiment.IsThereANextTrialForMeasurementType(MeasurementType.VideoAnalysis));

			// removing an inactive trial changes no selection; removing the active one selects the first left
			m_lstEvents.Clear();
			m_experiment.RemoveActivityTrials(new List<NZCActSActivityTrial>() { second });
			Assert.Equal(new[] { ApplicationEvent.ItemsRemoved }, m_lstEvents.ToArray());
			// A third trial ensures that removing the active one leaves another trial to select.
			AddTrial("c.avi");
			m_lstEvents.Clear();
			m_experiment.RemoveActivityTrials(new List<NZCActSActivityTrial>() { first });
			Assert.Equal(new[] { ApplicationEvent.ItemsRemoved, ApplicationEvent.SubjectsSwitched, ApplicationEvent.ActivityTrialSelected }, m_lstEvents.ToArray());
			Assert.Equal("c.avi", Path.GetFileName(m_experiment.ActiveActivityTrial.VideoFilePath));
			// c.avi is the only trial left, so there is no next one, and moving to the next keeps
			// it active.
			Assert.False(m_experiment.IsThereANextTrialForMeasurementType(MeasurementType.VideoAnalysis));
			m_experiment.SelectNextTrialForMeasurementType(MeasurementType.VideoAnalysis);
			Assert.Equal("c.avi", Path.GetFileName(m_experiment.ActiveActivityTrial.VideoFilePath));
		}

		[Fact]
		public void RelinkingFindsMissingVideosInTheFolder()
		{
			// The video path points into a subfolder that is never created, so the file is
			// missing.
			NZCActSActivityTrial trial = AddTrial("gone/a.avi");
			m_experiment.SelectActiveActivityTrial(trial);
			Assert.True(m_experiment.AreThereMediaFilesMissingForMeasurementType(MeasurementType.VideoAnalysis));
			// An empty file of the same name in the searched folder is enough for the relink.
			File.WriteAllText(Path.Combine(m_strFolder, "a.avi"), string.Empty);
			m_lstEvents.Clear();
			m_experiment.UpdateMediaLocationForMeasurementType(MeasurementType.VideoAnalysis, m_strFolder);
			Assert.Equal(Path.Combine(m_strFolder, "a.avi"), trial.VideoFilePath);
			Assert.False(m_experiment.AreThereMediaFilesMissingForMeasurementType(MeasurementType.VideoAnalysis));
			Assert.Equal(new[] { ApplicationEvent.MediaFileRelinked, ApplicationEvent.MissingMediaFileLocationUpdated }, m_lstEvents.ToArray());
		}
	}
}
