using System.Windows.Forms;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.VideoSource;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// What the main window offers its modules, grids and dialogs
	/// </summary>
	public interface NZIBaseUIMainInterface
	{
		/// <summary>
		/// The open experiment
		/// </summary>
		NZCActSActivityExperiment Experiment { get; }

		/// <summary>
		/// The main window
		/// </summary>
		Form MainForm { get; }

		/// <summary>
		/// The video of the active trial; null when none is loaded
		/// </summary>
		NZCVsrcSVideoFileSource VideoFileSource { get; }

		/// <summary>
		/// True while an acquisition runs; the controls that change data are disabled then
		/// </summary>
		bool IsAcquisitionStarted { get; set; }
	}
}
