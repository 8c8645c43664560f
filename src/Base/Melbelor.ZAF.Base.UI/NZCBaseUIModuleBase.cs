using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Text;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// The base of the modules: the experiment's events, and the selection of subjects and measurements
	/// </summary>
	public abstract class NZCBaseUIModuleBase : UserControl, NZIBaseUISubjectAndMeasurementSelectionInterface
	{
		#region Private

		private List<NZCBaseSMeasurementBase> m_lstSelectedMeasurements = new List<NZCBaseSMeasurementBase>();
		private List<NZCBaseSSubjectBase> m_lstExplicitlySelectedSubjects = new List<NZCBaseSSubjectBase>();

		#endregion Private

		/// <summary>
		/// Creates the module and subscribes it to the experiment's events
		/// </summary>
		protected NZCBaseUIModuleBase( NZIBaseUIMainInterface mainInterface )
		{
			MainInterface = mainInterface;
			EventMediator.Subscribe(OnApplicationEvent);
		}

		#region Properties

		/// <summary>
		/// The main window's services
		/// </summary>
		public NZIBaseUIMainInterface MainInterface { get; private set; }

		/// <summary>
		/// The open experiment
		/// </summary>
		public NZCActSActivityExperiment Experiment
		{
			get { return MainInterface.Experiment; }
		}

		/// <summary>
		/// The experiment's event mediator
		/// </summary>
		public NZCBaseSEventMediator EventMediator
		{
			get { return Experiment.EventMediator; }
		}

		#endregion Properties

		#region Module

		/// <summary>
		/// Called when the module is opened
		/// </summary>
		public virtual void OnModuleOpen()
		{
		}

		/// <summary>
		/// Called just before the module is closed; stops listening to the experiment's events
		/// </summary>
		public virtual void OnModuleClose()
		{
			EventMediator.Unsubscribe(OnApplicationEvent);
		}

		/// <summary>
		/// Handles an application event
		/// </summary>
		protected abstract void OnApplicationEvent( ApplicationEvent e, NZCBaseSEventHintBase hint );

		#endregion Module

		#region Selection

		/// <summary>
		/// The selected measurements
		/// </summary>
		public IEnumerable<NZCBaseSMeasurementBase> SelectedMeasurements
		{
			get { return m_lstSelectedMeasurements; }
		}

		/// <summary>
		/// The subjects selected themselves, not through a measurement
		/// </summary>
		public IEnumerable<NZCBaseSSubjectBase> ExplicitlySelectedSubjects
		{
			get { return m_lstExplicitlySelectedSubjects; }
		}

		/// <summary>
		/// The subjects selected themselves or through their measurements
		/// </summary>
		public IEnumerable<NZCBaseSSubjectBase> SelectedSubjects
		{
			get { return m_lstExplicitlySelectedSubjects.Union(m_lstSelectedMeasurements.Select(m => ( (NZCActSActivityMeasurement)m ).Subject)).ToList(); }
		}

		/// <summary>Number of selected measurements</summary>
		public int SelectedMeasurementsCount
		{
			get { return m_lstSelectedMeasurements.Count; }
		}

		/// <summary>Number of selected subjects, explicitly or through their measurements</summary>
		public int SelectedSubjectsCount
		{
			get { return SelectedSubjects.Count(); }
		}

		/// <summary>Empties the selection; sends SelectionChanged</summary>
		public void ResetSelection()
		{
			m_lstSelectedMeasurements.Clear();
			m_lstExplicitlySelectedSubjects.Clear();
			EventMediator.Send(ApplicationEvent.SelectionChanged);
		}

		/// <summary>Adds a measurement to the selection; sends SelectionChanged</summary>
		public void AddMeasurementToSelection( NZCBaseSMeasurementBase measurement )
		{
			m_lstSelectedMeasurements.Add(measurement);
			EventMediator.Send(ApplicationEvent.SelectionChanged);
		}

		/// <summary>Adds a subject to the selection; sends SelectionChanged</summary>
		public void AddSubjectToSelection( NZCBaseSSubjectBase subject )
		{
			m_lstExplicitlySelectedSubjects.Add(subject);
			EventMediator.Send(ApplicationEvent.SelectionChanged);
		}

		/// <summary>Adds the measurement of the shape to the selection</summary>
		public void AddShapeToSelection( NZCBaseSShapeBase shape )
		{
			AddMeasurementToSelection((NZCBaseSMeasurementBase)shape.Tag);
		}

		/// <summary>Tells whether the measurement is selected</summary>
		public bool IsMeasurementSelected( NZCBaseSMeasurementBase measurement )
		{
			return m_lstSelectedMeasurements.Contains(measurement);
		}

		#endregion Selection

		#region Deleting and editing

		/// <summary>Deletes the selection after confirmation</summary>
		public abstract void DeleteSelection();

		/// <summary>Deletes the selected measurements after confirmation</summary>
		public abstract void DeleteSelectedMeasurements( bool bDeleteSubjectWhenNoMeasurementsLeft = false );

		/// <summary>Deletes the selected subjects after confirmation</summary>
		public abstract void DeleteSelectedSubjects();

		/// <summary>Tells whether the selected subjects have variables to edit</summary>
		public abstract bool GetShowEditVariableValuesForSelectedSubjects();

		/// <summary>Lets the user edit the selected subjects' variable values</summary>
		public abstract void EditVariableValuesForSelectedSubjects();

		/// <summary>The text of the menu item that deletes the selected measurements</summary>
		public string GetDeleteMeasurementsItemString()
		{
			return string.Format(NZCTxtStrings.FormatDeleteMeasurements, SelectedMeasurementsCount);
		}

		/// <summary>The text of the menu item that deletes the selected subjects</summary>
		public string GetDeleteSubjectsItemString()
		{
			return string.Format(NZCTxtStrings.FormatDeleteSubjects, SelectedSubjectsCount);
		}

		/// <summary>Gives the question to ask before deleting the selection; false when nothing is selected</summary>
		protected bool AskForDeleteSelectionConfirmation( ref string strMessage )
		{
			strMessage = string.Format(NZCTxtMessages.FormatDeleteSelection, SelectedMeasurementsCount, m_lstExplicitlySelectedSubjects.Count);
			return SelectedMeasurementsCount + m_lstExplicitlySelectedSubjects.Count > 0;
		}

		/// <summary>Gives the question to ask before deleting the selected measurements; false when none is selected</summary>
		protected bool AskForDeleteMeasurementsConfirmation( ref string strMessage )
		{
			strMessage = string.Format(NZCTxtMessages.FormatDeleteMeasurements, SelectedMeasurementsCount);
			return SelectedMeasurementsCount > 0;
		}

		/// <summary>Gives the question to ask before deleting the selected subjects; false when none is selected</summary>
		protected bool AskForDeleteSubjectsConfirmation( ref string strMessage )
		{
			strMessage = string.Format(NZCTxtMessages.FormatDeleteSubjects, SelectedSubjectsCount);
			return SelectedSubjectsCount > 0;
		}

		/// <summary>Sets the variable's value of the selected subjects; sends SubjectDependentVariableValuesChanged</summary>
		public void SetVariableValueForSelectedSubjects( long lVariableID, string strValue )
		{
			SetVariableValuesForSelectedSubjects(new List<Tuple<long, string>>() { new Tuple<long, string>(lVariableID, strValue) });
		}

		/// <summary>Sets the variables' values of the selected subjects; sends SubjectDependentVariableValuesChanged</summary>
		public void SetVariableValuesForSelectedSubjects( List<Tuple<long, string>> lstValues )
		{
			foreach ( NZCBaseSSubjectBase subject in SelectedSubjects )
				foreach ( Tuple<long, string> value in lstValues )
					subject.SetVariableValue(value.Item1, value.Item2);
			EventMediator.Send(ApplicationEvent.SubjectDependentVariableValuesChanged);
		}

		/// <summary>Removes the variable's value of the selected subjects; sends SubjectDependentVariableValuesChanged</summary>
		public void DeleteVariableValueForSelectedSubjects( long lVariableID )
		{
			foreach ( NZCBaseSSubjectBase subject in SelectedSubjects )
				subject.DeleteVariableValue(lVariableID);
			EventMediator.Send(ApplicationEvent.SubjectDependentVariableValuesChanged);
		}

		#endregion Deleting and editing
	}
}
