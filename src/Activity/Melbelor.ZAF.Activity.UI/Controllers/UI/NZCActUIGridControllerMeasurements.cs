using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Base.UI;
using Melbelor.ZAF.Text;
using Melbelor.ZAF.VariableList.Service;
using Melbelor.ZAF.VariableList.Service.DataClasses_1;

namespace Melbelor.ZAF.Activity.UI
{
    #region Internal classes

    /// <summary>
    /// Internal class for handling the grid which contains the measurements.
    /// </summary>
    internal class NZCActUIGridControllerMeasurements : NZCBaseUIGridControllerBase
    {
        #region Class Constants

        /// <summary>
        /// The name of the subject column.
        /// </summary>
        private const string m_strSubjectColumnName = "SubjectColumn";
        /// <summary>
        /// The name of the measurement column.
        /// </summary>
        private const string m_strMeasurementColumnName = "MeasurementColumn";
        /// <summary>
        /// The name of the start column.
        /// </summary>
        private const string m_strStartColumnName = "StartColumn";
        /// <summary>
        /// The name of the stop column.
        /// </summary>
        private const string m_strStopColumnName = "StopColumn";
        /// <summary>
        /// The name of the duration column.
        /// </summary>
        private const string m_strDurationColumnName = "DurationColumn";
        /// <summary>
        /// The name of the status column.
        /// </summary>
        private const string m_strStatusColumnName = "StatusColumn";
        /// <summary>
        /// The name of the burst activity percentage column.
        /// </summary>
        private const string m_strBurstActivityPercentageColumnName = "BAPColumn";
        /// <summary>
        /// The name of the inactivity percentage column.
        /// </summary>
        private const string m_strInactivityPercentageColumnName = "IPColumn";
        /// <summary>
        /// The name of the total burst duration (in seconds) column.
        /// </summary>
        private const string m_strTotalBurstDurationSecondsColumnName = "TBDSColumn";
        /// <summary>
        /// The name of the mean burst duration (in seconds) column.
        /// </summary>
        private const string m_strMeanBurstDurationSecondsColumnName = "MBDSColumn";
        /// <summary>
        /// The name of the inactivity duration (in seconds) column.
        /// </summary>
        private const string m_strInactivityDurationSecondsColumnName = "IDSColumn";
        /// <summary>
        /// The name of the burst count column.
        /// </summary>
        private const string m_strBurstCountColumnName = "BCColumn";
        /// <summary>
        /// The name of the burst count per minute column.
        /// </summary>
        private const string m_strBurstCountPerMinuteColumnName = "BCPMColumn";
        #endregion

        #region Instance variables

        /// <summary>
        /// Associates the row index in the grid with the subject.
        /// </summary>
        private Dictionary<int, NZCActSActivitySubject> m_mapRowIndexToSubject;
        /// <summary>
        /// Associates the measurement with the row index in the grid.
        /// </summary>
        private Dictionary<NZCActSActivityMeasurement, int> m_mapMeasurementToRowIndex;
        
        /// <summary>
        /// Manages the selected subjects and measurements in the main window.
        /// </summary>
        private NZIBaseUISubjectAndMeasurementSelectionInterface m_subjectAndMeasurementSelectionInterface;
        /// <summary>
        /// Used to avoid infinite loops if this Controller sets the selection in the grid.
        /// </summary>
        private bool m_bIgnoreSelectionChange;
        
        /// <summary>
        /// The context menu associated with this grid.
        /// </summary>
        private ContextMenuStrip m_contextMenu;
        /// <summary>
        /// The context menu item for deleting the selected measurements.
        /// </summary>
        private ToolStripMenuItem m_contextMenuItemDeleteMeasurements;
        /// <summary>
        /// The context menu item for deleting the selected subjects.
        /// </summary>
        private ToolStripMenuItem m_contextMenuItemDeleteSubjects;
        /// <summary>
        /// The context menu item for editing the variable values of the selected subjects.
        /// </summary>
        private ToolStripMenuItem m_contextMenuItemEditVariableValues;

        /// <summary>
        /// List with the name of the columns that contain subject-independent variable values.
        /// </summary>
        private List<string> m_lstIVColumnNames = new List<string>();
        #endregion

        #region Construction, initialization, finalization

