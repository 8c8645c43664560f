/*
 * Holds the short interface texts as constants: labels, column headers, menu items, statuses and
 * button captions. As with any const, a changed value reaches only the assemblies that are rebuilt
 * against it.
 */
namespace Melbelor.ZAF.Text
{
	/// <summary>
	/// The short texts of the user interface
	/// </summary>
	public static class NZCTxtStrings
	{
		public const string AcquisitionStatusAcquired = "Acquired";
		public const string AcquisitionStatusNextAcquire = "Next: acquire";
		public const string AcquisitionStatusNextDetect = "Next: detect embryos";
		public const string AcquisitionStatusPartiallyAcquired = "Partially acquired";
		public const string AcquisitionStatusVideoErrorMissingFrames = "Video error: missing frames";
		public const string ActivityOffsetThreshold = "Activity offset threshold";
		public const string ActivityOnsetThreshold = "Activity onset threshold";
		public const string ActivitySettings = "Activity Settings";
		public const string AddSubjects = "Add Subjects";
		public const string ApplicationName = "Zebrafish Activity";
		public const string BurstActivityPercentage = "Burst activity (%)";
		public const string BurstCount = "Burst count";
		public const string BurstCountPerMinute = "Bursts per minute";
		public const string Cancel = "Cancel";
		public const string Chorion = "Chorion";
		public const string Color = "Color";
		public const string ContextMenuAddSubjects = "Add subjects...";
		public const string ContextMenuEditVariableValues = "Edit variable values...";
		public const string Description = "Description";
		public const string DotDotDot = "...";
		public const string DrawTemplateShapes = "Draw template shapes for the other subjects";
		public const string Duplicate = "Duplicate";
		public const string Duration = "Duration";
		public const string DurationInSeconds = "Duration (s)";
		/// <summary>
		/// An open-file dialog filter: pairs of display text and patterns split by '|', with
		/// several patterns in one entry split by ';'.
		/// </summary>
		public const string FilterVideoFiles = "Video files (*.avi;*.mp4;*.mov;*.mkv;*.wmv)|*.avi;*.mp4;*.mov;*.mkv;*.wmv|All files (*.*)|*.*";
		public const string Fit = "Fit";
		public const string FitToWindow = "Fit to window";
		/// <summary>
		/// Takes the count in {0}. It shares its name with a confirmation question in
		/// NZCTxtMessages but is a short label.
		/// </summary>
		public const string FormatDeleteMeasurements = "Delete {0} measurement(s)";
		public const string FormatDeleteSubjects = "Delete {0} subject(s)";
		public const string Frame = "Frame";
		public const string FrameRate = "Frame rate";
		public const string InactivityDurationInSeconds = "Inactivity duration (s)";
		public const string InactivityPercentage = "Inactivity (%)";
		public const string MeanBurstDurationInSeconds = "Mean burst duration (s)";
		public const string Measurement = "Measurement";
		/// <summary>
		/// These two labels give their unit as frames, unlike the duration labels, which use
		/// seconds.
		/// </summary>
		public const string MinimumInterPeakInterval = "Minimum inter-peak interval (frames)";
		public const string MinimumPeakDuration = "Minimum peak duration (frames)";
		/// <summary>
		/// A dash, distinct from the bracketed ValueUndefined text.
		/// </summary>
		public const string MissingValue = "-";
		public const string NumberOfSubjects = "Number of subjects";
		public const string OK = "OK";
		public const string Processing = "Processing";
		public const string Space = " ";
		public const string Start = "Start";
		public const string Status = "Status";
		public const string Stop = "Stop";
		public const string Subject = "Subject";
		public const string Subjects = "Subjects";
		public const string TotalBurstDurationInSeconds = "Total burst duration (s)";
		/// <summary>
		/// GetVariableValue of NZCBaseSSubjectBase returns this text when a subject has no value
		/// for a variable, so a stored value equal to it reads the same as no value.
		/// </summary>
		public const string ValueUndefined = "(undefined)";
		public const string VariableValues = "Variable Values";
		public const string VideoFile = "Video file";
		public const string ZoomIn = "Zoom in";
		public const string ZoomOut = "Zoom out";
	}
}
