using Melbelor.ZAF.Activity.Service.DataClasses_1;
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Base.UI;
using Melbelor.ZAF.VariableList.Service;
using Melbelor.ZAF.VariableList.Service.DataClasses_1;
using Melbelor.ZAF.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace Melbelor.ZAF.Activity.UI
{
    /// <summary>
    /// Implements the grid controller for the activity module trials grid.<br />
    /// <b>NZCActUIGridControllerTrials</b>
    /// </summary>
    class NZCActUIGridControllerTrials : NZCBaseUIGridControllerBase
    {
        #region Members
        /// <summary>
        /// Filled by CreateColumns, one entry per independent variable column. SetIVValues uses it
        /// to find the cells to refresh.
        /// </summary>
        private List<string>                                m_lstIVColumnNames              = new List<string>();
        /// <summary>
        /// Maps each shown trial to its row. It is only valid while rows are added in the same pass
        /// that fills it, so FillGrid clears both together. Trials without an entry are not shown
        /// and get no updates.
        /// </summary>
        private Dictionary<NZCActSActivityTrial, int>     m_mapTrialToRowIndex;

        private Button                                      m_btnAddVideos;
        private Button                                      m_btnRemoveVideos;

        /// <summary>
        /// These names are the keys used to look up columns and cells throughout the controller.
        /// </summary>
        private const string                                m_strSelectionColumnName        = "SelectionColumn";
        private const string                                m_strVideoFileColumnName        = "VideoFileColumn";
        private const string                                m_strSubjectsColumnName         = "SubjectsColumn";
        private const string                                m_strStatusColumnName           = "StatusColumn";
        private const string                                m_strDurationColumnName         = "DurationColumn";
        private const string                                m_strFrameRateColumnName        = "FrameRateColumn";
        private const string                                m_strDescriptionColumnName      = "DescriptionColumn";        
        #endregion


        #region Construction/Destruction
        /// <summary>
        /// Create a new NZCActUIGridControllerTrials object.
        /// </summary>
        /// <param name="dataGridView">The grid that must be controlled by this controller.</param>
        /// <param name="btnAddVideos">The button that must be used for adding videos.</param>
        /// <param name="btnRemoveVideos">The button that must be used for removing videos.</param>
        /// <param name="mainInterface">The main interface object that is used for centralised services.</param>
        public NZCActUIGridControllerTrials(DataGridView       dataGridView, 
                                            Button             btnAddVideos, 
                                            Button             btnRemoveVideos,
                                            NZIBaseUIMainInterface  mainInterface) : 
            base(dataGridView, mainInterface)
        {
            m_btnAddVideos = btnAddVideos;
            m_btnAddVideos.Click += new EventHandler(m_btnAddVideos_Click);
            m_btnRemoveVideos = btnRemoveVideos;
            m_btnRemoveVideos.Click += new EventHandler(m_btnRemoveVideos_Click);			
                        
            // Must exist before FillGrid below, which clears it and adds an entry for each row.
            m_mapTrialToRowIndex = new Dictionary<NZCActSActivityTrial, int>();
           
            this.Grid.CellContentClick    += new DataGridViewCellEventHandler(Grid_CellContentClick);
            this.Grid.SelectionChanged    += new EventHandler(Grid_SelectionChanged);
            
            // The grid is filled once here. Later refills are driven by application events.
            FillGrid();
        }
        #endregion


        #region Overrides
        /// <summary>
        /// Create the columns for the table.<br />
        /// Each independent variable selected for video measurements is a separate
        /// column in the table, with the variable name as its header.
        /// </summary>
        protected override void CreateColumns()
        {
            // The check box is read-only because its value only reflects the active trial. A click
            // is handled in Grid_CellContentClick by selecting the trial in the experiment, not by
            // toggling the cell.
            DataGridViewCheckBoxColumn selCol = AddCheckBoxColumn(string.Empty, m_strSelectionColumnName);
            selCol.MinimumWidth = 5;
            selCol.ReadOnly = true;
            AddTextBoxColumn(NZCTxtStrings.VideoFile, m_strVideoFileColumnName, true).Width = 100;
            AddTextBoxColumn(NZCTxtStrings.Subjects, m_strSubjectsColumnName, true);

            // Each IV variable is a separate column. Column must be read-only.
            foreach (NZCVlstSVariable variable in Experiment.GetVariablesSelectedForMeasurementType(VariableType.Subject, MeasurementType.VideoAnalysis))
            {
                // The column name is derived from the variable name. For example, a variable "Age"
                // gives column "AgeColumn".
                string columnName = variable.Name + "Column";
                m_lstIVColumnNames.Add(columnName);
                // The Tag keeps the variable so SetIVValues can read its ID when filling the
                // cells.
                AddTextBoxColumn(variable.Name, columnName, true).Tag = variable;
            }

            AddTextBoxColumn(NZCTxtStrings.Status, m_strStatusColumnName, true);
            AddTextBoxColumn(NZCTxtStrings.DurationInSeconds, m_strDurationColumnName, true);
            AddTextBoxColumn(NZCTxtStrings.FrameRate, m_strFrameRateColumnName, true);
            // Description is the only editable column, and it takes the remaining width.
            AddTextBoxColumn(NZCTxtStrings.Description, m_strDescriptionColumnName, false, false, DataGridViewAutoSizeColumnMode.Fill);            
        }

        /// <summary>
        /// Fills the grid with all trials.
        /// </summary>
        protected override void FillGrid()
        {
            // The flag stays set for the whole rebuild and is reset at the end of this method.
            IsFillingGrid = true;
            // Map and rows are cleared together so that every map entry points at the row built
            // for it.
            m_mapTrialToRowIndex.Clear();            
            Grid.Rows.Clear();
            
            foreach (NZCActSActivityTrial trial in Experiment.ActivityTrials)
            {
                AddTrialToGrid(trial);
            }

            // With no selected rows after a refill, UpdateButtonStates below disables the remove
            // button.
            this.Grid.ClearSelection();

            UpdateButtonStates();
            // Runs after all rows exist, because it looks up the active trial's row in the map.
            SetActiveTrialCheck();
			IsFillingGrid = false;
        }

        /// <summary>
        /// This method is called on every event the grid controller is interested in. 
        /// The method passes the event onto the right handler, running in the context
        /// of the thread that owns the grid.
        /// </summary>
        /// <param name="e">The event.</param>
        /// <param name="hint">Transported data that might have changed.</param>
        protected override void OnApplicationEvent(ApplicationEvent e, NZCBaseSEventHintBase hint)
        {
            // Invoke is synchronous: the thread raising the event waits until the grid thread has
            // handled it.
            if (this.Grid.InvokeRequired)
            {
                ApplicationEventHandler callback = new ApplicationEventHandler(HandleApplicationEvent);
                this.Grid.Invoke(callback, e, hint);
            }
            else
            {
                HandleApplicationEvent(e, hint);
            }
        }

        /// <summary>
        /// Do the actual work processing the events. It runs in the context
        /// of the thread that owns the grid.
        /// </summary>
        /// <param name="e">The event.</param>
        /// <param name="hint">The object that has changed, in cases leads up to
        /// information search in a limited part of table rows only.</param>
        private void HandleApplicationEvent(ApplicationEvent e, NZCBaseSEventHintBase hint)
        {
            // Events not listed here are ignored by this grid.
            switch (e)
            {
                case ApplicationEvent.ActionProgressAcquisitionModeChanged:
                case ApplicationEvent.ActionProgressMeasurementCalculated:
                {
                    UpdateButtonStates();
                    break;
                }

                // These events can change the set of trials, the columns or the row contents, so
                // the whole grid is rebuilt and the map with it.
                case ApplicationEvent.ItemsAdded:
                case ApplicationEvent.ItemsRemoved:
                case ApplicationEvent.MissingMediaFileLocationUpdated:
                case ApplicationEvent.MeasurementsAdded:
                case ApplicationEvent.MeasurementsDeleted:
                case ApplicationEvent.SubjectDependentVariableValuesChanged:
                case ApplicationEvent.NZEventIVDefinitionLayoutChanged:
                case ApplicationEvent.NZEventSubjectsLayoutChanged:
                case ApplicationEvent.NZEventExperimentOpened:
                case ApplicationEvent.NZEventExperimentCreated:
                {
                    FillGrid();
                    break;
                }

                // Only the row of the affected trial is rewritten. The hint must carry the subject
                // whose trial changed.
                case ApplicationEvent.NZEventTrialAcquisitionStatusChanged:
                {
                    NZCBaseSEventHint<NZCBaseSSubjectBase> subjectHint = hint as NZCBaseSEventHint<NZCBaseSSubjectBase>;
                    if (subjectHint == null)
                        throw new ArgumentException("Invalid hint");
                    NZCActSActivityTrial trial = (subjectHint.Data as NZCActSActivitySubject).Trial;
                    
                    // A trial that has no row in this grid is skipped.
                    if (m_mapTrialToRowIndex.ContainsKey(trial))
                    {
                        UpdateTrialValuesInGrid(trial);
                    }
                    break;
                }
            
                case ApplicationEvent.MeasurementChanged:
                {
                    NZCBaseSEventHint<NZCBaseSMeasurementBase> measurementHint = hint as NZCBaseSEventHint<NZCBaseSMeasurementBase>;
                    if (measurementHint == null)
                        throw new ArgumentException("Invalid hint");
                    NZCActSActivityTrial trial = (measurementHint.Data as NZCActSActivityMeasurement).Subject.Trial;

                    if (m_mapTrialToRowIndex.ContainsKey(trial))
                    {
                        UpdateTrialValuesInGrid(trial);
                    }
                    break;
                }

                case ApplicationEvent.ActivityTrialSelected:
                {
                    SetActiveTrialCheck();
                    break;
                }              
            }
            
        }
        #endregion

 
        #region Private Methods
        /// <summary>
        /// Updates the add / remove video buttons.<br />
        /// When acquisition is running, the add button must be disabled.<br />
        /// When acquisition is running or no rows are selected, the remove button must be disabled.
        /// </summary>
        private void UpdateButtonStates()
        {
            // Adding is possible whenever acquisition is not running. Removing also needs at least
            // one selected row.
            m_btnAddVideos.Enabled = !MainInterface.IsAcquisitionStarted;
            m_btnRemoveVideos.Enabled = !MainInterface.IsAcquisitionStarted && Grid.SelectedRows.Count > 0;
        }

        /// <summary>
        /// Adds the trial info to the grid.
        /// </summary>
        /// <param name="trial">The trial to show info for.</param>
        private void AddTrialToGrid(NZCActSActivityTrial trial)
        {
            // Rows.Add returns the index of the new row. The map entry must exist before
            // UpdateTrialValuesInGrid, which looks the index up.
            int rowIndex = Grid.Rows.Add();
            m_mapTrialToRowIndex.Add(trial, rowIndex);
            UpdateTrialValuesInGrid(trial);
        }

        /// <summary>
        /// Updates the trial values in the grid.
        /// </summary>
        /// <param name="trial">The trial.</param>
        private void UpdateTrialValuesInGrid(NZCActSActivityTrial trial)
        {
            // Throws if the trial has no row, so callers only pass trials present in the map.
            int rowIndex = m_mapTrialToRowIndex[trial];
            Grid.Rows[rowIndex].Tag = trial;
            Grid.Rows[rowIndex].Cells[m_strVideoFileColumnName].Value = Path.GetFileName(trial.VideoFilePath);
            Grid.Rows[rowIndex].Cells[m_strVideoFileColumnName].ToolTipText = trial.VideoFilePath;
            // The background is only set here for a missing file. Rows are recreated by FillGrid
            // on MissingMediaFileLocationUpdated, so a found file gets a fresh row.
            if (!trial.MediaFilePresent)
            {
                Grid.Rows[rowIndex].Cells[m_strVideoFileColumnName].Style.BackColor = NZCBaseUIColors.MediaFileMissing;
            }

            Grid.Rows[rowIndex].Cells[m_strSubjectsColumnName].Value = trial.Subjects.Count.ToString();

            SetAcquisitionStatusValue(trial);
            SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strFrameRateColumnName], trial.VideoFrameRate);
            // Duration in seconds is frames divided by frame rate. For example, 750 frames at 25
            // fps gives 30. An unknown (NaN) frame rate shows as an unknown duration.
            SetCellDoubleValue(Grid.Rows[rowIndex].Cells[m_strDurationColumnName], !double.IsNaN(trial.VideoFrameRate) ? trial.VideoDurationInFrames / trial.VideoFrameRate : double.NaN );            
            Grid.Rows[rowIndex].Cells[m_strDescriptionColumnName].Value = trial.Description;

            SetIVValues(trial);
        }

        /// <summary>
        /// Translates the trial acquisition status to a text and a color and sets it in the grid.
        /// </summary>
        /// <param name="trial">The trial.</param>
        private void SetAcquisitionStatusValue(NZCActSActivityTrial trial)
        {
            int rowIndex = m_mapTrialToRowIndex[trial];
            DataGridViewCell cell = Grid.Rows[rowIndex].Cells[m_strStatusColumnName];
            // A status not listed leaves the cell unchanged. Undefined only sets the text and
            // keeps the current background.
            switch (trial.AcquisitionStatus)
            {
                case AcquisitionStatus.Undefined:
                {
                    cell.Value = NZCTxtStrings.MissingValue;
                    break;
                }
		
                case AcquisitionStatus.NotAcquired:
                {
                    cell.Value = NZCTxtStrings.AcquisitionStatusNextAcquire;
                    cell.Style.BackColor = NZCBaseUIColors.AcquisitionStatusNotAcquired;
                    break;
                }

                case AcquisitionStatus.PartiallyAcquired:
                {
                    cell.Value = NZCTxtStrings.AcquisitionStatusPartiallyAcquired;
                    cell.Style.BackColor = NZCBaseUIColors.AcquisitionStatusPartiallyAcquired;
                    break;
                }

                case AcquisitionStatus.AcquisitionCompleted:
                {
                    cell.Value = NZCTxtStrings.AcquisitionStatusAcquired;
                    cell.Style.BackColor = NZCBaseUIColors.AcquisitionStatusAcquired;
                    break;
                }

                // Both states show the same text and color.
                case AcquisitionStatus.NoSubjectsDefined:
                case AcquisitionStatus.NoMeasurementsDefined:
                {
                    cell.Value = NZCTxtStrings.AcquisitionStatusNextDetect;
                    cell.Style.BackColor = NZCBaseUIColors.AcquisitionNoSubjectsOrMeasurementsDefined;
                    break;
                }

                case AcquisitionStatus.VideoError:
                {
                    cell.Value = NZCTxtStrings.AcquisitionStatusVideoErrorMissingFrames;
                    cell.Style.BackColor = NZCBaseUIColors.VideoError;
                    break;
                }
            }
        }

        /// <summary>
        /// Set the independent variable values for the specified trial.
        /// </summary>
        /// <param name="trial">The trial to set the IV values for.</param>
        private void SetIVValues(NZCActSActivityTrial trial)
        {
            int rowIndex = m_mapTrialToRowIndex[trial];
            foreach(string columnName in m_lstIVColumnNames)
            {
                // The Tag was set to the variable in CreateColumns.
                NZCVlstSVariable variable = Grid.Columns[columnName].Tag as NZCVlstSVariable;
                Grid.Rows[rowIndex].Cells[columnName].Value =  trial.GetIVValuesString(variable.ID);
            }            	                              
        }

        /// <summary>
        /// Sets the active trial image in the selection column.
        /// </summary>
        private void SetActiveTrialCheck()
        {
            // Without an active trial nothing changes, so check marks and colors from before stay
            // as they are.
            if (Experiment.HasActiveActivityTrial)
            {
                // Row selection is dropped every time the active trial marking is refreshed.
                Grid.ClearSelection();

                // Throws if the active trial has no row in this grid.
                int activeRowIndex = m_mapTrialToRowIndex[Experiment.ActiveActivityTrial];
                foreach (DataGridViewRow row in Grid.Rows)
                {
                    // The row of the active trial gets the active trial color, all other rows get the default colors.
                    if (row.Index == activeRowIndex)
                    {
                        row.Cells[m_strSelectionColumnName].Value = true;
                        row.DefaultCellStyle.BackColor = NZCBaseUIColors.ActiveTrial;
                        row.Cells[m_strDescriptionColumnName].Style.BackColor = NZCBaseUIColors.ActiveTrial;
                    }
                    else
                    {
                        row.Cells[m_strSelectionColumnName].Value = false;
                        // Other rows get the read-only color, while their description cell gets
                        // the default color because it is editable.
                        row.DefaultCellStyle.BackColor = NZCBaseUIColors.GridReadOnlyCell;
                        row.Cells[m_strDescriptionColumnName].Style.BackColor = NZCBaseUIColors.GridDefaultCell;
                    }
                }
            }
        }
        #endregion


        #region Event handlers
        /// <summary>
        /// Implements the logic for adding videos.<br />
        /// It opens the file open dialog and allows multiselect.<br />
        /// It sets the filter string.
        /// The first trial added is selected as the active trial.
        /// This method is called in response to a click on the 'Add Videos...' button.
        /// </summary>
        private void OnAddVideos()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.Multiselect = true;
            dlg.Filter = NZCTxtStrings.FilterVideoFiles;

            // If the directory is available, initialize to the last used directory.
            string lastUsedMediaFolder = Experiment.GetLastUsedMediaFolderForMeasurementType(MeasurementType.VideoAnalysis);
            // The stored folder may no longer exist. In that case the dialog keeps its default
            // start folder.
            if (!String.IsNullOrEmpty(lastUsedMediaFolder) && Directory.Exists(lastUsedMediaFolder))
            {
                dlg.InitialDirectory = lastUsedMediaFolder;
            }

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Only the first chosen file selects the active trial and records the last used
                // folder.
                NZCActSActivityTrial firstTrialAdded = null;
                Cursor.Current = Cursors.WaitCursor;

                foreach (string fileName in dlg.FileNames)
                {
                    NZCActSActivityTrial actTrial = Experiment.AddActivityTrial(fileName);
                    if (firstTrialAdded == null)
                    {
                        firstTrialAdded = actTrial;
                        // Register the video folder as the last used folder for this measurement type.
                        Experiment.SetMeasurementTypeLastUsedMediaFolder(MeasurementType.VideoAnalysis, Path.GetDirectoryName(fileName));
                    }
                }
                
                Cursor.Current = Cursors.Default;

                // Select the first trial added, this will load the trial into the video playback module.
                if (firstTrialAdded != null)
                {
                    // Selecting the trial is what loads it into video playback.
                    this.Experiment.SelectActiveActivityTrial(firstTrialAdded);
                }
            }
            // The dialog is disposed whether or not the user confirmed.
            dlg.Dispose();
        }

        /// <summary>
        /// Implements the logic for removing videos.<br />
        /// Gets the list of selected rows.<br />
        /// Removes all selected trials from the experiment after confirmation.<br />
        /// This method is called in response to a click on the 'Remove Videos' button.
        /// </summary>
        private void OnRemoveVideos()
        {
            List<NZCActSActivityTrial> selectedTrials = new List<NZCActSActivityTrial>();
            foreach (DataGridViewRow selectedRow in this.Grid.SelectedRows)
            {
                // Each row's Tag holds its trial, set in UpdateTrialValuesInGrid.
                selectedTrials.Add(selectedRow.Tag as NZCActSActivityTrial);
            }
            
            // Prepare the warning message.
            String strWarningMsg;
		    // The single-file message takes no count, while the multi-file message is formatted
		    // with the number of trials.
		    if (selectedTrials.Count == 1)
		    {
                strWarningMsg = NZCTxtMessages.FormatRemoveVideoFileFromExperiment;
		    } 
		    else
		    {
                strWarningMsg = String.Format(NZCTxtMessages.FormatRemoveVideoFilesFromExperiment, selectedTrials.Count);
		    }
            
            DialogResult answer = MessageBox.Show(strWarningMsg, NZCTxtStrings.ApplicationName,  MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (answer == DialogResult.Yes)
		   {
                Experiment.RemoveActivityTrials(selectedTrials);
		   }
        }
        
        /// <summary>
        /// Called when the add button is clicked.<br />
        /// It calls the OnAddVideos method.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void m_btnAddVideos_Click(object sender, EventArgs e)
        {
            OnAddVideos();
        }

        /// <summary>
        /// Called when the remove button is clicked.<br />
        /// It calls the OnRemoveVideos method.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void m_btnRemoveVideos_Click(object sender, EventArgs e)
        {
            OnRemoveVideos();
        }

        /// <summary>
        /// This method is called when the mouse button is clicked (pressed and released) on any cell.
        /// It determines if the  user clicked on the select column and selects the trial.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The details on the event as it occurred.</param>
        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index of -1 is the header row. Clicks are ignored while acquisition runs, the
            // same condition that disables both buttons.
            if (e.RowIndex >= 0 &&
                e.ColumnIndex == this.Grid.Columns[m_strSelectionColumnName].Index && 
                !MainInterface.IsAcquisitionStarted)
            {
                // The check mark itself is set by SetActiveTrialCheck, not by this click.
                NZCActSActivityTrial trial = this.Grid.Rows[e.RowIndex].Tag as NZCActSActivityTrial;
               
                Experiment.SelectActiveActivityTrial(trial);
            }
        }

        /// <summary>
        /// Called when the grid selection has changed.
        /// Process selection.
        /// </summary>
        /// <param name="sender">The object on which the event is called.</param>
        /// <param name="e">The event arguments.</param>
        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            // A click in the selection column picks the active trial but must not select rows for
            // removal, so the selection is dropped.
            if (this.Grid.CurrentCell != null && this.Grid.CurrentCell.OwningColumn.Name == m_strSelectionColumnName)
            {
                this.Grid.ClearSelection();
            }

            // The remove button follows the row selection, so its state is refreshed on every
            // change.
            UpdateButtonStates();
        }
        #endregion
    }
}
