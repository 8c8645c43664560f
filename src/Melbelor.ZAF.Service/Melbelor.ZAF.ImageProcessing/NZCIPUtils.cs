using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Melbelor.ZAF.ImageProcessing
{
	/// <summary>
	/// Small image helpers
	/// </summary>
	public static class NZCIPUtils
	{
		/// <summary>
		/// Returns a new copy of the bitmap whose longer side is iSize pixels, keeping the aspect ratio
		/// </summary>
		public static Bitmap ResizeBitmap( Bitmap bmpSource, int iSize )
		{
			double dScale = (double)iSize / Math.Max(bmpSource.Width, bmpSource.Height);
			Bitmap bmpResult = new Bitmap((int)Math.Round(bmpSource.Width * dScale), (int)Math.Round(bmpSource.Height * dScale));
			using ( Graphics g = Graphics.FromImage(bmpResult) )
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(bmpSource, 0, 0, bmpResult.Width, bmpResult.Height);
			}
			return bmpResult;
		}
	}
}
