using Melbelor.ZAF.Base.Service.DataClasses_1;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// The selection of subjects and measurements that a module shares with its grids
	/// </summary>
	public interface NZIBaseUISubjectAndMeasurementSelectionInterface
	{
		/// <summary>Number of selected measurements</summary>
		int SelectedMeasurementsCount { get; }
		/// <summary>Number of selected subjects, explicitly or through their measurements</summary>
		int SelectedSubjectsCount { get; }
		/// <summary>Empties the selection</summary>
		void ResetSelection();
		/// <summary>Adds a measurement to the selection</summary>
		void AddMeasurementToSelection( NZCBaseSMeasurementBase measurement );
		/// <summary>Adds a subject to the selection</summary>
		void AddSubjectToSelection( NZCBaseSSubjectBase subject );
		/// <summary>Tells whether the measurement is selected</summary>
		bool IsMeasurementSelected( NZCBaseSMeasurementBase measurement );
		/// <summary>Sets the variable's value of the selected subjects</summary>
		void SetVariableValueForSelectedSubjects( long lVariableID, string strValue );
		/// <summary>Removes the variable's value of the selected subjects</summary>
		void DeleteVariableValueForSelectedSubjects( long lVariableID );
		/// <summary>The text of the menu item that deletes the selected measurements</summary>
		string GetDeleteMeasurementsItemString();
		/// <summary>The text of the menu item that deletes the selected subjects</summary>
		string GetDeleteSubjectsItemString();
		/// <summary>Tells whether the selected subjects have variables to edit</summary>
		bool GetShowEditVariableValuesForSelectedSubjects();
		/// <summary>Deletes the selection after confirmation</summary>
		void DeleteSelection();
		/// <summary>Deletes the selected measurements after confirmation</summary>
		void DeleteSelectedMeasurements( bool bDeleteSubjectWhenNoMeasurementsLeft = false );
		/// <summary>Deletes the selected subjects after confirmation</summary>
		void DeleteSelectedSubjects();
		/// <summary>Lets the user edit the selected subjects' variable values</summary>
		void EditVariableValuesForSelectedSubjects();
	}
}
