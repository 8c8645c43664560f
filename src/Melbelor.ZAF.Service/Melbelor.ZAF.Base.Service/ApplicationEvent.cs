/*
 * Names the events that the experiment's mediator passes to its subscribers. The delegate receives
 * one event with its hint, which is null when the event is sent without one. Members are numbered
 * from 0 in declaration order, so inserting a member renumbers every member after it.
 */
namespace Melbelor.ZAF.Base.Service
{
	/// <summary>
	/// The events that the experiment's event mediator sends to its subscribers
	/// </summary>
	public enum ApplicationEvent
	{
		NZEventExperimentCreated,
		NZEventExperimentOpened,
		NZEventIVDefinitionLayoutChanged,
		NZEventSubjectsLayoutChanged,
		NZEventTrialAcquisitionStatusChanged,
		ActivityTrialSelected,
		ActivityTrialDeleted,
		ActivityTrialDeleteAll,
		ItemsAdded,
		ItemsChanged,
		ItemsRemoved,
		ItemsReplaced,
		ItemsSwitched,
		SubjectsSwitched,
		SubjectDependentVariableValuesChanged,
		MeasurementsAdded,
		MeasurementsDeleted,
		/// <summary>
		/// Sent by a measurement when its status or frame range changes, with the measurement in an
		/// NZCBaseSEventHint&lt;NZCBaseSMeasurementBase&gt;.
		/// </summary>
		MeasurementChanged,
		MeasurementsCalculated,
		MeasurementDataLoaded,
		SelectionChanged,
		MediaFileRelinked,
		MissingMediaFileLocationUpdated,
		VideoSourceObtained,
		VideoSourceAboutToBeReleased,
		ActionProgressAcquisitionModeChanged,
		ActionProgressMeasurementCalculated,
		ActionProgressDialogOpened,
		ActionProgressDialogOpenedMultipleVideos,
		ActionProgressDialogClosed,
		ActionProgressDialogCancelled,
		ActionProgressCaptionUpdated,
		ActionProgressProgressUpdated
	}

	/// <summary>
	/// Receives an application event with its hint
	/// </summary>
	public delegate void ApplicationEventHandler( ApplicationEvent e, NZCBaseSEventHintBase hint );
}
