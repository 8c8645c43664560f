/*
 * Checks the circle detector on drawn images: two filled discs and one ring on white must each be
 * found, with centre and radius within 3 pixels, and a blank image must give none. Detect
 * initialises the detector with the image size and receives centres and radii in parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Melbelor.ZAF.ImageProcessing;
using Xunit;

namespace Melbelor.ZAF.Tests
{
	public class NZCIPCircleDetectorTests
	{
		private static List<int> Detect( Bitmap bmpImage, List<Point> lstCenters )
		{
			NZCIPCircleDetector detector = new NZCIPCircleDetector();
			detector.Init(bmpImage.Width, bmpImage.Height);
			// Starts at -1, so the assert shows that the detector set the count, which must equal
			// the number of centres.
			int iCircles = -1;
			List<int> lstRadii = new List<int>();
			detector.ProcessImage(bmpImage, ref iCircles, lstCenters, lstRadii);
			Assert.Equal(lstCenters.Count, iCircles);
			return lstRadii;
		}

		[Fact]
		public void FindsDrawnDiscsAndRings()
		{
			// Centre x, centre y and radius of each shape drawn below: a disc of radius 30, a
			// 3-pixel ring of radius 40 and a disc of radius 35.
			int[,] arrCircles = { { 60, 70, 30 }, { 160, 150, 40 }, { 260, 80, 35 } };
			List<Point> lstCenters = new List<Point>();
			List<int> lstRadii;
			using ( Bitmap bmp = new Bitmap(320, 240) )
			{
				using ( Graphics g = Graphics.FromImage(bmp) )
				{
					g.Clear(Color.White);
					g.FillEllipse(Brushes.DimGray, 30, 40, 60, 60);
					g.DrawEllipse(new Pen(Color.Black, 3), 120, 110, 80, 80);
					g.FillEllipse(Brushes.Black, 225, 45, 70, 70);
				}
				lstRadii = Detect(bmp, lstCenters);
			}

			Assert.Equal(3, lstCenters.Count);
			for ( int k = 0; k < 3; k++ )
				Assert.Contains(lstCenters, pt => Math.Abs(pt.X - arrCircles[ k, 0 ]) <= 3 && Math.Abs(pt.Y - arrCircles[ k, 1 ]) <= 3
					&& Math.Abs(lstRadii[ lstCenters.IndexOf(pt) ] - arrCircles[ k, 2 ]) <= 3);
		}

		[Fact]
		public void FindsNothingInBlankImage()
		{
			using ( Bitmap bmp = new Bitmap(320, 240) )
			using ( Graphics g = Graphics.FromImage(bmp) )
			{
				g.Clear(Color.White);
				Assert.Empty(Detect(bmp, new List<Point>()));
			}
		}
	}
}
