using System.Collections.Generic;
using System.Drawing;
using Melbelor.ZAF.Base.Service;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
	/// <summary>
	/// A shape drawn on the video, usually the shape of a measurement (its Tag)
	/// </summary>
	public abstract class NZCBaseSShapeBase
	{
		/// <summary>
		/// The kind of shape
		/// </summary>
		public abstract ShapeType ShapeType { get; }

		/// <summary>
		/// The points that define the shape, in video pixels
		/// </summary>
		public List<Point> ShapePoints { get; protected set; }

		/// <summary>
		/// The rectangle around the shape, in video pixels
		/// </summary>
		public Rectangle ShapeBounds { get; protected set; }

		/// <summary>
		/// The text drawn beside the shape
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// The object the shape stands for, usually its measurement
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Returns a copy of the shape without its Tag
		/// </summary>
		public abstract NZCBaseSShapeBase Clone();

		/// <summary>
		/// Moves the shape by the given offset
		/// </summary>
		public void ApplyOffset( Size offset )
		{
			ShapeBounds = new Rectangle(ShapeBounds.Location + offset, ShapeBounds.Size);
			ShapePoints = ShapePoints.ConvertAll(pt => pt + offset);
		}
	}

	/// <summary>
	/// An ellipse inside its bounding rectangle; its points are the rectangle's corners
	/// </summary>
	public class NZCBaseSShapeEllipse : NZCBaseSShapeBase
	{
		/// <summary>
		/// Creates the ellipse that fills the given rectangle
		/// </summary>
		public NZCBaseSShapeEllipse( string strLabel, Rectangle bounds )
		{
			Label = strLabel;
			ShapeBounds = bounds;
			ShapePoints = new List<Point>() { bounds.Location, new Point(bounds.Right, bounds.Bottom) };
		}

		/// <summary>
		/// The kind of shape
		/// </summary>
		public override ShapeType ShapeType
		{
			get { return ShapeType.Ellipse; }
		}

		/// <summary>
		/// Returns a copy of the ellipse without its Tag
		/// </summary>
		public override NZCBaseSShapeBase Clone()
		{
			return new NZCBaseSShapeEllipse(Label, ShapeBounds);
		}
	}
}
