using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
	/// <summary>
	/// A measurement of a subject: a shape on the video between a start and a stop frame
	/// </summary>
	public abstract class NZCBaseSMeasurementBase
	{
		private long m_lStartFrame;
		private long m_lStopFrame;
		private MeasurementAcquisitionStatus m_status;

		/// <summary>
		/// The measurement's name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The text drawn beside the measurement's shape
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// The first frame measured; a change makes an acquired measurement Next again
		/// </summary>
		public long StartFrame
		{
			get { return m_lStartFrame; }
			set { m_lStartFrame = value; OnRangeChanged(); }
		}

		/// <summary>
		/// The last frame measured; a change makes an acquired measurement Next again
		/// </summary>
		public long StopFrame
		{
			get { return m_lStopFrame; }
			set { m_lStopFrame = value; OnRangeChanged(); }
		}

		/// <summary>
		/// The measurement's acquisition status
		/// </summary>
		public MeasurementAcquisitionStatus AcquisitionStatus
		{
			get { return m_status; }
			set { m_status = value; SendMeasurementChanged(); }
		}

		/// <summary>
		/// The kind of shape
		/// </summary>
		public ShapeType ShapeType { get; set; }

		/// <summary>
		/// The points that define the shape, in video pixels
		/// </summary>
		public List<Point> ShapePoints { get; set; }

		/// <summary>
		/// The rectangle around the shape, in video pixels
		/// </summary>
		public Rectangle ShapeBounds { get; set; }

		/// <summary>
		/// The mediator that hears of the measurement's changes; null while it is not part of an experiment
		/// </summary>
		[XmlIgnore]
		public abstract NZCBaseSEventMediator EventMediator { get; }

		/// <summary>
		/// Sends MeasurementChanged for this measurement
		/// </summary>
		protected void SendMeasurementChanged()
		{
			if ( EventMediator != null )
				EventMediator.Send(ApplicationEvent.MeasurementChanged, new NZCBaseSEventHint<NZCBaseSMeasurementBase>(this));
		}

		private void OnRangeChanged()
		{
			m_status = MeasurementAcquisitionStatus.Next;
			SendMeasurementChanged();
		}
	}

	/// <summary>
	/// A measurement whose acquisition gives the activity value of each frame from start to stop
	/// </summary>
	public abstract class NZCBaseSActivityMeasurementBase : NZCBaseSMeasurementBase
	{
		/// <summary>
		/// The activity of each frame from StartFrame on (kept in the trial's data file, not in the experiment file)
		/// </summary>
		[XmlIgnore]
		public List<double> ActivityValues { get; set; } = new List<double>();
	}
}
