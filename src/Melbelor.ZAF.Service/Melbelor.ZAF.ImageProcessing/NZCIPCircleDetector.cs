using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace Melbelor.ZAF.ImageProcessing
{
	/// <summary>
	/// Finds round embryos (their chorions) in a video frame with a gradient circle Hough transform
	/// </summary>
	public class NZCIPCircleDetector
	{
		#region Members

		// radial edge pixels per pixel of circumference
		private const double MinScore = 0.8;

		private int m_iWidth;
		private int m_iHeight;
		private int m_iMinRadius;
		private int m_iMaxRadius;
		private float[] m_arrGx;
		private float[] m_arrGy;
		private int[] m_arrVotes;

		#endregion Members

		#region Public Methods

		/// <summary>
		/// Prepares the buffers and the radius range for images of the given size
		/// </summary>
		public void Init( int iWidth, int iHeight )
		{
			m_iWidth = iWidth;
			m_iHeight = iHeight;
			m_iMinRadius = Math.Min(iWidth, iHeight) / 20;
			m_iMaxRadius = Math.Min(iWidth, iHeight) / 4;
			m_arrGx = new float[ iWidth * iHeight ];
			m_arrGy = new float[ iWidth * iHeight ];
			m_arrVotes = new int[ iWidth * iHeight ];
		}

		/// <summary>
		/// Finds the round embryos, appends the centre and radius of each and sets iCircles to their count
		/// </summary>
		public void ProcessImage( Bitmap bmpImage, ref int iCircles, List<Point> lstCenters, List<int> lstRadii )
		{
			int[] arrEdges = FindEdges(bmpImage);
			int w = m_iWidth;
			int[] v = m_arrVotes;

			// each edge pixel votes for the centres along its gradient, on both sides
			Array.Clear(v, 0, v.Length);
			foreach ( int i in arrEdges )
				for ( int s = -m_iMaxRadius; s <= m_iMaxRadius; s++ )
				{
					int x = (int)(i % w + s * m_arrGx[ i ] + 0.5f);
					int y = (int)(i / w + s * m_arrGy[ i ] + 0.5f);
					if ( Math.Abs(s) >= m_iMinRadius && x >= 0 && y >= 0 && x < w && y < m_iHeight )
						v[ y * w + x ]++;
				}

			// a centre must beat the mean vote by half the smallest radius
			int iMinVotes = m_iMinRadius / 2 + arrEdges.Length * 2 * ( m_iMaxRadius - m_iMinRadius ) / v.Length;
			List<Point> lstPeaks = new List<Point>();
			for ( int i = w + 1; i < v.Length - w - 1; i++ )
				if ( v[ i ] >= iMinVotes && v[ i ] >= v[ i - 1 ] && v[ i ] > v[ i + 1 ] && v[ i ] >= v[ i - w ] && v[ i ] > v[ i + w ] )
					lstPeaks.Add(new Point(i % w, i / w));
			lstPeaks.Sort(( a, b ) => v[ b.Y * w + b.X ].CompareTo(v[ a.Y * w + a.X ]));

			// strongest centres first; a circle is its radius with most radial edge pixels per circumference
			int iFirst = lstCenters.Count;
			int[] arrHistogram = new int[ 2 * m_iMaxRadius + 3 ];
			foreach ( Point ptCenter in lstPeaks )
			{
				Func<int, bool> overlaps = r => Enumerable.Range(iFirst, lstCenters.Count - iFirst).Any(k => Math.Pow(lstCenters[ k ].X - ptCenter.X, 2) + Math.Pow(lstCenters[ k ].Y - ptCenter.Y, 2) < Math.Pow(0.9 * ( r + lstRadii[ k ] ), 2));
				if ( overlaps(m_iMinRadius) )
					continue;

				Array.Clear(arrHistogram, 0, arrHistogram.Length);
				foreach ( int i in arrEdges )
				{
					int dx = i % w - ptCenter.X, dy = i / w - ptCenter.Y;
					if ( Math.Abs(dx) > m_iMaxRadius + 1 || Math.Abs(dy) > m_iMaxRadius + 1 )
						continue;
					float d = (float)Math.Sqrt(dx * dx + dy * dy);
					if ( Math.Abs(dx * m_arrGx[ i ] + dy * m_arrGy[ i ]) > 0.9f * d )
						arrHistogram[ (int)(d + 0.5f) ]++;
				}

				Func<int, double> score = r => ( arrHistogram[ r - 1 ] + arrHistogram[ r ] + arrHistogram[ r + 1 ] ) / ( 2 * Math.PI * r );
				int iRadius = Enumerable.Range(m_iMinRadius, m_iMaxRadius - m_iMinRadius + 1).OrderByDescending(score).First();
				if ( score(iRadius) >= MinScore && !overlaps(iRadius) )
				{
					lstCenters.Add(ptCenter);
					lstRadii.Add(iRadius);
				}
			}

			iCircles = lstCenters.Count - iFirst;
		}

		#endregion Public Methods

		#region Private Methods

		// Sobel gradient; returns the pixels stronger than mean + 1.5 sd, their gradients made unit length
		private int[] FindEdges( Bitmap bmpImage )
		{
			BitmapData data = bmpImage.LockBits(new Rectangle(Point.Empty, bmpImage.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			byte[] arrBytes = new byte[ 4 * m_arrVotes.Length ];
			Marshal.Copy(data.Scan0, arrBytes, 0, arrBytes.Length);
			bmpImage.UnlockBits(data);

			int w = m_iWidth;
			int[] g = new int[ m_arrVotes.Length ];
			for ( int i = 0; i < g.Length; i++ )
				g[ i ] = arrBytes[ 4 * i ] + arrBytes[ 4 * i + 1 ] + arrBytes[ 4 * i + 2 ];

			double dSum = 0, dSumSquares = 0;
			for ( int i = w + 1; i < g.Length - w - 1; i++ )
			{
				m_arrGx[ i ] = g[ i - w + 1 ] + 2 * g[ i + 1 ] + g[ i + w + 1 ] - g[ i - w - 1 ] - 2 * g[ i - 1 ] - g[ i + w - 1 ];
				m_arrGy[ i ] = g[ i + w - 1 ] + 2 * g[ i + w ] + g[ i + w + 1 ] - g[ i - w - 1 ] - 2 * g[ i - w ] - g[ i - w + 1 ];
				double dSquare = m_arrGx[ i ] * m_arrGx[ i ] + m_arrGy[ i ] * m_arrGy[ i ];
				dSum += Math.Sqrt(dSquare);
				dSumSquares += dSquare;
			}

			int n = g.Length - 2 * w - 2;
			double dMean = dSum / n;
			double dThreshold = dMean + 1.5 * Math.Sqrt(dSumSquares / n - dMean * dMean);

			List<int> lstEdges = new List<int>();
			for ( int i = w + 1; i < g.Length - w - 1; i++ )
			{
				float fMagnitude = (float)Math.Sqrt(m_arrGx[ i ] * m_arrGx[ i ] + m_arrGy[ i ] * m_arrGy[ i ]);
				if ( fMagnitude > dThreshold && i % w > 0 && i % w < w - 1 )
				{
					m_arrGx[ i ] /= fMagnitude;
					m_arrGy[ i ] /= fMagnitude;
					lstEdges.Add(i);
				}
			}
			return lstEdges.ToArray();
		}

		#endregion Private Methods
	}
}
