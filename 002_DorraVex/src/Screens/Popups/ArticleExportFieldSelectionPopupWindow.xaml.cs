/*
 * Lets the user pick which article fields go into an Excel export, then runs that export on a
 * background thread. The constructor stores the persistence manager, search string and category
 * id, builds the window and ticks a default set of check boxes. The Name of each ticked box is
 * kept in a set, and the Checked and Unchecked handlers keep that set in step with the boxes.
 * Clicking export swaps the main panel for a loading panel and hands the stored filter and the set
 * to ArticleExcelExport in DoWork. The completion handler restores the panels and shows any error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


using DorraVexBusinessObjects.Persistence;
using DorraVex.Screens;

using DorraVex.ImportExport; 


namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaktionslogik für ArticleExportFieldSelectionPopupWindow.xaml
    /// </summary>
    public partial class ArticleExportFieldSelectionPopupWindow : Window
    {
        private PersistenceManager pm;
        private string searchString;
        private int articleCategoryId;
        /// <summary>
        /// Holds check box Names, not their labels, so the Name of each box in the XAML is the
        /// field key passed to the export. Because it is a set, a repeated add does nothing.
        /// </summary>
        private HashSet<String> SelectedArticleAttributes;

        public ArticleExportFieldSelectionPopupWindow(PersistenceManager pm, string searchString, int articleCategoryId)
        {
            this.pm = pm;
            this.searchString = searchString;
            this.articleCategoryId = articleCategoryId;
            // Created before InitializeComponent and preselectForm, so the set exists before any
            // box gets checked.
            SelectedArticleAttributes = new HashSet<String>();
          
            InitializeComponent();

            // Must come after InitializeComponent, because the boxes it ticks are created there.
            preselectForm();

        }
        /// <summary>
        /// setzt Standardauswahl der Exportfelder
        /// </summary>
        private void preselectForm()
        {
            preselectBox(this.Id);
            preselectBox(this.Name);
            preselectBox(this.ArticleClassName);
            preselectBox(this.Price);
            preselectBox(this.NutrientCarbonHyrate);
            preselectBox(this.NutrientProtein);
            preselectBox(this.NutrientFat);
            preselectBox(this.Kcal);
            preselectBox(this.OrderId);
            preselectBox(this.OrderUnitText);
            preselectBox(this.ShowInOrderList);
            preselectBox(this.PurchaseListPosition);
        }

        private void preselectBox(CheckBox thisBox)
        {
            thisBox.IsChecked = true;
            // Adding the Name directly keeps the set correct even if no Checked handler is
            // attached to this box. A second add from the handler is harmless in a set.
            SelectedArticleAttributes.Add(thisBox.Name);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void ArticleAttribute_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox) sender;

            this.SelectedArticleAttributes.Add(checkBox.Name);
        }

        private void ArticleAttribute_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;

            this.SelectedArticleAttributes.Remove(checkBox.Name);
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            
            // Hiding MainPanel stops the user from changing the selection or starting a second
            // export while the worker runs.
            MainPanel.Visibility = System.Windows.Visibility.Hidden;
            LoadingPanel.Visibility = System.Windows.Visibility.Visible;            
           
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(ExportButton_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportButton_RunWorkerCompleted);
           
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread, which is why it may touch the panels.
            worker.RunWorkerAsync();
        }

        private void ExportButton_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {     
            LoadingPanel.Visibility = System.Windows.Visibility.Hidden;
            MainPanel.Visibility = System.Windows.Visibility.Visible;
            // An exception thrown in ExportButton_DoWork is caught by BackgroundWorker and arrives
            // here in e.Error instead of ending the app.
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportButton_DoWork(object sender, DoWorkEventArgs e)
        {
            // The set is read here while MainPanel is hidden, so the user cannot change it during
            // the export.
            ArticleExcelExport articleExcelExport = new ArticleExcelExport(pm, searchString, articleCategoryId, SelectedArticleAttributes);
            articleExcelExport.exortArticles();
            
        }

    }
}
