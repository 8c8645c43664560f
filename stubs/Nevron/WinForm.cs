// Stand-in for the Nevron library, written for this project; not Nevron's code.
using Nevron.GraphicsCore;
using System.Drawing;
using System.Windows.Forms;

namespace Nevron.Chart.WinForm
{
	/// <summary>A control painting one chart with its axes and line.</summary>
	public class NChartControl : Control
	{
		/// <summary>The charts; there is one.</summary>
		public NChart[] Charts { get; } = { new NChart() };

		/// <summary>The view, whose Context is passed to transformations.</summary>
		public NView View { get; }

		public NChartControl()
		{
			View = new NView(this);
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			NChart chart = Charts[0];
			g.Clear(Color.White);
			chart.PlotArea = new NRectangleF(40, 10, Width - 50, Height - 30);
			NRectangleF area = chart.PlotArea;
			NScale2DToViewTransformation transformation = new NScale2DToViewTransformation(View.Context, chart, 2, 0);
			NPanelPaintEventArgs args = new NPanelPaintEventArgs(new NGraphics(g));

			g.DrawLine(Pens.Black, area.X, area.Y, area.X, area.Bottom);
			g.DrawLine(Pens.Black, area.X, area.Bottom, area.RightTop.X, area.Bottom);
			StringFormat sfCenter = new StringFormat { Alignment = StringAlignment.Center };
			StringFormat sfFar = new StringFormat { Alignment = StringAlignment.Far };
			for ( int i = 0; i <= 4; i++ )
			{
				double dX = chart.XEnd * i / 4, dY = chart.YEnd * i / 4;
				NPointF pt = new NPointF();
				transformation.Transform(new NVector2DD(dX, dY), ref pt);
				g.DrawLine(Pens.Black, pt.X, area.Bottom, pt.X, area.Bottom + 3);
				g.DrawLine(Pens.Black, area.X - 3, pt.Y, area.X, pt.Y);
				g.DrawString(dX.ToString("0.##"), Font, Brushes.Black, new RectangleF(pt.X - 30, area.Bottom + 3, 60, 16), sfCenter);
				g.DrawString(dY.ToString("0.##"), Font, Brushes.Black, new RectangleF(0, pt.Y - 7, area.X - 3, 16), sfFar);
			}

			chart.PaintCallback?.OnBeforePaint(chart, args);
			if ( chart.LineValues.Count > 1 )
			{
				PointF[] arrPoints = new PointF[chart.LineValues.Count];
				for ( int i = 0; i < arrPoints.Length; i++ )
				{
					NPointF pt = new NPointF();
					transformation.Transform(new NVector2DD(i, chart.LineValues[i]), ref pt);
					arrPoints[i] = new PointF(pt.X, pt.Y);
				}
				g.DrawLines(Pens.Blue, arrPoints);
			}
			chart.PaintCallback?.OnAfterPaint(chart, args);
		}
	}
}

namespace Nevron.UI.WinForm.Controls
{
	/// <summary>A horizontal separator line.</summary>
	public class NLineControl : Control
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawLine(SystemPens.ControlDark, 0, Height / 2, Width, Height / 2);
		}
	}
}
