using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
	/// <summary>
	/// A video of embryos with its subjects and their activity measurements
	/// </summary>
	public class NZCActSActivityTrial
	{
		/// <summary>
		/// The trial's ID, unique in the experiment; it names the trial's data file
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// The experiment the trial is in
		/// </summary>
		[XmlIgnore]
		public NZCActSActivityExperiment Experiment { get; set; }

		/// <summary>
		/// The video's path
		/// </summary>
		public string VideoFilePath { get; set; }

		/// <summary>
		/// Tells whether the video file exists
		/// </summary>
		public bool MediaFilePresent
		{
			get { return File.Exists(VideoFilePath); }
		}

		/// <summary>
		/// The video's frame rate; NaN when unknown
		/// </summary>
		public double VideoFrameRate { get; set; } = double.NaN;

		/// <summary>
		/// The video's number of frames
		/// </summary>
		public long VideoDurationInFrames { get; set; }

		/// <summary>
		/// The video's width in pixels
		/// </summary>
		public int VideoWidth { get; set; }

		/// <summary>
		/// The user's description of the trial
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// The trial's subjects
		/// </summary>
		public List<NZCActSActivitySubject> Subjects { get; set; } = new List<NZCActSActivitySubject>();

		/// <summary>
		/// Tells whether the activity data of the measurements is in memory
		/// </summary>
		[XmlIgnore]
		public bool IsMeasurementDataLoaded { get; set; }

		/// <summary>
		/// The trial's status, derived from its subjects' measurements
		/// </summary>
		public AcquisitionStatus AcquisitionStatus
		{
			get
			{
				if ( double.IsNaN(VideoFrameRate) )
					return AcquisitionStatus.Undefined;
				if ( Subjects.Count == 0 )
					return AcquisitionStatus.NoSubjectsDefined;
				List<NZCActSActivityMeasurement> lstMeasurements = Subjects.SelectMany(s => s.Measurements).ToList();
				if ( lstMeasurements.Count == 0 )
					return AcquisitionStatus.NoMeasurementsDefined;
				if ( lstMeasurements.Any(m => m.AcquisitionStatus == MeasurementAcquisitionStatus.ErrorMissingFrames) )
					return AcquisitionStatus.VideoError;
				if ( lstMeasurements.All(m => m.AcquisitionStatus == MeasurementAcquisitionStatus.Complete) )
					return AcquisitionStatus.AcquisitionCompleted;
				if ( lstMeasurements.Any(m => m.AcquisitionStatus == MeasurementAcquisitionStatus.Complete) )
					return AcquisitionStatus.PartiallyAcquired;
				return AcquisitionStatus.NotAcquired;
			}
		}

		/// <summary>
		/// The distinct values the trial's subjects have for the variable, comma separated
		/// </summary>
		public string GetIVValuesString( long lVariableID )
		{
			return string.Join(", ", Subjects.Where(s => s.HasVariableValue(lVariableID)).Select(s => s.GetVariableValue(lVariableID)).Distinct());
		}

		/// <summary>
		/// Adds subjects with the given variable values; sends ItemsAdded
		/// </summary>
		public List<NZCActSActivitySubject> AddSubjects( int iCount, List<Tuple<long, string>> lstValues )
		{
			List<NZCActSActivitySubject> lstNewSubjects = new List<NZCActSActivitySubject>();
			int iNumber = Subjects.Select(s => int.Parse(s.Name.Split(' ').Last())).DefaultIfEmpty(0).Max();
			for ( int i = 0; i < iCount; i++ )
			{
				NZCActSActivitySubject subject = new NZCActSActivitySubject() { Name = "Embryo " + ++iNumber, Trial = this };
				foreach ( Tuple<long, string> value in lstValues )
					subject.SetVariableValue(value.Item1, value.Item2);
				lstNewSubjects.Add(subject);
			}
			Subjects.AddRange(lstNewSubjects);
			Experiment.EventMediator.Send(ApplicationEvent.ItemsAdded);
			return lstNewSubjects;
		}

		/// <summary>
		/// Removes the subjects; sends ItemsRemoved, and MeasurementsDeleted if they had measurements
		/// </summary>
		public void DeleteSubjects( List<NZCActSActivitySubject> lstSubjects )
		{
			bool bHadMeasurements = lstSubjects.Any(s => s.Measurements.Count > 0);
			Subjects.RemoveAll(lstSubjects.Contains);
			Experiment.EventMediator.Send(ApplicationEvent.ItemsRemoved);
			if ( bHadMeasurements )
				Experiment.EventMediator.Send(ApplicationEvent.MeasurementsDeleted);
		}

		/// <summary>
		/// Removes all subjects
		/// </summary>
		public void DeleteAllSubjects()
		{
			DeleteSubjects(new List<NZCActSActivitySubject>(Subjects));
		}

		#region Measurement data

		private string GetDataFilePath( string strFolder )
		{
			return Path.Combine(strFolder, "Trial" + ID + ".txt");
		}

		/// <summary>
		/// Reads the measurements' activity data from the folder, where the trial has any
		/// </summary>
		public void LoadMeasurementData( string strFolder )
		{
			string strPath = GetDataFilePath(strFolder);
			if ( File.Exists(strPath) )
			{
				Dictionary<string, NZCActSActivityMeasurement> mapMeasurements = Subjects.SelectMany(s => s.Measurements).ToDictionary(m => m.ID);
				foreach ( string strLine in File.ReadAllLines(strPath) )
				{
					string[] astrParts = strLine.Split(' ');
					if ( mapMeasurements.ContainsKey(astrParts[ 0 ]) )
						mapMeasurements[ astrParts[ 0 ] ].ActivityValues = astrParts.Skip(1).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
				}
			}
			IsMeasurementDataLoaded = true;
		}

		/// <summary>
		/// Writes the measurements' activity data into the folder
		/// </summary>
		public void SaveMeasurementData( string strFolder )
		{
			Directory.CreateDirectory(strFolder);
			File.WriteAllLines(GetDataFilePath(strFolder), Subjects.SelectMany(s => s.Measurements).Where(m => m.ActivityValues.Count > 0)
				.Select(m => m.ID + " " + string.Join(" ", m.ActivityValues.Select(v => v.ToString("R", CultureInfo.InvariantCulture)))));
		}

		#endregion Measurement data
	}
}
