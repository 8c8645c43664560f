using System.Collections.Generic;
using Melbelor.ZAF.Base.Service;

namespace Melbelor.ZAF.VariableList.Service
{
	/// <summary>
	/// The kinds of variable; all variables of this program describe subjects
	/// </summary>
	public enum VariableType
	{
		Subject
	}

	/// <summary>
	/// A variable of the experiment, such as a treatment, with its predefined values
	/// </summary>
	public class NZCVlstSVariable
	{
		/// <summary>
		/// The variable's ID, unique in the experiment
		/// </summary>
		public long ID { get; set; }

		/// <summary>
		/// The variable's name, shown as a column header
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The kind of variable
		/// </summary>
		public VariableType Type { get; set; }

		/// <summary>
		/// The values the user chooses from
		/// </summary>
		public List<string> PredefinedValueStrings { get; set; } = new List<string>();

		/// <summary>
		/// The measurement types the variable is selected for
		/// </summary>
		public List<MeasurementType> MeasurementTypes { get; set; } = new List<MeasurementType>();
	}
}
