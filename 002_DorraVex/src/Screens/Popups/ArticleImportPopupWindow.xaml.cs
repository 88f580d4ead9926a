/*
 * Lets the user pick an .xlsx file and a set of article attributes, then run ArticleExcelImport
 * first as a check and then as an import. The chosen path and the names of the checked checkboxes
 * are handed to the importer on a BackgroundWorker thread, while a loading panel replaces the main
 * panel. Each DoWork posts its message back through the Dispatcher, and Button_RunWorkerCompleted
 * restores the panels and reports any thrown exception. The Import button is enabled only when a
 * check returns true. Changing the file or any attribute disables Import again, so a new check is
 * needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaction logic for ArticleImportPopupWindow.xaml
    /// </summary>
    public partial class ArticleImportPopupWindow : Window
    {
        private DorraVexBusinessObjects.Persistence.PersistenceManager pm;
        /// <summary>
        /// Holds the Name of each checked attribute checkbox and is passed to the importer; as a
        /// set, adding the same name twice leaves one entry.
        /// </summary>
        private HashSet<string> SelectedArticleAttributes;
        /// <summary>
        /// Set only by ChooseImportFileButton_Click, and read by both DoWork methods.
        /// </summary>
        private string FileName;

        public ArticleImportPopupWindow(DorraVexBusinessObjects.Persistence.PersistenceManager pm)
        {
            this.pm = pm;
            this.SelectedArticleAttributes = new HashSet<string>();
            InitializeComponent();

            preselectForm();
        }

        private void preselectForm()
        {
            this.preselectBox(Id);
            this.preselectBox(Price);
        }

        private void preselectBox(CheckBox thisBox)
        {
            thisBox.IsChecked = true;
            // If a Checked handler also fires for this assignment, it adds the same name again,
            // and the set ignores the repeat.
            SelectedArticleAttributes.Add(thisBox.Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void ArticleAttribute_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox thisBox = (CheckBox)sender;
            this.SelectedArticleAttributes.Add(thisBox.Name);

            // A changed selection makes the last check result stale, so Import stays off until
            // Check succeeds again, and the message area goes back to neutral.
            this.ImportButton.IsEnabled = false;
            this.MessageTextBox.Text = null;
            this.MessageTextBoxBorder.BorderBrush = Brushes.LightGray;
        }

        private void ArticleAttribute_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox thisBox = (CheckBox)sender;
            this.SelectedArticleAttributes.Remove(thisBox.Name);

            this.ImportButton.IsEnabled = false;
            this.MessageTextBox.Text = null;
            this.MessageTextBoxBorder.BorderBrush = Brushes.LightGray;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the worker starts, so a second click cannot queue another import
            // while one runs.
            this.ImportButton.IsEnabled = false;
            this.MainPanel.Visibility = Visibility.Collapsed;
            this.LoadingPanel.Visibility = Visibility.Visible;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.ImportButton_DoWork;
            worker.RunWorkerCompleted += this.Button_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void ImportButton_DoWork(object sender, DoWorkEventArgs e)
        {
            // Import articles
            ImportExport.ArticleExcelImport importObject = new ImportExport.ArticleExcelImport(this.pm, this.FileName, this.SelectedArticleAttributes);
            string message = null;
            // The second argument is true here and false in CheckButton_DoWork; apart from the
            // button state, that is the only difference between the two runs.
            importObject.importArticles(ref message, true);

            // DoWork runs on a worker thread, so UI changes are marshalled to the Dispatcher.
            // After an import, Import stays disabled until the user checks again.
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ImportButton.IsEnabled = false;
                    this.MessageTextBox.Text = message;
                    this.MessageTextBoxBorder.BorderBrush = Brushes.CornflowerBlue;
                }));
        }

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            this.MainPanel.Visibility = Visibility.Collapsed;
            this.LoadingPanel.Visibility = Visibility.Visible;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.CheckButton_DoWork;
            worker.RunWorkerCompleted += this.Button_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void CheckButton_DoWork(object sender, DoWorkEventArgs e)
        {
            // Test Excel import to database
            ImportExport.ArticleExcelImport importObject = new ImportExport.ArticleExcelImport(this.pm, this.FileName, this.SelectedArticleAttributes);
            string message = null;
            // The returned bool becomes the Import button's state: true enables it, while false
            // leaves it disabled and still shows the message.
            bool importArticleState = importObject.importArticles(ref message, false);

            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.ImportButton.IsEnabled = importArticleState;
                    this.MessageTextBox.Text = message;

                    Brush newBorderBrush = Brushes.CornflowerBlue;
                    this.MessageTextBoxBorder.BorderBrush = newBorderBrush;
                }));
        }

        /// <summary>
        /// Shared by check and import; it swaps the panels and shows any error thrown in DoWork,
        /// while results are shown by the Dispatcher calls in DoWork.
        /// </summary>
        private void Button_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If DoWork throws, its Dispatcher call is never reached, so this is where the error
            // reaches the user: a red border, and Import disabled.
            if (e.Error != null)
            {
                this.ImportButton.IsEnabled = false;
                this.MessageTextBox.Text = e.Error.Message;
                this.MessageTextBoxBorder.BorderBrush = Brushes.Red;
            }
            this.LoadingPanel.Visibility = Visibility.Collapsed;
            this.MainPanel.Visibility = Visibility.Visible;
        }

        private void ChooseImportFileButton_Click(object sender, RoutedEventArgs e)
        {
            // ChooseImportFile
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Excel-Dateien (*.xlsx)|*.xlsx";

            // Open document
            Nullable<bool> result = dlg.ShowDialog();
            // ShowDialog returns bool?, and cancelling gives false, which keeps the previous file,
            // message and button state.
            if (result == true)
            {
                string tmpFileName = dlg.FileName;
                this.FileNameTextBox.Text = tmpFileName;
                this.FileName = tmpFileName;

                // A new file invalidates any earlier check, in the same way as an attribute
                // change.
                this.ImportButton.IsEnabled = false;
                this.MessageTextBox.Text = null;
                this.MessageTextBoxBorder.BorderBrush = Brushes.LightGray;
            }
        }
    }
}
