using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.VariableList.Service;
using Melbelor.ZAF.VideoSource;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
	/// <summary>
	/// An activity experiment: its variables, trials and settings, kept in one XML file and a data folder beside it
	/// </summary>
	public class NZCActSActivityExperiment
	{
		private NZCActSActivityTrial m_activeTrial;

		#region Stored

		/// <summary>
		/// The experiment's variables
		/// </summary>
		public List<NZCVlstSVariable> Variables { get; set; } = new List<NZCVlstSVariable>();

		/// <summary>
		/// The experiment's trials, in the order they were added
		/// </summary>
		public List<NZCActSActivityTrial> ActivityTrials { get; set; } = new List<NZCActSActivityTrial>();

		/// <summary>
		/// The burst-detection settings
		/// </summary>
		public NZCActSActivitySettings ActivitySettings { get; set; } = new NZCActSActivitySettings();

		/// <summary>
		/// The folder videos were last added from
		/// </summary>
		public string LastUsedMediaFolder { get; set; }

		/// <summary>
		/// The ID of the active trial, as stored; -1 for none
		/// </summary>
		public int ActiveActivityTrialID
		{
			get { return HasActiveActivityTrial ? m_activeTrial.ID : -1; }
			set { m_activeTrial = ActivityTrials.Find(t => t.ID == value); }
		}

		#endregion Stored

		/// <summary>
		/// The experiment file's path
		/// </summary>
		[XmlIgnore]
		public string FilePath { get; set; }

		/// <summary>
		/// Passes the experiment's events to the user interface
		/// </summary>
		[XmlIgnore]
		public NZCBaseSEventMediator EventMediator { get; } = new NZCBaseSEventMediator();

		#region Open and save

		/// <summary>
		/// Reads the experiment file and links its parts
		/// </summary>
		public static NZCActSActivityExperiment Open( string strFilePath )
		{
			NZCActSActivityExperiment experiment;
			using ( FileStream stream = File.OpenRead(strFilePath) )
				experiment = (NZCActSActivityExperiment)new XmlSerializer(typeof(NZCActSActivityExperiment)).Deserialize(stream);
			experiment.FilePath = strFilePath;
			foreach ( NZCActSActivityTrial trial in experiment.ActivityTrials )
			{
				trial.Experiment = experiment;
				foreach ( NZCActSActivitySubject subject in trial.Subjects )
				{
					subject.Trial = trial;
					subject.Measurements.ForEach(m => m.Subject = subject);
				}
			}
			return experiment;
		}

		/// <summary>
		/// Writes the experiment file, and the activity data of the trials that have it in memory
		/// </summary>
		public void Save()
		{
			using ( FileStream stream = File.Create(FilePath) )
				new XmlSerializer(typeof(NZCActSActivityExperiment)).Serialize(stream, this);
			foreach ( NZCActSActivityTrial trial in ActivityTrials.Where(t => t.IsMeasurementDataLoaded) )
				trial.SaveMeasurementData(GetTrialMeasurementDataFolder(MeasurementType.VideoAnalysis));
		}

		/// <summary>
		/// The folder of the trials' activity data, beside the experiment file
		/// </summary>
		public string GetTrialMeasurementDataFolder( MeasurementType measurementType )
		{
			return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), Path.GetFileNameWithoutExtension(FilePath) + "_data");
		}

		#endregion Open and save

		/// <summary>
		/// The variables of the given type selected for the measurement type
		/// </summary>
		public ReadOnlyCollection<NZCVlstSVariable> GetVariablesSelectedForMeasurementType( VariableType variableType, MeasurementType measurementType )
		{
			return Variables.Where(v => v.Type == variableType && v.MeasurementTypes.Contains(measurementType)).ToList().AsReadOnly();
		}

		#region Trials

		/// <summary>
		/// Tells whether a trial is active
		/// </summary>
		public bool HasActiveActivityTrial
		{
			get { return m_activeTrial != null; }
		}

		/// <summary>
		/// The trial shown and measured
		/// </summary>
		[XmlIgnore]
		public NZCActSActivityTrial ActiveActivityTrial
		{
			get { return m_activeTrial; }
		}

		/// <summary>
		/// Adds a trial for the video, with the video's size, rate and length; sends ItemsAdded
		/// </summary>
		public NZCActSActivityTrial AddActivityTrial( string strVideoFilePath )
		{
			NZCActSActivityTrial trial = new NZCActSActivityTrial()
			{
				ID = ActivityTrials.Select(t => t.ID + 1).DefaultIfEmpty(1).Max(),
				VideoFilePath = strVideoFilePath,
				Experiment = this,
				IsMeasurementDataLoaded = true
			};
			ReadVideoInformation(trial);
			ActivityTrials.Add(trial);
			EventMediator.Send(ApplicationEvent.ItemsAdded);
			return trial;
		}

		private static void ReadVideoInformation( NZCActSActivityTrial trial )
		{
			try
			{
				using ( NZCVsrcSVideoFileSource source = new NZCVsrcSVideoFileSource(trial.VideoFilePath) )
				{
					trial.VideoFrameRate = source.FrameRate;
					trial.VideoDurationInFrames = source.DurationInFrames;
					trial.VideoWidth = source.Width;
				}
			}
			catch ( Exception )
			{
				// not a video that can be read: the trial's status stays Undefined
			}
		}

		/// <summary>
		/// Removes the trials; when the active one goes, the first trial left becomes active
		/// </summary>
		public void RemoveActivityTrials( List<NZCActSActivityTrial> lstTrials )
		{
			ActivityTrials.RemoveAll(lstTrials.Contains);
			bool bActiveRemoved = HasActiveActivityTrial && lstTrials.Contains(m_activeTrial);
			if ( bActiveRemoved )
				m_activeTrial = ActivityTrials.FirstOrDefault();
			EventMediator.Send(ApplicationEvent.ItemsRemoved);
			if ( bActiveRemoved )
				SendActiveTrialSelected();
		}

		/// <summary>
		/// Makes the trial the active one and loads its activity data
		/// </summary>
		public bool SelectActiveActivityTrial( NZCActSActivityTrial trial )
		{
			if ( !ActivityTrials.Contains(trial) )
				return false;
			m_activeTrial = trial;
			SendActiveTrialSelected();
			return true;
		}

		private void SendActiveTrialSelected()
		{
			EventMediator.Send(ApplicationEvent.SubjectsSwitched);
			EventMediator.Send(ApplicationEvent.ActivityTrialSelected);
			if ( HasActiveActivityTrial && !m_activeTrial.IsMeasurementDataLoaded )
			{
				m_activeTrial.LoadMeasurementData(GetTrialMeasurementDataFolder(MeasurementType.VideoAnalysis));
				EventMediator.Send(ApplicationEvent.MeasurementDataLoaded);
			}
		}

		/// <summary>
		/// Tells whether a trial follows the active one
		/// </summary>
		public bool IsThereANextTrialForMeasurementType( MeasurementType measurementType )
		{
			return HasActiveActivityTrial && ActivityTrials.IndexOf(m_activeTrial) < ActivityTrials.Count - 1;
		}

		/// <summary>
		/// Makes the trial after the active one active, where there is one
		/// </summary>
		public void SelectNextTrialForMeasurementType( MeasurementType measurementType )
		{
			if ( IsThereANextTrialForMeasurementType(measurementType) )
				SelectActiveActivityTrial(ActivityTrials[ ActivityTrials.IndexOf(m_activeTrial) + 1 ]);
		}

		/// <summary>
		/// Tells whether a trial with its video present has measurements left to acquire
		/// </summary>
		public bool AreThereTrialsToBeAcquiredForMeasurement( MeasurementType measurementType )
		{
			return ActivityTrials.Any(t => t.MediaFilePresent && ( t.AcquisitionStatus == AcquisitionStatus.NotAcquired || t.AcquisitionStatus == AcquisitionStatus.PartiallyAcquired ));
		}

		#endregion Trials

		#region Media files

		/// <summary>
		/// The folder videos were last added from
		/// </summary>
		public string GetLastUsedMediaFolderForMeasurementType( MeasurementType measurementType )
		{
			return LastUsedMediaFolder;
		}

		/// <summary>
		/// Remembers the folder videos were last added from
		/// </summary>
		public void SetMeasurementTypeLastUsedMediaFolder( MeasurementType measurementType, string strFolder )
		{
			LastUsedMediaFolder = strFolder;
		}

		/// <summary>
		/// Tells whether a trial's video is missing
		/// </summary>
		public bool AreThereMediaFilesMissingForMeasurementType( MeasurementType measurementType )
		{
			return ActivityTrials.Any(t => !t.MediaFilePresent);
		}

		/// <summary>
		/// Relinks each trial whose video is missing to the file of that name in the folder, where there is one
		/// </summary>
		public void UpdateMediaLocationForMeasurementType( MeasurementType measurementType, string strFolder )
		{
			bool bActiveRelinked = false;
			foreach ( NZCActSActivityTrial trial in ActivityTrials.Where(t => !t.MediaFilePresent) )
			{
				string strPath = Path.Combine(strFolder, Path.GetFileName(trial.VideoFilePath));
				if ( File.Exists(strPath) )
				{
					trial.VideoFilePath = strPath;
					bActiveRelinked |= trial == m_activeTrial;
				}
			}
			if ( bActiveRelinked )
				EventMediator.Send(ApplicationEvent.MediaFileRelinked);
			EventMediator.Send(ApplicationEvent.MissingMediaFileLocationUpdated);
		}

		#endregion Media files
	}
}
