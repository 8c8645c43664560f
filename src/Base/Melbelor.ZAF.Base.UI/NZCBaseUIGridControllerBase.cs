using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Text;
using Melbelor.ZAF.VideoSource;

namespace Melbelor.ZAF.Base.UI
{
	/// <summary>
	/// The base of the grid controllers: sets up a grid, adds its columns and passes it the experiment's events
	/// </summary>
	public abstract class NZCBaseUIGridControllerBase
	{
		/// <summary>
		/// Sets up the grid, creates its columns and subscribes to the experiment's events; the add and remove buttons are the subclass's to handle
		/// </summary>
		protected NZCBaseUIGridControllerBase( DataGridView grid, NZIBaseUIMainInterface mainInterface, Button btnAdd = null, Button btnRemove = null )
		{
			Grid = grid;
			MainInterface = mainInterface;
			Grid.AllowUserToAddRows = false;
			Grid.AllowUserToDeleteRows = false;
			Grid.AllowUserToResizeRows = false;
			Grid.RowHeadersVisible = false;
			Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			Grid.BackgroundColor = NZCBaseUIColors.GridDefaultCell;
			// Mono does not repaint a row whose style changes: repaint the row of every value set
			Grid.CellValueChanged += ( sender, e ) => Grid.InvalidateRow(e.RowIndex);
			CreateColumns();
			Experiment.EventMediator.Subscribe(OnApplicationEvent);
		}

		#region Properties

		/// <summary>The grid controlled</summary>
		public DataGridView Grid { get; private set; }

		/// <summary>The main window's services</summary>
		public NZIBaseUIMainInterface MainInterface { get; private set; }

		/// <summary>The open experiment</summary>
		public NZCActSActivityExperiment Experiment
		{
			get { return MainInterface.Experiment; }
		}

		/// <summary>The video of the active trial</summary>
		public NZCVsrcSVideoFileSource VideoFileSource
		{
			get { return MainInterface.VideoFileSource; }
		}

		/// <summary>True while the grid is being filled</summary>
		public bool IsFillingGrid { get; set; }

		/// <summary>The background of read-only cells</summary>
		public Color BackgroundColorReadOnlyCells
		{
			get { return NZCBaseUIColors.GridReadOnlyCell; }
		}

		#endregion Properties

		#region Columns

		/// <summary>Adds a text column; read-only ones get the read-only background</summary>
		protected DataGridViewTextBoxColumn AddTextBoxColumn( string strHeader, string strName, bool bReadOnly, bool bSortable = false, DataGridViewAutoSizeColumnMode autoSizeMode = DataGridViewAutoSizeColumnMode.NotSet )
		{
			DataGridViewTextBoxColumn column = AddColumn(new DataGridViewTextBoxColumn(), strHeader, strName);
			column.ReadOnly = bReadOnly;
			column.SortMode = bSortable ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
			column.AutoSizeMode = autoSizeMode;
			if ( bReadOnly )
				column.DefaultCellStyle.BackColor = BackgroundColorReadOnlyCells;
			return column;
		}

		/// <summary>Adds a check box column</summary>
		protected DataGridViewCheckBoxColumn AddCheckBoxColumn( string strHeader, string strName )
		{
			return AddColumn(new DataGridViewCheckBoxColumn(), strHeader, strName);
		}

		/// <summary>Adds a column of combo boxes with the given values</summary>
		protected DataGridViewComboBoxColumn AddComboBoxColumn( string strHeader, string strName, ReadOnlyCollection<string> lstValues )
		{
			DataGridViewComboBoxColumn column = AddColumn(new DataGridViewComboBoxColumn(), strHeader, strName);
			foreach ( string strValue in lstValues )
				column.Items.Add(strValue);
			return column;
		}

		/// <summary>Adds a column of buttons</summary>
		protected DataGridViewButtonColumn AddButtonColumn( string strHeader, string strName )
		{
			return AddColumn(new DataGridViewButtonColumn(), strHeader, strName);
		}

		private T AddColumn<T>( T column, string strHeader, string strName ) where T : DataGridViewColumn
		{
			column.HeaderText = strHeader;
			column.Name = strName;
			Grid.Columns.Add(column);
			return column;
		}

		/// <summary>Shows the value with two decimals at most; NaN shows the missing value</summary>
		protected void SetCellDoubleValue( DataGridViewCell cell, double dValue )
		{
			cell.Value = double.IsNaN(dValue) ? NZCTxtStrings.MissingValue : dValue.ToString("0.##");
		}

		#endregion Columns

		#region Overridables

		/// <summary>Creates the grid's columns; called by the base constructor</summary>
		protected abstract void CreateColumns();

		/// <summary>Fills the grid from the experiment</summary>
		protected abstract void FillGrid();

		/// <summary>Handles an application event</summary>
		protected abstract void OnApplicationEvent( ApplicationEvent e, NZCBaseSEventHintBase hint );

		#endregion Overridables

		/// <summary>Stops listening to the experiment's events</summary>
		public void UnsubscribeFromEventMediator()
		{
			Experiment.EventMediator.Unsubscribe(OnApplicationEvent);
		}
	}
}
