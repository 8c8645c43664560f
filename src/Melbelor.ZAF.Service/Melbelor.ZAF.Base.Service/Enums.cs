namespace Melbelor.ZAF.Base.Service
{
	/// <summary>
	/// The kinds of measurement an experiment holds
	/// </summary>
	public enum MeasurementType
	{
		VideoAnalysis
	}

	/// <summary>
	/// The acquisition status of a trial, derived from its measurements
	/// </summary>
	public enum AcquisitionStatus
	{
		Undefined,
		NotAcquired,
		PartiallyAcquired,
		AcquisitionCompleted,
		NoSubjectsDefined,
		NoMeasurementsDefined,
		VideoError
	}

	/// <summary>
	/// The acquisition status of one measurement
	/// </summary>
	public enum MeasurementAcquisitionStatus
	{
		Next,
		Complete,
		ErrorMissingFrames
	}

	/// <summary>
	/// The shapes a measurement can have
	/// </summary>
	public enum ShapeType
	{
		Ellipse
	}
}
