using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Text;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
	/// <summary>
	/// An embryo of a trial with its activity measurements
	/// </summary>
	public class NZCActSActivitySubject : NZCBaseSSubjectBase
	{
		/// <summary>
		/// The trial the subject is in
		/// </summary>
		[XmlIgnore]
		public NZCActSActivityTrial Trial { get; set; }

		/// <summary>
		/// The subject's measurements
		/// </summary>
		public List<NZCActSActivityMeasurement> Measurements { get; set; } = new List<NZCActSActivityMeasurement>();

		/// <summary>
		/// Adds a measurement of the given shape and frame range; sends ItemsAdded and MeasurementsAdded
		/// </summary>
		public NZCActSActivityMeasurement AddMeasurement( int iStartFrame, int iStopFrame, ShapeType shapeType, List<Point> lstShapePoints, Rectangle shapeBounds, Bitmap bmpThumbnail )
		{
			NZCActSActivityMeasurement measurement = new NZCActSActivityMeasurement()
			{
				Name = NZCTxtStrings.Chorion + NZCTxtStrings.Space + ( Measurements.Count + 1 ),
				Label = this.Name,
				StartFrame = iStartFrame,
				StopFrame = iStopFrame,
				ShapeType = shapeType,
				ShapePoints = lstShapePoints,
				ShapeBounds = shapeBounds,
				Thumbnail = bmpThumbnail,
				Subject = this
			};
			Measurements.Add(measurement);
			Trial.Experiment.EventMediator.Send(ApplicationEvent.ItemsAdded);
			Trial.Experiment.EventMediator.Send(ApplicationEvent.MeasurementsAdded, new NZCBaseSEventHint<NZCBaseSMeasurementBase>(measurement));
			return measurement;
		}

		/// <summary>
		/// Removes the measurement; sends ItemsRemoved and MeasurementsDeleted
		/// </summary>
		public void DeleteMeasurement( NZCActSActivityMeasurement measurement )
		{
			Measurements.Remove(measurement);
			Trial.Experiment.EventMediator.Send(ApplicationEvent.ItemsRemoved);
			Trial.Experiment.EventMediator.Send(ApplicationEvent.MeasurementsDeleted, new NZCBaseSEventHint<NZCBaseSMeasurementBase>(measurement));
		}

		/// <summary>
		/// Gives the measurement a new shape; sends MeasurementChanged
		/// </summary>
		public void UpdateMeasurementShape( NZCActSActivityMeasurement measurement, List<Point> lstShapePoints, Rectangle shapeBounds )
		{
			measurement.ShapePoints = lstShapePoints;
			measurement.ShapeBounds = shapeBounds;
			Trial.Experiment.EventMediator.Send(ApplicationEvent.MeasurementChanged, new NZCBaseSEventHint<NZCBaseSMeasurementBase>(measurement));
		}
	}
}
