using System;
using System.Drawing;

namespace Melbelor.ZAF.VideoSource
{
	/// <summary>
	/// Receives a decoded frame of a video source
	/// </summary>
	public delegate void FrameEventHandler( FrameEventArgs e );

	/// <summary>
	/// A decoded frame and its number
	/// </summary>
	public class FrameEventArgs : EventArgs
	{
		/// <summary>
		/// Creates the arguments for one frame
		/// </summary>
		public FrameEventArgs( Bitmap frame, long lFrameNumber )
		{
			Frame = frame;
			FrameNumber = lFrameNumber;
		}

		/// <summary>
		/// The 24bpp RGB frame; owned by the source and valid during the handler only (Clone() what you keep)
		/// </summary>
		public Bitmap Frame { get; }

		/// <summary>
		/// The 0-based number of the frame
		/// </summary>
		public long FrameNumber { get; }
	}
}
