/*
 * Tests the video file source against a tiny lossless clip that ffmpeg writes into a fresh temp
 * folder for each test instance. xUnit builds the class once per test, and Dispose removes the
 * folder afterwards. The tests check the probed length, rate and size, and that FrameArrived
 * delivers pixels matching the requested frame on steps and jumps. They also cover moves past the
 * last frame and a file with no video. ffmpeg must be on the PATH.
 */
using Melbelor.ZAF.VideoSource;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

namespace Melbelor.ZAF.Tests
{
	public class NZCVsrcSVideoFileSourceTests : IDisposable
	{
		/// <summary>
		/// A GUID folder name keeps each test instance's files apart.
		/// </summary>
		private string m_strFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private string m_strVideo;

		public NZCVsrcSVideoFileSourceTests()
		{
			Directory.CreateDirectory(m_strFolder);
			m_strVideo = Path.Combine(m_strFolder, "v.avi");
			// 50 frames at 10 fps, 62x46 (stride padding), lossless: R = 5 * frame, G = 4 * x, B = 5 * y
			Process.Start(new ProcessStartInfo("ffmpeg", "-v error -nostdin -f lavfi -i nullsrc=size=62x46:rate=10,format=gbrp," +
				"geq=r=N*5:g=X*4:b=Y*5 -t 5 -c:v ffv1 -pix_fmt bgr0 \"" + m_strVideo + "\"") { UseShellExecute = false }).WaitForExit();
		}

		public void Dispose()
		{
			Directory.Delete(m_strFolder, true);
		}

		[Fact]
		public void ProbesAndDeliversTheAskedFrameInOrderAndAfterJumps()
		{
			using ( NZCVsrcSVideoFileSource source = new NZCVsrcSVideoFileSource(m_strVideo) )
			{
				Assert.Equal(new double[] { 50, 10, 62, 46 }, new double[] { source.DurationInFrames, source.FrameRate, source.Width, source.Height });
				Color[] aColors = null;
				// Each arrival overwrites aColors, so the assert sees only the most recently
				// delivered frame.
				source.FrameArrived += e => aColors = new[] { e.Frame.GetPixel(0, 0), e.Frame.GetPixel(61, 45), e.Frame.GetPixel(30, 0) };
				// next, skip a few, far ahead, back, last
				foreach ( long lFrame in new long[] { 3, 4, 7, 40, 3, 49 } )
				{
					Assert.True(source.MoveToFrame(lFrame));
					Assert.Equal(lFrame, source.CurrentFrame);
					int iR = (int)lFrame * 5;
					// For frame 40, R is 200. Pixel (61,45) gives G=244 and B=225, and pixel
					// (30,0) gives G=120 and B=0.
					Assert.Equal(new[] { Color.FromArgb(iR, 0, 0), Color.FromArgb(iR, 244, 225), Color.FromArgb(iR, 120, 0) }, aColors);
				}
			}
		}

		[Fact]
		public void FramePastTheEndIsMissingUnlessHandledAtEnd()
		{
			using ( NZCVsrcSVideoFileSource source = new NZCVsrcSVideoFileSource(m_strVideo) )
			{
				source.SetHandleAtEnd(false);
				Assert.True(source.MoveToFrame(49));
				// Frames are numbered 0 to 49, so 50 is one past the end.
				Assert.False(source.MoveToFrame(50));
				Assert.False(source.MoveToFrame(75));
				Assert.Equal(49, source.CurrentFrame);
				source.SetHandleAtEnd(true);
				// With end handling on, a move past the end reports success but stays on frame 49.
				Assert.True(source.MoveToFrame(75));
				Assert.Equal(49, source.CurrentFrame);
			}
		}

		[Fact]
		public void OpeningAFileWithoutVideoThrows()
		{
			string strFile = Path.Combine(m_strFolder, "x.avi");
			File.WriteAllText(strFile, "no video");
			Assert.ThrowsAny<Exception>(() => new NZCVsrcSVideoFileSource(strFile));
		}
	}
}
