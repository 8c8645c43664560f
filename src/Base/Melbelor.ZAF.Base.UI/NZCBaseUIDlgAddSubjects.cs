using Melbelor.ZAF.Text;
using Melbelor.ZAF.VariableList.Service;
using Melbelor.ZAF.VariableList.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// Asks how many subjects to add, their variable values and whether to draw template shapes for them
	/// </summary>
	public class NZCBaseUIDlgAddSubjects : Form
	{
		private TableLayoutPanel m_tbl = new TableLayoutPanel() { ColumnCount = 2, AutoSize = true };
		private NumericUpDown m_nudSubjects = new NumericUpDown() { Minimum = 1 };
		private CheckBox m_chkDrawTemplateShapes = new CheckBox() { Text = NZCTxtStrings.DrawTemplateShapes, AutoSize = true };

		/// <summary>
		/// Creates the dialog; the template shapes check box shows when bShowDrawTemplateShapes
		/// </summary>
		public NZCBaseUIDlgAddSubjects( ReadOnlyCollection<NZCVlstSVariable> lstVariables, bool bShowDrawTemplateShapes, bool bDrawTemplateShapes )
		{
			AddRow(m_tbl, NZCTxtStrings.NumberOfSubjects, m_nudSubjects);
			NZCVlstUIDlgSelectValuesForMultipleVariables.AddValueBoxes(m_tbl, lstVariables, null);
			m_chkDrawTemplateShapes.Checked = bDrawTemplateShapes;
			m_chkDrawTemplateShapes.Visible = bShowDrawTemplateShapes;
			InitDialog(this, NZCTxtStrings.AddSubjects, m_tbl, m_chkDrawTemplateShapes);
		}

		/// <summary>
		/// The number of subjects to add
		/// </summary>
		public int NrOfSubjects
		{
			get { return (int)m_nudSubjects.Value; }
		}

		/// <summary>
		/// The chosen variable values: (variable ID, value)
		/// </summary>
		public List<Tuple<long, string>> IVValues
		{
			get { return NZCVlstUIDlgSelectValuesForMultipleVariables.GetValues(m_tbl); }
		}

		/// <summary>
		/// Tells whether template shapes are to be drawn for the other subjects
		/// </summary>
		public bool IsDrawTemplateShapesCheckBoxChecked
		{
			get { return m_chkDrawTemplateShapes.Checked; }
		}

		#region Dialog layout

		/// <summary>
		/// Adds a row with the label and the control to the two-column table
		/// </summary>
		public static void AddRow( TableLayoutPanel tbl, string strLabel, Control ctrl )
		{
			tbl.Controls.Add(new Label() { Text = strLabel, AutoSize = true, Anchor = AnchorStyles.Left });
			tbl.Controls.Add(ctrl);
		}

		/// <summary>
		/// Makes the form a fixed dialog showing the controls one below the other, then OK and Cancel buttons
		/// </summary>
		public static void InitDialog( Form dlg, string strTitle, params Control[] actrls )
		{
			Button btnOK = new Button() { Text = NZCTxtStrings.OK, DialogResult = DialogResult.OK };
			Button btnCancel = new Button() { Text = NZCTxtStrings.Cancel, DialogResult = DialogResult.Cancel };
			FlowLayoutPanel pnlButtons = new FlowLayoutPanel() { AutoSize = true, Anchor = AnchorStyles.Right };
			pnlButtons.Controls.AddRange(new Control[] { btnOK, btnCancel });
			FlowLayoutPanel pnlDialog = new FlowLayoutPanel() { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
			pnlDialog.Controls.AddRange(actrls);
			pnlDialog.Controls.Add(pnlButtons);
			dlg.Controls.Add(pnlDialog);
			dlg.Text = strTitle;
			dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
			dlg.StartPosition = FormStartPosition.CenterParent;
			dlg.MaximizeBox = dlg.MinimizeBox = dlg.ShowInTaskbar = false;
			dlg.AutoSize = true;
			dlg.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			dlg.AcceptButton = btnOK;
			dlg.CancelButton = btnCancel;
		}

		#endregion Dialog layout
	}
}
