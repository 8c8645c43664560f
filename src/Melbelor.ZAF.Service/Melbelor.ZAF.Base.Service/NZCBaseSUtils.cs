using Melbelor.ZAF.Base.Service.DataClasses_1;

namespace Melbelor.ZAF.Base.Service
{
	/// <summary>
	/// Helpers shared by the modules
	/// </summary>
	public static class NZCBaseSUtils
	{
		/// <summary>
		/// Builds the measurement's shape, labelled and tagged with the measurement; null for a shape type it cannot build
		/// </summary>
		public static NZCBaseSShapeBase GenerateShapeFromMeasurement( NZCBaseSMeasurementBase measurement )
		{
			switch ( measurement.ShapeType )
			{
				case ShapeType.Ellipse:
					return new NZCBaseSShapeEllipse(measurement.Label, measurement.ShapeBounds) { Tag = measurement };
				default:
					return null;
			}
		}
	}
}