        /// <summary>
        /// Initializes a new instance of the <see cref="NZCActUIGridControllerMeasurements" /> class.
        /// </summary>
        /// <param name="dataGridView">The data grid view.</param>
        /// <param name="mainInterface">The main interface.</param>
        /// <param name="subjectAndMeasurementSelectionInterface">The selection interface.</param>
        public NZCActUIGridControllerMeasurements(DataGridView dataGridView, NZIBaseUIMainInterface mainInterface,
            NZIBaseUISubjectAndMeasurementSelectionInterface subjectAndMeasurementSelectionInterface) :
            base(dataGridView, mainInterface, null, null)
        {
            // Every handler below uses this selection interface to read and change the subjects
            // and measurements selected in the main window.
            m_subjectAndMeasurementSelectionInterface = subjectAndMeasurementSelectionInterface;

            m_mapRowIndexToSubject = new Dictionary<int, NZCActSActivitySubject>();
            m_mapMeasurementToRowIndex = new Dictionary<NZCActSActivityMeasurement, int>();

            Grid.CellClick += new DataGridViewCellEventHandler(Grid_CellClick);
            Grid.CurrentCellDirtyStateChanged += new EventHandler(Grid_CurrentCellDirtyStateChanged);
            Grid.SelectionChanged += new EventHandler(Grid_SelectionChanged);
            Grid.KeyDown += new KeyEventHandler(Grid_KeyDown);

            m_contextMenu = new ContextMenuStrip();
            Grid.ContextMenuStrip = m_contextMenu;
            m_contextMenuItemDeleteMeasurements = new ToolStripMenuItem();
            m_contextMenuItemDeleteMeasurements.Click += new EventHandler(m_contextMenuItemDeleteMeasurements_Click);
            m_contextMenuItemDeleteSubjects = new ToolStripMenuItem();
            m_contextMenuItemDeleteSubjects.Click += new EventHandler(m_contextMenuItemDeleteSubjects_Click);
            m_contextMenuItemEditVariableValues = new ToolStripMenuItem();
            m_contextMenuItemEditVariableValues.Text = NZCTxtStrings.ContextMenuEditVariableValues;
            m_contextMenuItemEditVariableValues.Click += new EventHandler(m_contextMenuItemEditVariableValues_Click);
            m_contextMenu.Items.Add(m_contextMenuItemDeleteMeasurements);
            m_contextMenu.Items.Add(m_contextMenuItemDeleteSubjects);
            m_contextMenu.Items.Add(m_contextMenuItemEditVariableValues);
            m_contextMenu.Opening += new CancelEventHandler(m_contextMenu_Opening);

            FillGrid();
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// Creates the columns in the grid.
        /// </summary>
        protected override void CreateColumns()
        {
            AddTextBoxColumn(NZCTxtStrings.Subject, m_strSubjectColumnName, true, false);

            // Subject-independent variables.
            foreach (NZCVlstSVariable variable in Experiment.GetVariablesSelectedForMeasurementType(
                VariableType.Subject, MeasurementType.VideoAnalysis))
            {
                // Cells of this variable are looked up by this name; a variable named Age gives
                // the column AgeColumn. The variable itself is kept in the column's Tag.
                string strColumnName = variable.Name + "Column";
                m_lstIVColumnNames.Add(strColumnName);
                // The list is copied so the extra entry is not added to the variable's own values.
                List<string> lstValues = new List<string>(variable.PredefinedValueStrings);
                // Choosing this entry deletes the subject's value rather than storing the text;
                // see Grid_CurrentCellDirtyStateChanged.
                lstValues.Add(NZCTxtStrings.ValueUndefined);
                DataGridViewComboBoxColumn comboBoxColumn = AddComboBoxColumn(variable.Name, strColumnName,
                    lstValues.AsReadOnly());
                comboBoxColumn.Tag = variable;
                comboBoxColumn.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
                // The drop-down arrow is drawn only on the current cell; other cells show plain
                // text.
                comboBoxColumn.DisplayStyleForCurrentCellOnly = true;
            }

            AddTextBoxColumn(NZCTxtStrings.Measurement, m_strMeasurementColumnName, true, false);
            AddButtonColumn(NZCTxtStrings.Start, m_strStartColumnName);
            AddButtonColumn(NZCTxtStrings.Stop, m_strStopColumnName);
            AddTextBoxColumn(NZCTxtStrings.Duration, m_strDurationColumnName, true, false);
            AddTextBoxColumn(NZCTxtStrings.Status, m_strStatusColumnName, true, false);

            AddTextBoxColumn(NZCTxtStrings.BurstActivityPercentage, m_strBurstActivityPercentageColumnName, true, false);
            AddTextBoxColumn(NZCTxtStrings.InactivityPercentage, m_strInactivityPercentageColumnName, true, false);
            AddTextBoxColumn(NZCTxtStrings.TotalBurstDurationInSeconds, m_strTotalBurstDurationSecondsColumnName, true, false);
            AddTextBoxColumn(NZCTxtStrings.MeanBurstDurationInSeconds, m_strMeanBurstDurationSecondsColumnName, true, false);
            AddTextBoxColumn(NZCTxtStrings.InactivityDurationInSeconds, m_strInactivityDurationSecondsColumnName, true, false);
            AddTextBoxColumn(NZCTxtStrings.BurstCount, m_strBurstCountColumnName, true, false);
            AddTextBoxColumn(NZCTxtStrings.BurstCountPerMinute, m_strBurstCountPerMinuteColumnName, true, false);
        }

        /// <summary>
        /// Fills the grid.
        /// </summary>
        protected override void FillGrid()
        {
            // Tells Grid_CurrentCellDirtyStateChanged to ignore cell changes made while the rows
            // are rebuilt.
            IsFillingGrid = true;
            // Row indices in both maps become invalid once the rows are cleared, so the maps are
            // emptied with them.
            m_mapRowIndexToSubject.Clear();
            m_mapMeasurementToRowIndex.Clear();

            Grid.Rows.Clear();

            // Without an active trial the grid stays empty.
            if (Experiment.HasActiveActivityTrial)
            {
                foreach (NZCActSActivitySubject subject in Experiment.ActiveActivityTrial.Subjects)
                {
                    AddSubjectToGrid(subject);
                }
            }

            Grid.ClearSelection();

            IsFillingGrid = false;
        }

        /// <summary>
        /// Called when an application event is fired.
        /// </summary>
        /// <param name="e">The event.</param>
        /// <param name="hint">The hint.</param>
        protected override void OnApplicationEvent(ApplicationEvent e, NZCBaseSEventHintBase hint)
        {
            if (Grid.InvokeRequired)
            {
                // Called from another thread, update the grid in its thread.
                ApplicationEventHandler methodInvokerDelegate = new ApplicationEventHandler(HandleApplicationEvent);
                // Invoke blocks until the UI thread has handled the event, because grid rows may
                // only be touched on the thread that created the grid.
                Grid.Invoke(methodInvokerDelegate, new object[] { e, hint });
            }
            else
            {
                HandleApplicationEvent(e, hint);
            }
        }

        /// <summary>
        /// Handles an application event.
        /// </summary>
        /// <param name="e">The event to be handled.</param>
        /// <param name="hint">A hint that maybe provides additional information about the event.</param>
        private void HandleApplicationEvent(ApplicationEvent e, NZCBaseSEventHintBase hint)
        {
            switch (e)
            {
                case ApplicationEvent.ItemsAdded:
                case ApplicationEvent.ItemsChanged:
                case ApplicationEvent.ItemsRemoved:
                case ApplicationEvent.ItemsReplaced:
                case ApplicationEvent.ItemsSwitched:
                case ApplicationEvent.SubjectsSwitched:
                    {
                        // Changes to the set of items rebuild the whole grid, because the row
                        // index maps no longer hold.
                        FillGrid();
                        break;
                    }
                case ApplicationEvent.SubjectDependentVariableValuesChanged:
                    {
                        // Refreshes only the variable cells of the subject rows; the rows and maps
                        // stay as they are.
                        UpdateSubjectIndependentVariableValuesInGrid();
                        break;
                    }
                case ApplicationEvent.MeasurementChanged:
                    {
                        NZCBaseSEventHint<NZCBaseSMeasurementBase> typedHint =
                            hint as NZCBaseSEventHint<NZCBaseSMeasurementBase>;
                        // This event must carry the changed measurement in its hint; the cast
                        // below also throws if that is not an activity measurement.
                        if (typedHint == null)
                        {
                            throw new ArgumentException("Invalid hint");
                        }
                        NZCActSActivityMeasurement measurement = (NZCActSActivityMeasurement)typedHint.Data;
                        // A measurement that has no row in this grid is ignored.
                        if (m_mapMeasurementToRowIndex.ContainsKey(measurement))
                        {
                            UpdateMeasurementValuesInGrid(measurement);
                        }

                    } break;
                case ApplicationEvent.SelectionChanged:
                    {
                        // Skipped while this controller itself is pushing the grid selection to
                        // the selection interface.
                        if (!m_bIgnoreSelectionChange)
                        {
                            OnMeasurementSelectionChanged();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds the subject to grid.
        /// </summary>
        /// <param name="subject">The subject.</param>
        private void AddSubjectToGrid(NZCActSActivitySubject subject)
        {
            // Rows are only appended while the grid is filled, so the returned index stays valid
            // until the next FillGrid.
            int rowIndex = Grid.Rows.Add();

            // Only the first row of each subject is mapped; selection and variable editing rely on
            // that.
            m_mapRowIndexToSubject.Add(rowIndex, subject);
            Grid.Rows[rowIndex].Cells[m_strSubjectColumnName].Value = subject.Name;

            foreach (string strColumnName in m_lstIVColumnNames)
            {
                NZCVlstSVariable variable = Grid.Columns[strColumnName].Tag as NZCVlstSVariable;
                Grid.Rows[rowIndex].Cells[strColumnName].Value = subject.GetVariableValue(variable.ID);
            }

            // The first measurement shares the subject's row and each further one gets its own
            // row. A subject with 3 measurements takes 3 rows, and only the first is in
            // m_mapRowIndexToSubject. A subject with no measurements still gets one row, whose Tag
            // stays null.
            for (int i = 0; i < subject.Measurements.Count; i++)
            {
                NZCActSActivityMeasurement measurement = subject.Measurements[i];
                if (i != 0)
                {
                    // If the subject has more than one measurement we need to insert an extra row
                    // for the subject-independent variable values.
                    rowIndex = Grid.Rows.Add();
                    foreach (string strColumnName in m_lstIVColumnNames)
                    {
                        DataGridViewCell cell = Grid.Rows[rowIndex].Cells[strColumnName];
                        cell.ReadOnly = true;
                        cell.Style.BackColor = BackgroundColorReadOnlyCells;
                    }
                }
                m_mapMeasurementToRowIndex.Add(measurement, rowIndex);
                UpdateMeasurementValuesInGrid(measurement);
            }
        }

        /// <summary>
        /// Updates the subject-independent variable values in the grid.
        /// </summary>
        private void UpdateSubjectIndependentVariableValuesInGrid()
        {
            foreach (KeyValuePair<int, NZCActSActivitySubject> entry in m_mapRowIndexToSubject)
            {
                int iRowIndex = entry.Key;
                NZCActSActivitySubject subject = entry.Value;

                foreach (string strColumnName in m_lstIVColumnNames)
                {
                    NZCVlstSVariable variable = Grid.Columns[strColumnName].Tag as NZCVlstSVariable;
                    Grid.Rows[iRowIndex].Cells[strColumnName].Value = subject.GetVariableValue(variable.ID);
                }
            }
        }

        /// <summary>
        /// Updates the measurement values in grid.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        private void UpdateMeasurementValuesInGrid(NZCActSActivityMeasurement measurement)
        {
            // The measurement must already have a row, or the indexer throws KeyNotFoundException.
            // An active trial is needed for its frame rate.
            int rowIndex = m_mapMeasurementToRowIndex[measurement];
            // Handlers find the measurement of a row through this Tag; rows without one belong to
            // subjects without measurements.
            Grid.Rows[rowIndex].Tag = measurement;
            Grid.Rows[rowIndex].Cells[m_strMeasurementColumnName].Value = measurement.Name;
            Grid.Rows[rowIndex].Cells[m_strStartColumnName].Value =
                NZCBaseUIUtils.ConvertFrameNumberToTimeStampString(measurement.StartFrame,
                Experiment.ActiveActivityTrial.VideoFrameRate);
            Grid.Rows[rowIndex].Cells[m_strStopColumnName].Value =
                NZCBaseUIUtils.ConvertFrameNumberToTimeStampString(measurement.StopFrame,
                Experiment.ActiveActivityTrial.VideoFrameRate);
            // The duration is the frame difference shown as a time. Start 250 and stop 1000 give
            // 750 frames, which is 30 s at 25 frames per second.
            Grid.Rows[rowIndex].Cells[m_strDurationColumnName].Value =
                NZCBaseUIUtils.ConvertFrameNumberToTimeStampString(measurement.StopFrame - measurement.StartFrame,
                Experiment.ActiveActivityTrial.VideoFrameRate);
            SetAcquisitionStatusValue(rowIndex, measurement);

            // Results are shown only for completed measurements. In every other case the missing
            // value text replaces whatever the row showed before.
            if (measurement.AcquisitionStatus == MeasurementAcquisitionStatus.Complete)
            {
                SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strBurstActivityPercentageColumnName],
                    measurement.BurstActivityPercentage);
                SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strInactivityPercentageColumnName],
                    measurement.InactivityPercentage);
                SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strTotalBurstDurationSecondsColumnName],
                    measurement.TotalBurstDurationInSeconds);
                SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strMeanBurstDurationSecondsColumnName],
                    measurement.MeanBurstDurationInSeconds);
                SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strInactivityDurationSecondsColumnName],
                    measurement.TotalInactivityDurationInSeconds);
                // The burst count is an integer and is written as plain text rather than through
                // SetCellDoubleValue.
                Grid.Rows[rowIndex].Cells[m_strBurstCountColumnName].Value =
                    measurement.BurstCount.ToString();
                SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strBurstCountPerMinuteColumnName],
                    measurement.BurstCountPerMinute);
            }
            else
            {
                Grid.Rows[rowIndex].Cells[m_strBurstActivityPercentageColumnName].Value = NZCTxtStrings.MissingValue;
                Grid.Rows[rowIndex].Cells[m_strInactivityPercentageColumnName].Value = NZCTxtStrings.MissingValue;
                Grid.Rows[rowIndex].Cells[m_strTotalBurstDurationSecondsColumnName].Value = NZCTxtStrings.MissingValue;
                Grid.Rows[rowIndex].Cells[m_strMeanBurstDurationSecondsColumnName].Value = NZCTxtStrings.MissingValue;
                Grid.Rows[rowIndex].Cells[m_strInactivityDurationSecondsColumnName].Value = NZCTxtStrings.MissingValue;
                Grid.Rows[rowIndex].Cells[m_strBurstCountColumnName].Value = NZCTxtStrings.MissingValue;
                Grid.Rows[rowIndex].Cells[m_strBurstCountPerMinuteColumnName].Value = NZCTxtStrings.MissingValue;
            }
        }

        /// <summary>
        /// Sets the acquisition status for the measurement.
        /// </summary>
        /// <param name="iRowIndex">Index of the row of the measurement in the grid.</param>
        /// <param name="measurement">The measurement.</param>
        private void SetAcquisitionStatusValue(int iRowIndex, NZCActSActivityMeasurement measurement)
        {
            DataGridViewCell cell = Grid.Rows[iRowIndex].Cells[m_strStatusColumnName];

            // Any other status leaves the cell's previous text and colour unchanged.
            switch (measurement.AcquisitionStatus)
            {
                case MeasurementAcquisitionStatus.Next:
                    {
                        cell.Value = NZCTxtStrings.AcquisitionStatusNextAcquire;
                        cell.Style.BackColor = NZCBaseUIColors.AcquisitionStatusNotAcquired;
                        break;
                    }
                case MeasurementAcquisitionStatus.Complete:
                    {
                        cell.Value = NZCTxtStrings.AcquisitionStatusAcquired;
                        cell.Style.BackColor = NZCBaseUIColors.AcquisitionStatusAcquired;
                        break;
                    }
                case MeasurementAcquisitionStatus.ErrorMissingFrames:
                    {
                        cell.Value = NZCTxtStrings.AcquisitionStatusVideoErrorMissingFrames;
                        cell.Style.BackColor = NZCBaseUIColors.VideoError;
                        break;
                    }
            }
        }

        /// <summary>
        /// Called when the selection of measurements in the main window or video player changes.
        /// We then need to adjust the grid selection to what the user selected in the video player or main window.
        /// </summary>
        private void OnMeasurementSelectionChanged()
        {
            // Setting row.Selected raises the grid's SelectionChanged. The flag stops
            // Grid_SelectionChanged from replacing the interface's selection with a partial one in
            // the middle of this loop.
            m_bIgnoreSelectionChange = true;
            foreach (DataGridViewRow row in Grid.Rows)
            {
                // Only measurement rows follow the interface; a row of a subject without
                // measurements keeps its grid selection.
                if (row.Tag != null)
                {
                    NZCBaseSMeasurementBase measurement = row.Tag as NZCBaseSMeasurementBase;
                    row.Selected = m_subjectAndMeasurementSelectionInterface.IsMeasurementSelected(measurement);
                }
            }
            m_bIgnoreSelectionChange = false;
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Handles the CellClick event of the Grid.
        /// If this is a measurement and a start or stop button is clicked we need to either set the start frame
        /// or the stop frame.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Data about the event.</param>
        private void Grid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A click on a column header has row index -1.
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == Grid.Columns[m_strStartColumnName].Index)
                {
                    NZCActSActivityMeasurement measurement = Grid.Rows[e.RowIndex].Tag as NZCActSActivityMeasurement;
                    if (measurement != null)
                    {
                        // The start must stay strictly before the stop; with stop frame 1000, a
                        // current frame of 1000 or later is rejected.
                        if (VideoFileSource.CurrentFrame >= measurement.StopFrame)
                        {
                            MessageBox.Show(NZCTxtMessages.MeasurementStartAfterStop,
                                NZCTxtStrings.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            measurement.StartFrame = VideoFileSource.CurrentFrame;
                        }
                    }
                }
                if (e.ColumnIndex == Grid.Columns[m_strStopColumnName].Index)
                {
                    NZCActSActivityMeasurement measurement = Grid.Rows[e.RowIndex].Tag as NZCActSActivityMeasurement;
                    if (measurement != null)
                    {
                        // The stop must stay strictly after the start; with start frame 250, a
                        // current frame of 250 or earlier is rejected.
                        if (VideoFileSource.CurrentFrame <= measurement.StartFrame)
                        {
                            MessageBox.Show(NZCTxtMessages.MeasurementStopBeforeStart,
                                NZCTxtStrings.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            measurement.StopFrame = VideoFileSource.CurrentFrame;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the CurrentCellDirtyStateChanged event of the Grid.
        /// If a subject independent variable combobox cell was dirty we want to change directly its value.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Instance containing the event data.</param>
        private void Grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Changes made while FillGrid runs are not user edits and must not reach the selection
            // interface.
            if (IsFillingGrid)
            {
                return;
            }

            int rowIndex = Grid.CurrentCell.RowIndex;
            int columnIndex = Grid.CurrentCell.ColumnIndex;
            if (rowIndex >= 0 && m_lstIVColumnNames.Contains(Grid.Columns[columnIndex].Name))
            {
                // Only the first row of a subject carries its variable values; on the other rows
                // these cells are read-only.
                if (!m_mapRowIndexToSubject.ContainsKey(rowIndex))
                {
                    return;
                }

                if (Grid.IsCurrentCellDirty)
                {
                    NZCVlstSVariable variable = Grid.Columns[columnIndex].Tag as NZCVlstSVariable;
                    if (Grid.CurrentCell.EditedFormattedValue != null)
                    {
                        string strValue = Grid.CurrentCell.EditedFormattedValue.ToString();
                        // The extra entry added in CreateColumns removes the value instead of
                        // storing its text.
                        if (string.Equals(strValue, NZCTxtStrings.ValueUndefined))
                        {
                            // The value goes to every subject selected in the selection interface,
                            // not only to the subject of this row.
                            m_subjectAndMeasurementSelectionInterface.DeleteVariableValueForSelectedSubjects(variable.ID);
                        }
                        else
                        {
                            m_subjectAndMeasurementSelectionInterface.SetVariableValueForSelectedSubjects(variable.ID, strValue);
                        }
                    }
                    // Committing right away applies a combo box choice as soon as it is picked,
                    // instead of when the cell loses focus. The commit clears the dirty flag, so
                    // the event it raises again skips the block above.
                    Grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            }
        }

        /// <summary>
        /// Called when the index of the selected row(s) in the grid changes.
        /// We then need to adjust the selection of subjects and measurements in the main window and video player. 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Instance containing the event data.</param>
        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            if (m_bIgnoreSelectionChange)
            {
                return;
            }
            // The selection interface reports the change back as an application event. The flag
            // stops that event from rewriting the grid selection while it is being read here.
            m_bIgnoreSelectionChange = true;
            // The selection is rebuilt from scratch out of the rows selected in the grid.
            m_subjectAndMeasurementSelectionInterface.ResetSelection();
            foreach (DataGridViewRow row in Grid.SelectedRows)
            {
                // The first row of a subject is tagged with its first measurement, so selecting it
                // selects that measurement. A subject is added only through a row without a
                // measurement, which exists only for a subject that has no measurements.
                NZCActSActivityMeasurement measurement = row.Tag as NZCActSActivityMeasurement;
                if (measurement != null)
                {
                    m_subjectAndMeasurementSelectionInterface.AddMeasurementToSelection(measurement);
                }
                else
                {
                    if (m_mapRowIndexToSubject.ContainsKey(row.Index))
                    {
                        m_subjectAndMeasurementSelectionInterface.AddSubjectToSelection(
                            m_mapRowIndexToSubject[row.Index]);
                    }
                }
            }
            m_bIgnoreSelectionChange = false;
        }

        /// <summary>
        /// Called when a key is pressed when this grid has focus.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The KeyEventArgs instance containing the event data.</param>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete is ignored while an acquisition is running.
            if (e.KeyData == Keys.Delete && !MainInterface.IsAcquisitionStarted)
            {
                m_subjectAndMeasurementSelectionInterface.DeleteSelection();
            }
        }

        /// <summary>
        /// Called when the context menu opening.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void m_contextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (m_subjectAndMeasurementSelectionInterface.SelectedMeasurementsCount == 0 &&
                m_subjectAndMeasurementSelectionInterface.SelectedSubjectsCount == 0)
            {
                // With nothing selected the menu is not shown at all, rather than shown empty.
                e.Cancel = true;
                return;
            }

            if (m_subjectAndMeasurementSelectionInterface.SelectedMeasurementsCount > 0)
            {
                m_contextMenuItemDeleteMeasurements.Visible = true;
                m_contextMenuItemDeleteMeasurements.Text =
                    m_subjectAndMeasurementSelectionInterface.GetDeleteMeasurementsItemString();
            }
            else
            {
                m_contextMenuItemDeleteMeasurements.Visible = false;
            }

            if (m_subjectAndMeasurementSelectionInterface.SelectedSubjectsCount > 0)
            {
                m_contextMenuItemDeleteSubjects.Visible = true;
                m_contextMenuItemDeleteSubjects.Text =
                    m_subjectAndMeasurementSelectionInterface.GetDeleteSubjectsItemString();
                // Editing variable values is offered only when subjects are selected and the
                // selection interface allows it.
                m_contextMenuItemEditVariableValues.Visible =
                    m_subjectAndMeasurementSelectionInterface.GetShowEditVariableValuesForSelectedSubjects();
            }
            else
            {
                m_contextMenuItemDeleteSubjects.Visible = false;
                m_contextMenuItemEditVariableValues.Visible = false;
            }
        }

        /// <summary>
        /// Handles the contextMenuItem.Click event of the Grid controls.
        /// Called when to the context item for deleting the selected measurements is selected.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_contextMenuItemDeleteMeasurements_Click(object sender, EventArgs e)
        {
            m_subjectAndMeasurementSelectionInterface.DeleteSelectedMeasurements(false);
        }

        /// <summary>
        /// Handles the contextMenuItem.Click event of the Grid controls.
        /// Called when to the context item for deleting the selected subjects is selected.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_contextMenuItemDeleteSubjects_Click(object sender, EventArgs e)
        {
            m_subjectAndMeasurementSelectionInterface.DeleteSelectedSubjects();
        }

        /// <summary>
        /// Handles the contextMenuItem.Click event of the Grid controls.
        /// Called when the user wants to edit the variable values for the selected subjects.
        /// </summary>
        /// <param name="sender">The object that fired the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_contextMenuItemEditVariableValues_Click(object sender, EventArgs e)
        {
            m_subjectAndMeasurementSelectionInterface.EditVariableValuesForSelectedSubjects();
        }
        #endregion
    }
    #endregion
}
