/*
 * Runs the activity measurement processor on a real video. The constructor has ffmpeg generate a
 * 30-frame clip in a temporary folder and adds one trial with two subjects, so each test puts its
 * measurements on subjects 0 and 1. Run opens the video, starts processing and waits up to 20
 * seconds for the Finished event through a ManualResetEvent, so that event may be raised on any
 * thread. The tests then check statuses, per-frame activity values and the data written into the
 * trial's measurement data folder.
 */
using Melbelor.ZAF.Activity.Service;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.VideoSource;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Melbelor.ZAF.Tests
{
	public class NZCActSActivityMeasurementProcessorTests : IDisposable
	{
		private string m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private NZCActSActivityExperiment m_experiment;
		private NZCActSActivityTrial m_trial;

		public NZCActSActivityMeasurementProcessorTests()
		{
			Directory.CreateDirectory(m_strFolder);
			// ffmpeg must be found on the PATH. WaitForExit makes sure the video is complete
			// before the trial is added.
			string strVideo = Path.Combine(m_strFolder, "v.avi");
			// 30 frames at 10 fps, 64x48, lossless: a white box moves 3 pixels a frame in the left half, a grey box stays in the right half
			Process.Start(new ProcessStartInfo("ffmpeg", "-v error -nostdin -f lavfi -i \"color=black:size=64x48:rate=10,format=rgb24," +
				"drawbox=x=44:y=20:w=8:h=8:color=gray:t=fill[b];color=white:size=8x8:rate=10,format=rgb24[w];[b][w]overlay=x='6+3*abs(mod(n\\,8)-4)':y=20:format=rgb\"" +
				" -t 3 -c:v ffv1 -pix_fmt bgr0 \"" + strVideo + "\"") { UseShellExecute = false }).WaitForExit();
			m_experiment = new NZCActSActivityExperiment() { FilePath = Path.Combine(m_strFolder, "e.xml") };
			m_trial = m_experiment.AddActivityTrial(strVideo);
			m_trial.AddSubjects(2, new List<Tuple<long, string>>());
		}

		public void Dispose()
		{
			Directory.Delete(m_strFolder, true);
		}

		/// <summary>
		/// The region is a 32 by 48 ellipse. An iLeft of 0 covers the left half, where the white
		/// box moves, and 32 covers the right half, which holds only the still grey box.
		/// </summary>
		private NZCActSActivityMeasurement Add( int iSubject, int iStart, int iStop, int iLeft )
		{
			Rectangle rc = new Rectangle(iLeft, 0, 32, 48);
			return m_trial.Subjects[ iSubject ].AddMeasurement(iStart, iStop, ShapeType.Ellipse, new List<Point>() { rc.Location, new Point(rc.Right, rc.Bottom) }, rc, null);
		}

		private bool Run( List<NZCActSActivityMeasurement> lstMeasurements, bool bCancel = false )
		{
			using ( NZCVsrcSVideoFileSource source = new NZCVsrcSVideoFileSource(m_trial.VideoFilePath) )
			using ( ManualResetEvent finished = new ManualResetEvent(false) )
			{
				NZCActSActivityMeasurementProcessor processor = new NZCActSActivityMeasurementProcessor();
				processor.Finished += ( s, e ) => finished.Set();
				processor.SetVideoFileSource(source);
				processor.ProcessMeasurements(lstMeasurements.Cast<NZCBaseSActivityMeasurementBase>().ToList());
				// Cancelling right after the call means processing may not even have begun;
				// Finished is still expected.
				if ( bCancel )
					processor.CancelProcessing();
				// False means Finished did not arrive within 20 seconds.
				return finished.WaitOne(20000);
			}
		}

		[Fact]
		public void MovingRegionGetsBurstsStillRegionNoneAndDataIsSaved()
		{
			// Frames 5 to 29 inclusive give 25 values, and frames 3 to 20 give 18.
			NZCActSActivityMeasurement moving = Add(0, 5, 29, 0), still = Add(1, 3, 20, 32);
			Assert.True(Run(new List<NZCActSActivityMeasurement>() { moving, still }));

			Assert.Equal(MeasurementAcquisitionStatus.Complete, moving.AcquisitionStatus);
			Assert.Equal(25, moving.ActivityValues.Count);
			// each frame 48 of the ellipse's ~1208 pixels turn black or white
			Assert.All(moving.ActivityValues, v => Assert.InRange(v, 9.9, 10.3));
			Assert.True(moving.BurstCount > 0);
			Assert.Equal(MeasurementAcquisitionStatus.Complete, still.AcquisitionStatus);
			Assert.Equal(Enumerable.Repeat(0.0, 18), still.ActivityValues);
			Assert.Equal(0, still.BurstCount);

			List<double> lstValues = moving.ActivityValues;
			moving.ActivityValues = new List<double>();
			// Clearing the values and loading them back from the data folder shows that processing
			// wrote them there.
			m_trial.LoadMeasurementData(m_experiment.GetTrialMeasurementDataFolder(MeasurementType.VideoAnalysis));
			Assert.Equal(lstValues, moving.ActivityValues);
		}

		[Fact]
		public void StopPastTheLastFrameIsMissingFramesAndTrialVideoError()
		{
			// The clip's last frame is 29, so a stop of 40 cannot be reached; the other
			// measurement still completes.
			NZCActSActivityMeasurement past = Add(0, 20, 40, 0), before = Add(1, 0, 10, 0);
			Assert.True(Run(new List<NZCActSActivityMeasurement>() { past, before }));

			Assert.Equal(MeasurementAcquisitionStatus.ErrorMissingFrames, past.AcquisitionStatus);
			Assert.Equal(MeasurementAcquisitionStatus.Complete, before.AcquisitionStatus);
			// The first value is 0 even though the moving box lies inside this region.
			Assert.Equal(0, before.ActivityValues[ 0 ]);
			// One measurement with missing frames is enough to make the whole trial a video error.
			Assert.Equal(AcquisitionStatus.VideoError, m_trial.AcquisitionStatus);
		}

		[Fact]
		public void CancelAndEmptyListStillFinish()
		{
			NZCActSActivityMeasurement measurement = Add(0, 0, 29, 0);
			Assert.True(Run(new List<NZCActSActivityMeasurement>() { measurement }, true));
			Assert.Equal(MeasurementAcquisitionStatus.Next, measurement.AcquisitionStatus);
			// A cancelled run leaves the measurement waiting as Next and writes no data folder.
			Assert.False(Directory.Exists(m_experiment.GetTrialMeasurementDataFolder(MeasurementType.VideoAnalysis)));

			Assert.True(Run(new List<NZCActSActivityMeasurement>()));
		}
	}
}
