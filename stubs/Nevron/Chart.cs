// Stand-in for the Nevron library, written for this project; not Nevron's code.
using Nevron.GraphicsCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nevron.Chart
{
	/// <summary>Called around the painting of a panel's content.</summary>
	public interface INPaintCallback
	{
		void OnBeforePaint(NPanel panel, NPanelPaintEventArgs eventArgs);
		void OnAfterPaint(NPanel panel, NPanelPaintEventArgs eventArgs);
	}

	/// <summary>Base class of painted panels.</summary>
	public class NPanel
	{
	}

	/// <summary>Arguments of a paint callback.</summary>
	public class NPanelPaintEventArgs : EventArgs
	{
		public NGraphics Graphics { get; }

		public NPanelPaintEventArgs(NGraphics graphics) { Graphics = graphics; }
	}

	/// <summary>The view of a chart control.</summary>
	public class NView
	{
		/// <summary>The owning control.</summary>
		public object Context { get; }

		public NView(object context) { Context = context; }
	}

	/// <summary>A chart plotting one line; X runs from 0 to max(1, n-1), Y from 0 to max(1, largest value).</summary>
	public class NChart : NPanel
	{
		/// <summary>The y value of each point; x is the index.</summary>
		public List<double> LineValues { get; set; } = new List<double>();

		/// <summary>Called before the line is drawn and after the chart is painted.</summary>
		public INPaintCallback PaintCallback { get; set; }

		/// <summary>The plot area of the last paint, in view coordinates.</summary>
		public NRectangleF PlotArea { get; internal set; }

		internal double XEnd => Math.Max(1, LineValues.Count - 1);
		internal double YEnd => Math.Max(1, LineValues.DefaultIfEmpty().Max());
	}

	/// <summary>Maps chart values to view coordinates; only X axis 2 and Y axis 0 exist.</summary>
	public class NScale2DToViewTransformation
	{
		private NChart m_chart;

		public NScale2DToViewTransformation(object context, NChart chart, int xAxisId, int yAxisId) { m_chart = chart; }

		/// <summary>Map the value to a point in the chart's plot area.</summary>
		public void Transform(NVector2DD vector, ref NPointF point)
		{
			NRectangleF area = m_chart.PlotArea;
			point.X = area.X + (float)(vector.X / m_chart.XEnd * area.Width);
			point.Y = area.Bottom - (float)(vector.Y / m_chart.YEnd * area.Height);
		}
	}
}
