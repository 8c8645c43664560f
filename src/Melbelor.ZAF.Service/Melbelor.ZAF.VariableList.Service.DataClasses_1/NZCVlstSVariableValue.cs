namespace Melbelor.ZAF.VariableList.Service.DataClasses_1
{
	/// <summary>
	/// The value a subject has for one variable
	/// </summary>
	public class NZCVlstSVariableValue
	{
		/// <summary>
		/// The ID of the variable
		/// </summary>
		public long VariableID { get; set; }

		/// <summary>
		/// The value
		/// </summary>
		public string Value { get; set; }
	}
}
