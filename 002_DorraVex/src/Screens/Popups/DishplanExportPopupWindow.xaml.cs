/*
 * Lets the user run a dish plan Excel export, either in a standard layout or into a chosen .xlsx
 * template. After building the window, the caller sets the year, week, meal type id and the
 * nutrient flag through the setter methods. Any of these not set before the export starts stays at
 * 0 or false. The Name of the checked radio button becomes the export type, and the template path
 * comes from a file dialog. ImportButton_Click runs the matching exporter on a BackgroundWorker
 * while a loading panel is shown, and the completion handler restores the panels and reports
 * errors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Win32;


using DorraVexBusinessObjects.Persistence;
using DorraVex.Screens;

using DorraVex.ImportExport;


namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaktionslogik für DishplanExportPopupWindow.xaml
    /// </summary>
    public partial class DishplanExportPopupWindow : Window
    {
        private PersistenceManager pm;
        private HashSet<String> SelectedArticleAttributes;
        /// <summary>
        /// Holds the Name of the checked radio button. DoWork compares it to the literal names
        /// "TemplateExport" and "StandardExport", so renaming a button in the XAML turns off that
        /// branch without any error.
        /// </summary>
        private String ExportType;
        private int Year;
        private int Week;
        private int CurrentMealTypeId;
        private bool showNutrientValues = false;
        private string FileName;
        
        

        public DishplanExportPopupWindow(PersistenceManager pm)
        {
            this.pm = pm;
            SelectedArticleAttributes = new HashSet<String>();
         
            InitializeComponent();

            // Setting ExportType directly as well means it holds a value before the user can
            // click, whether or not checking the button raises ExportType_Checked.
            StandardExport.IsChecked = true;
            ExportType = StandardExport.Name;
        }


        public void setCurrentCalendarWeek(int Year, int Week)
        {
            this.Year = Year;
            this.Week = Week;
        }

        public void setCurrentMealTypeId(int CurrentMealTypeId)
        {
            this.CurrentMealTypeId = CurrentMealTypeId;
        }

        public void setShowNutrientValues(bool showNutrientValues)
        {
            this.showNutrientValues = showNutrientValues;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }


        private void ExportType_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton checkBox = (RadioButton)sender;
            this.ExportType = checkBox.Name;
        }

        
        
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {

            MainPanel.Visibility = System.Windows.Visibility.Hidden;
            LoadingPanel.Visibility = System.Windows.Visibility.Visible;   
  
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(ImportButton_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Button_RunWorkerCompleted);          
            worker.RunWorkerAsync();
        }

        private void ImportButton_DoWork(object sender, DoWorkEventArgs e)
        {
            
            // Any other ExportType value matches neither branch, and the worker completes without
            // exporting or reporting anything.
            if (ExportType.Equals("TemplateExport"))
            {
                // With no chosen template file, the template export is skipped and no error
                // reaches the completion handler.
                if ((FileName != null) && (FileName.Length > 0))
                {
                    // Both exporters get the persistence manager from the current
                    // DorraVexApplication, not from the pm field. The path comes from
                    // this.FileName, which only ChooseTemplateFileButton_Click sets, so text typed
                    // into FileNameTextBox is not used.
                    DishplanExcelTemplateExport dishplanExcelTemplateExport = new DishplanExcelTemplateExport((Application.Current as DorraVexApplication).PersistenceManager, this.FileName, this.Year, this.Week, CurrentMealTypeId, showNutrientValues);
                    dishplanExcelTemplateExport.exportDishplan();
                }
            }
            else if (ExportType.Equals("StandardExport"))
            {
                DishplanExcelExport dishplanExcelExport = new DishplanExcelExport((Application.Current as DorraVexApplication).PersistenceManager, this.Year, this.Week, CurrentMealTypeId, showNutrientValues);
                dishplanExcelExport.exportDishplan();
            }
        }

        private void Button_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LoadingPanel.Visibility = System.Windows.Visibility.Hidden;
            MainPanel.Visibility = System.Windows.Visibility.Visible;
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ChooseTemplateFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Excel-Dateien (*.xlsx)|*.xlsx";
            Nullable<bool> result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Cancelling gives false, which leaves the
            // previous FileName and text box unchanged.
            if (result == true)
            {
                String filename = openFileDialog.FileName;
                FileNameTextBox.Text = filename;
                this.FileName = filename;
            }
        }
      

    }
}
