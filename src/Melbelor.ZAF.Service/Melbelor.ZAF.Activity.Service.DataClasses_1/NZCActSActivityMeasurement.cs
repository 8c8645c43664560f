using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
	/// <summary>
	/// An embryo's activity measurement: its activity per frame, its bursts and the results that follow
	/// </summary>
	public class NZCActSActivityMeasurement : NZCBaseSActivityMeasurementBase
	{
		/// <summary>
		/// The measurement's ID, unique in the experiment; it keys the measurement's activity data
		/// </summary>
		public string ID { get; set; } = Guid.NewGuid().ToString();

		/// <summary>
		/// The subject measured
		/// </summary>
		[XmlIgnore]
		public NZCActSActivitySubject Subject { get; set; }

		/// <summary>
		/// A small image of the video frame when the measurement was made
		/// </summary>
		[XmlIgnore]
		public Bitmap Thumbnail { get; set; }

		/// <summary>
		/// The mediator of the subject's experiment
		/// </summary>
		public override NZCBaseSEventMediator EventMediator
		{
			get { return Subject != null && Subject.Trial != null && Subject.Trial.Experiment != null ? Subject.Trial.Experiment.EventMediator : null; }
		}

		/// <summary>
		/// The bursts found by CalculateResults: (absolute start frame, length in frames)
		/// </summary>
		[XmlIgnore]
		public List<Tuple<long, long>> Bursts { get; private set; } = new List<Tuple<long, long>>();

		#region Results

		/// <summary>Percentage of the measured frames in bursts</summary>
		public double BurstActivityPercentage { get; set; } = double.NaN;
		/// <summary>Percentage of the measured frames outside bursts</summary>
		public double InactivityPercentage { get; set; } = double.NaN;
		/// <summary>Time spent in bursts</summary>
		public double TotalBurstDurationInSeconds { get; set; } = double.NaN;
		/// <summary>Mean duration of a burst; NaN without bursts</summary>
		public double MeanBurstDurationInSeconds { get; set; } = double.NaN;
		/// <summary>Time spent outside bursts</summary>
		public double TotalInactivityDurationInSeconds { get; set; } = double.NaN;
		/// <summary>Number of bursts</summary>
		public int BurstCount { get; set; }
		/// <summary>Number of bursts per minute measured</summary>
		public double BurstCountPerMinute { get; set; } = double.NaN;

		#endregion Results

		/// <summary>
		/// Finds the bursts in the activity values and calculates the results from them and the trial's frame rate
		/// </summary>
		public void CalculateResults( double dOnsetThreshold, double dOffsetThreshold, int iMinimumInterPeaksInterval, int iMinimumPeakDuration )
		{
			// a burst starts where the activity reaches the onset and ends where it falls below the offset
			List<long[]> lstBursts = new List<long[]>();
			long[] burst = null;
			for ( int i = 0; i < ActivityValues.Count; i++ )
			{
				if ( burst == null && ActivityValues[ i ] >= dOnsetThreshold )
					burst = new long[] { i, i + 1 };
				else if ( burst != null && ActivityValues[ i ] < dOffsetThreshold )
				{
					lstBursts.Add(burst);
					burst = null;
				}
				if ( burst != null )
					burst[ 1 ] = i + 1;
			}
			if ( burst != null )
				lstBursts.Add(burst);

			// merge bursts closer than the interval, then drop those shorter than the duration
			for ( int i = lstBursts.Count - 1; i > 0; i-- )
				if ( lstBursts[ i ][ 0 ] - lstBursts[ i - 1 ][ 1 ] < iMinimumInterPeaksInterval )
				{
					lstBursts[ i - 1 ][ 1 ] = lstBursts[ i ][ 1 ];
					lstBursts.RemoveAt(i);
				}
			lstBursts.RemoveAll(b => b[ 1 ] - b[ 0 ] < iMinimumPeakDuration);
			Bursts = lstBursts.Select(b => new Tuple<long, long>(StartFrame + b[ 0 ], b[ 1 ] - b[ 0 ])).ToList();

			double dFrameRate = Subject.Trial.VideoFrameRate;
			long lFrames = ActivityValues.Count;
			long lBurstFrames = Bursts.Sum(b => b.Item2);
			BurstCount = Bursts.Count;
			BurstActivityPercentage = 100.0 * lBurstFrames / lFrames;
			InactivityPercentage = 100.0 - BurstActivityPercentage;
			TotalBurstDurationInSeconds = lBurstFrames / dFrameRate;
			TotalInactivityDurationInSeconds = ( lFrames - lBurstFrames ) / dFrameRate;
			MeanBurstDurationInSeconds = BurstCount > 0 ? TotalBurstDurationInSeconds / BurstCount : double.NaN;
			BurstCountPerMinute = BurstCount / ( lFrames / dFrameRate / 60.0 );

			SendMeasurementChanged();
		}
	}
}
