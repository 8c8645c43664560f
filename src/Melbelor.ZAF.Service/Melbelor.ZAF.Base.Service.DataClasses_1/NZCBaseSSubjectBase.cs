using System.Collections.Generic;
using Melbelor.ZAF.Text;
using Melbelor.ZAF.VariableList.Service.DataClasses_1;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
	/// <summary>
	/// A subject (an embryo) with its variable values
	/// </summary>
	public class NZCBaseSSubjectBase
	{
		/// <summary>
		/// The subject's name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The subject's variable values, one per variable at most
		/// </summary>
		public List<NZCVlstSVariableValue> VariableValues { get; set; } = new List<NZCVlstSVariableValue>();

		/// <summary>
		/// Tells whether the subject has a value for the variable
		/// </summary>
		public bool HasVariableValue( long lVariableID )
		{
			return VariableValues.Exists(v => v.VariableID == lVariableID);
		}

		/// <summary>
		/// Returns the subject's value for the variable, or the undefined value text
		/// </summary>
		public string GetVariableValue( long lVariableID )
		{
			NZCVlstSVariableValue value = VariableValues.Find(v => v.VariableID == lVariableID);
			return value != null ? value.Value : NZCTxtStrings.ValueUndefined;
		}

		/// <summary>
		/// Sets the subject's value for the variable
		/// </summary>
		public void SetVariableValue( long lVariableID, string strValue )
		{
			DeleteVariableValue(lVariableID);
			VariableValues.Add(new NZCVlstSVariableValue() { VariableID = lVariableID, Value = strValue });
		}

		/// <summary>
		/// Removes the subject's value for the variable
		/// </summary>
		public void DeleteVariableValue( long lVariableID )
		{
			VariableValues.RemoveAll(v => v.VariableID == lVariableID);
		}
	}
}
