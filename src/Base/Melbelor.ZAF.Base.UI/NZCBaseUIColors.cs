/*
 * Fixed background colours for grid cells and rows. The grid controllers use GridDefaultCell as
 * the grid background and GridReadOnlyCell for read-only columns. The other colours mark trial and
 * acquisition states.
 */
using System.Drawing;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// The colours of the grids' cells
	/// </summary>
	public static class NZCBaseUIColors
	{
		public static readonly Color GridDefaultCell = Color.White;
		/// <summary>
		/// Light grey, set apart from the white default so read-only cells stand out.
		/// </summary>
		public static readonly Color GridReadOnlyCell = Color.FromArgb(240, 240, 240);
		public static readonly Color ActiveTrial = Color.FromArgb(255, 255, 200);
		public static readonly Color MediaFileMissing = Color.FromArgb(255, 180, 180);
		public static readonly Color AcquisitionStatusNotAcquired = Color.FromArgb(255, 230, 160);
		public static readonly Color AcquisitionStatusPartiallyAcquired = Color.FromArgb(200, 230, 255);
		public static readonly Color AcquisitionStatusAcquired = Color.FromArgb(190, 240, 190);
		public static readonly Color AcquisitionNoSubjectsOrMeasurementsDefined = Color.FromArgb(230, 220, 255);
		public static readonly Color VideoError = Color.FromArgb(255, 150, 150);
	}
}
