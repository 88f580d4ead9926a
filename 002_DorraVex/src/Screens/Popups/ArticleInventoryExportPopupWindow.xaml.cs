/*
 * Starts an inventory Excel export for the article filter given to the constructor, with no field
 * selection. The button click hides the main panel, shows the loading panel and runs
 * ArticleInventoryExcelExport on a BackgroundWorker. The completion handler runs on the UI thread.
 * It swaps the panels back and shows an error box if the export threw.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


using DorraVexBusinessObjects.Persistence;
using DorraVex.Screens;

using DorraVex.ImportExport;


namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaktionslogik für ArticleInventoryExportPopupWindow.xaml
    /// </summary>
    public partial class ArticleInventoryExportPopupWindow : Window
    {
        private PersistenceManager pm;
        private string searchString;
        private int articleCategoryId;

        /// <summary>
        /// searchString and articleCategoryId are only stored here and passed unchanged to the
        /// export.
        /// </summary>
        public ArticleInventoryExportPopupWindow(PersistenceManager pm, string searchString, int articleCategoryId)
        {
            this.pm = pm;
            this.searchString = searchString;
            this.articleCategoryId = articleCategoryId;
          
            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
              
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            
            MainPanel.Visibility = System.Windows.Visibility.Hidden;
            LoadingPanel.Visibility = System.Windows.Visibility.Visible;            
           
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(ExportButton_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportButton_RunWorkerCompleted);
           
            worker.RunWorkerAsync();
        }

        private void ExportButton_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {     
            LoadingPanel.Visibility = System.Windows.Visibility.Hidden;
            MainPanel.Visibility = System.Windows.Visibility.Visible;
            // Success shows no message. Only a failure is shown, using the exception's Message
            // text.
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportButton_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread, so nothing here may touch the window's controls.
            ArticleInventoryExcelExport articleInventoryExcelExport = new ArticleInventoryExcelExport(pm, searchString, articleCategoryId);
            articleInventoryExcelExport.exortArticles();
            
        }

    }
}
