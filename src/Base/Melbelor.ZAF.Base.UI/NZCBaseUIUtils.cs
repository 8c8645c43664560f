using System;
using System.Windows.Forms;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// Helpers shared by the user interface
	/// </summary>
	public static class NZCBaseUIUtils
	{
		/// <summary>
		/// The time of the frame as h:mm:ss.ff; the frame number itself when the rate is unknown
		/// </summary>
		public static string ConvertFrameNumberToTimeStampString( long lFrame, double dFrameRate )
		{
			return double.IsNaN(dFrameRate) ? lFrame.ToString() : TimeSpan.FromSeconds(lFrame / dFrameRate).ToString(@"h\:mm\:ss\.ff");
		}
	}

	/// <summary>
	/// The split container of the modules
	/// </summary>
	public class NZCBaseUICtrlSplitContainer : SplitContainer
	{
	}
}
