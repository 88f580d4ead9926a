/*
 * Lets the user choose which dish attributes to export, then runs DishCalculationExcelExport on a
 * BackgroundWorker. The exporter gets the search string and category id from the caller, plus the
 * names of the checked checkboxes. The selection set starts with five boxes checked and follows
 * every Checked and Unchecked event. A loading panel hides the form during the export, and the
 * completion handler restores the form and shows any thrown exception in an error message box.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorraVex.Screens.Popups
{
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
    /// Interaction logic for DishExportFieldSelectionPopupWindow.xaml
    /// </summary>
    public partial class DishExportFieldSelectionPopupWindow : Window
    {
        private DorraVexBusinessObjects.Persistence.PersistenceManager pm;
        /// <summary>
        /// Passed to the exporter unchanged, together with CategoryId.
        /// </summary>
        private string searchString;
        private int CategoryId;
        /// <summary>
        /// Names of the checked checkboxes; as a set, a repeated add from preselection keeps one
        /// entry.
        /// </summary>
        private HashSet<string> SelectedAttributes;

        public DishExportFieldSelectionPopupWindow(DorraVexBusinessObjects.Persistence.PersistenceManager pm, string searchString, int CategoryId)
        {
            this.pm = pm;
            this.searchString = searchString;
            this.CategoryId = CategoryId;
            this.SelectedAttributes = new HashSet<string>();
            InitializeComponent();

            preselectForm();
        }

        private void preselectForm()
        {
            this.preselectBox(Id);
            this.preselectBox(Name);
            this.preselectBox(PortionSize1);
            this.preselectBox(PortionSize2);
            this.preselectBox(PreparationText);            
        }

        private void preselectBox(CheckBox thisBox)
        {
            thisBox.IsChecked = true;
            SelectedAttributes.Add(thisBox.Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Attribute_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox thisBox = (CheckBox)sender;
            this.SelectedAttributes.Add(thisBox.Name);
        }

        private void Attribute_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox thisBox = (CheckBox)sender;
            this.SelectedAttributes.Remove(thisBox.Name);
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // There is no success message; the user sees only the panels switching back, or an
            // error box.
            this.MainPanel.Visibility = Visibility.Collapsed;
            this.LoadingPanel.Visibility = Visibility.Visible;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.ExportButton_DoWork;
            worker.RunWorkerCompleted += this.ExportButton_RunWorkerCompleted;
            worker.RunWorkerAsync();

            
        }

        private void ExportButton_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread, because the worker was started from it. The panels come back
            // before the message box, so the form is visible behind the error.
            this.LoadingPanel.Visibility = Visibility.Collapsed;
            this.MainPanel.Visibility = Visibility.Visible;
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportButton_DoWork(object sender, DoWorkEventArgs e)
        {
            // Export dish calculations
            ImportExport.DishCalculationExcelExport exportObject = new ImportExport.DishCalculationExcelExport(this.pm, this.searchString, this.CategoryId, this.SelectedAttributes);
            // An exception thrown here arrives as e.Error in ExportButton_RunWorkerCompleted.
            exportObject.exortDishCalculations();
        }
    }
}
