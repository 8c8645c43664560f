/*
 * Holds the messages shown to the user as constants, and the Format ones are string.Format
 * patterns. Because they are const, each value is copied at build time into every assembly that
 * uses it, so a changed text reaches only the assemblies that are rebuilt.
 */
namespace Melbelor.ZAF.Text
{
	/// <summary>
	/// The messages shown to the user
	/// </summary>
	public static class NZCTxtMessages
	{
		public const string DetectingEmbryos = "Detecting embryos...";
		/// <summary>
		/// Takes two arguments: the measurement count first, then the subject count.
		/// </summary>
		public const string FormatDeleteSelection = "Delete the {0} selected measurement(s) and {1} selected subject(s)?";
		public const string FormatDeleteMeasurements = "Delete the {0} selected measurement(s)?";
		public const string FormatDeleteSubjects = "Delete the {0} selected subject(s) and their measurements?";
		/// <summary>
		/// Takes no argument, unlike its plural form below, which puts the video count in {0}.
		/// </summary>
		public const string FormatRemoveVideoFileFromExperiment = "Remove the selected video and its measurements from the experiment?";
		public const string FormatRemoveVideoFilesFromExperiment = "Remove the {0} selected videos and their measurements from the experiment?";
		public const string MeasurementStartAfterStop = "The start of a measurement must come before its stop.";
		public const string MeasurementStopBeforeStart = "The stop of a measurement must come after its start.";
		public const string MissingVideoFiles = "Some videos of this experiment are missing. Use 'Relink Videos...' to tell where they are now.";
		public const string NoExperimentFile = "Start the program with the experiment file as argument: it is opened, or created when it does not exist.";
		public const string SelectMissingActivityVideosFolder = "Select the folder that holds the missing videos.";
		public const string VideoErrorMissingFramesMultipleVideos = "Some videos could not deliver all frames; their measurements are marked as video errors.";
		public const string VideoErrorMissingFramesSingleVideo = "The video could not deliver all frames; its measurements are marked as video errors.";
	}
}
