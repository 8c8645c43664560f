// Stand-in for the Nevron library, written for this project; not Nevron's code.
using System.Drawing;

namespace Nevron.GraphicsCore
{
	/// <summary>A point in view coordinates.</summary>
	public struct NPointF
	{
		public float X, Y;

		public NPointF(float x, float y) { X = x; Y = y; }
	}

	/// <summary>A rectangle in view coordinates.</summary>
	public struct NRectangleF
	{
		public float X, Y, Width, Height;

		public NRectangleF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }

		public NPointF RightTop => new NPointF(X + Width, Y);
		public float Bottom => Y + Height;
	}

	/// <summary>A point in scale (axis) coordinates.</summary>
	public struct NVector2DD
	{
		public double X, Y;

		public NVector2DD(double x, double y) { X = x; Y = y; }
	}

	/// <summary>The color of a line.</summary>
	public class NStrokeStyle
	{
		public Color Color { get; }

		public NStrokeStyle(Color color) { Color = color; }
	}

	/// <summary>The color of a filled area.</summary>
	public class NColorFillStyle
	{
		public Color Color { get; }

		public NColorFillStyle(Color color) { Color = color; }
	}

	/// <summary>Draws with Nevron styles on a System.Drawing.Graphics.</summary>
	public class NGraphics
	{
		private Graphics m_graphics;

		public NGraphics(Graphics graphics) { m_graphics = graphics; }

		/// <summary>Fill the rectangle and draw its outline.</summary>
		public void PaintRectangle(NColorFillStyle fill, NStrokeStyle stroke, NRectangleF rect)
		{
			using ( Brush brush = new SolidBrush(fill.Color) )
				m_graphics.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
			using ( Pen pen = new Pen(stroke.Color) )
				m_graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>Draw a line from p1 to p2.</summary>
		public void DrawLine(NStrokeStyle stroke, NPointF p1, NPointF p2)
		{
			using ( Pen pen = new Pen(stroke.Color) )
				m_graphics.DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
		}
	}
}
