/*
 * Turns each activity measurement into one value per video frame. A background thread steps
 * through the frames, and a FrameArrived handler copies each frame into a packed byte buffer. Each
 * measurement's ellipse mask picks the pixels whose change in grey from the previous frame is
 * averaged. At its stop frame a measurement gets its values, the Complete status and its results.
 * A frame that cannot be reached marks the unfinished measurements ErrorMissingFrames, and
 * Finished is raised on the worker thread at the end.
 */
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.VideoSource;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Melbelor.ZAF.Activity.Service
{
	/// <summary>
	/// Acquires the activity values of a trial's measurements from its video on a background thread
	/// </summary>
	public class NZCActSActivityMeasurementProcessor
	{
		#region Private

		private NZCVsrcSVideoFileSource m_videoFileSource;
		private CancellationTokenSource m_cancellation;

		#endregion Private

		#region Public

		/// <summary>
		/// Raised on the worker thread once per ProcessMeasurements call, when done or cancelled
		/// </summary>
		public event EventHandler Finished;

		/// <summary>
		/// Sets the video the measurements are read from
		/// </summary>
		public void SetVideoFileSource( NZCVsrcSVideoFileSource videoFileSource )
		{
			m_videoFileSource = videoFileSource;
		}

		/// <summary>
		/// Starts acquiring the measurements, all of one trial, on a new background thread
		/// </summary>
		public void ProcessMeasurements( List<NZCBaseSActivityMeasurementBase> lstMeasurements )
		{
			// Each call gets a new source, so CancelProcessing reaches only the thread of the
			// latest call.
			m_cancellation = new CancellationTokenSource();
			CancellationToken token = m_cancellation.Token;
			new Thread(() =>
			{
				if ( lstMeasurements.Count > 0 )
					Process(lstMeasurements.Cast<NZCActSActivityMeasurement>().ToList(), token);
				Finished?.Invoke(this, EventArgs.Empty);
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Asks the worker to stop after the current frame, without waiting for it
		/// </summary>
		public void CancelProcessing()
		{
			m_cancellation.Cancel();
		}

		#endregion Public

		#region Private Methods

		private void Process( List<NZCActSActivityMeasurement> lstMeasurements, CancellationToken token )
		{
			NZCVsrcSVideoFileSource source = m_videoFileSource;
			// The trial, the settings and the save folder come from the first measurement alone,
			// so the list must hold one trial's measurements.
			NZCActSActivityTrial trial = lstMeasurements[ 0 ].Subject.Trial;
			NZCActSActivitySettings settings = trial.Experiment.ActivitySettings;
			int iRowBytes = source.Width * 3;
			byte[] abFrame = new byte[ iRowBytes * source.Height ];
			FrameEventHandler handler = e =>
			{
				BitmapData data = e.Frame.LockBits(new Rectangle(Point.Empty, e.Frame.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				// Rows are copied one at a time because Stride is padded to a multiple of 4 bytes.
				// At width 101 a row holds 303 bytes but Stride is 304, and abFrame keeps 303
				// bytes per row to match the offsets from CreateMask.
				for ( int y = 0; y < source.Height; y++ )
					Marshal.Copy(data.Scan0 + y * data.Stride, abFrame, y * iRowBytes, iRowBytes);
				e.Frame.UnlockBits(data);
			};

			List<int[]> lstMasks = lstMeasurements.Select(m => CreateMask(m.ShapeBounds, source.Width, source.Height)).ToList();
			int[][] aaiPrevious = new int[ lstMeasurements.Count ][];
			List<double>[] alstValues = lstMeasurements.Select(m => new List<double>()).ToArray();
			long lLast = lstMeasurements.Max(m => m.StopFrame);

			source.SetHandleAtEnd(false);
			source.FrameArrived += handler;
			// Starting one frame before the earliest start gives every measurement a previous
			// frame for its first difference. The token is checked only here, once per frame.
			for ( long lFrame = Math.Max(0, lstMeasurements.Min(m => m.StartFrame) - 1); lFrame <= lLast && !token.IsCancellationRequested; lFrame++ )
			{
				// The code below reads abFrame straight after this call, so it relies on the
				// handler having filled the buffer with lFrame.
				if ( !source.MoveToFrame(lFrame) )
				{
					// Measurements that already finished keep Complete. Every other measurement is
					// marked, including those that have not started yet.
					foreach ( NZCActSActivityMeasurement measurement in lstMeasurements.Where(m => m.StopFrame >= lFrame) )
						measurement.AcquisitionStatus = MeasurementAcquisitionStatus.ErrorMissingFrames;
					break;
				}
				for ( int i = 0; i < lstMeasurements.Count; i++ )
				{
					NZCActSActivityMeasurement measurement = lstMeasurements[ i ];
					// Frame StartFrame - 1 only records grey values as the baseline.
					if ( lFrame < measurement.StartFrame - 1 || lFrame > measurement.StopFrame )
						continue;
					int[] aiGrey = lstMasks[ i ].Select(o => abFrame[ o ] + abFrame[ o + 1 ] + abFrame[ o + 2 ]).ToArray();
					if ( lFrame >= measurement.StartFrame )
						alstValues[ i ].Add(lFrame == 0 ? 0 : aiGrey.Select(( g, j ) => Math.Abs(g - aaiPrevious[ i ][ j ])).Sum() / ( 3.0 * aiGrey.Length ));
					aaiPrevious[ i ] = aiGrey;
					if ( lFrame == measurement.StopFrame )
					{
						// The list holds StopFrame - StartFrame + 1 values, the first one for
						// StartFrame. Setting the status sends MeasurementChanged on this worker
						// thread.
						measurement.ActivityValues = alstValues[ i ];
						measurement.AcquisitionStatus = MeasurementAcquisitionStatus.Complete;
						measurement.CalculateResults(settings.ActivityOnsetThreshold, settings.ActivityOffsetThreshold, settings.MinimimumInterPeaksInterval, settings.MinimumPeakDuration);
					}
				}
			}
			source.FrameArrived -= handler;

			// A cancelled run saves nothing, but a run that was stopped by missing frames still
			// saves.
			if ( !token.IsCancellationRequested )
				trial.SaveMeasurementData(trial.Experiment.GetTrialMeasurementDataFolder(MeasurementType.VideoAnalysis));
		}

		// offsets of the pixels whose centre is in the ellipse, in a frame of 3 bytes a pixel without padding
		private static int[] CreateMask( Rectangle rc, int iWidth, int iHeight )
		{
			List<int> lstOffsets = new List<int>();
			double dRx = rc.Width / 2.0, dRy = rc.Height / 2.0;
			// Clipping to the frame keeps every offset inside abFrame, and an empty rectangle
			// gives no offsets.
			for ( int y = Math.Max(0, rc.Top); y < Math.Min(iHeight, rc.Bottom); y++ )
				for ( int x = Math.Max(0, rc.Left); x < Math.Min(iWidth, rc.Right); x++ )
				{
					// Pixel centres are scaled by the ellipse's radii. For a 4x4 rectangle at
					// (0,0), pixel (0,0) gives 0.75² + 0.75² = 1.125 and is left out, while pixel
					// (1,0) gives 0.0625 + 0.5625 = 0.625 and is kept, so 12 of the 16 pixels
					// count.
					double dX = ( x + 0.5 - rc.Left - dRx ) / dRx, dY = ( y + 0.5 - rc.Top - dRy ) / dRy;
					if ( dX * dX + dY * dY <= 1 )
						lstOffsets.Add(( y * iWidth + x ) * 3);
				}
			return lstOffsets.ToArray();
		}

		#endregion Private Methods
	}
}
