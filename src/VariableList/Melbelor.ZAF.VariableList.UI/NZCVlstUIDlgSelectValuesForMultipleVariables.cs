using Melbelor.ZAF.Base.UI;
using Melbelor.ZAF.Text;
using Melbelor.ZAF.VariableList.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Melbelor.ZAF.VariableList.UI
{
	/// <summary>
	/// Lets the user choose a value for each of several variables
	/// </summary>
	public class NZCVlstUIDlgSelectValuesForMultipleVariables : Form
	{
		private TableLayoutPanel m_tbl = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true };

		/// <summary>
		/// Creates the dialog with a value box per variable, showing the old values (lstOldValues may be null)
		/// </summary>
		public NZCVlstUIDlgSelectValuesForMultipleVariables( ReadOnlyCollection<NZCVlstSVariable> lstVariables, List<Tuple<long, string>> lstOldValues )
		{
			AddValueBoxes(m_tbl, lstVariables, lstOldValues);
			NZCBaseUIDlgAddSubjects.InitDialog(this, NZCTxtStrings.VariableValues, m_tbl);
		}

		/// <summary>
		/// The chosen values: (variable ID, value)
		/// </summary>
		public List<Tuple<long, string>> IVValues
		{
			get { return GetValues(m_tbl); }
		}

		/// <summary>
		/// Adds a row with a value box to the two-column table for each variable, showing its old value (lstOldValues may be null)
		/// </summary>
		public static void AddValueBoxes( TableLayoutPanel tbl, ReadOnlyCollection<NZCVlstSVariable> lstVariables, List<Tuple<long, string>> lstOldValues )
		{
			foreach ( NZCVlstSVariable variable in lstVariables )
			{
				ComboBox cbo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, Tag = variable.ID };
				cbo.Items.AddRange(variable.PredefinedValueStrings.ToArray());
				cbo.SelectedItem = lstOldValues?.Find(v => v.Item1 == variable.ID)?.Item2;
				NZCBaseUIDlgAddSubjects.AddRow(tbl, variable.Name, cbo);
			}
		}

		/// <summary>
		/// The (variable ID, value) of each value box in the table that has a value chosen
		/// </summary>
		public static List<Tuple<long, string>> GetValues( TableLayoutPanel tbl )
		{
			return tbl.Controls.OfType<ComboBox>().Where(c => c.SelectedItem != null).Select(c => new Tuple<long, string>((long)c.Tag, (string)c.SelectedItem)).ToList();
		}
	}
}
