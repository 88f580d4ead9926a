/*
 * Fills a pop-up list with meal templates from the application's meal master data manager and lets
 * the user drag one out. loadMealLibrary is the only code that fills the list. The first Loaded
 * event and any combo box change load every template, while a non-empty search loads only the
 * matches. Holding the left button while moving over an item starts a copy drag of that item's
 * template.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;
using System.Printing;
using DorraVexBusinessObjects.Domain;

namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaction logic for MealLibraryPopupWindow.xaml
    /// </summary>
    public partial class MealLibraryPopupWindow : Window
    {
        /// <summary>
        /// Loaded can fire more than once, so this flag limits the full initial load to the first
        /// time.
        /// </summary>
        private bool layoutIsUpToDate = false;
        public MealLibraryPopupWindow()
        {
            InitializeComponent();
        }      

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!layoutIsUpToDate)
            { 
                this.loadMealLibrary(null);
                layoutIsUpToDate = true;
            }            
        }

        private void MealLibraryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads all templates without reading the combo box's value, then clears the search
            // text.
            this.loadMealLibrary(null);
            GlobalMealSearchTextBox.Text = "";
        }

        private void MealLibraryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void MealLibraryListBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBox lb = (ListBox)sender;
                // Walks up from the element under the pointer to its ListBoxItem. The result is
                // null when the press is outside any item.
                var item = ItemsControl.ContainerFromElement((sender as ListBox), e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item != null)
                {
                    MealTemplate mealTemplate = ((MealTemplate)(item.DataContext));                    

                    if (mealTemplate != null)
                    { 
                        // The template object itself is the drag data. The call returns only after
                        // the drop ends.
                        DragDrop.DoDragDrop(lb, mealTemplate, DragDropEffects.Copy);
                    }                   
                }
            }
        }

        private void GlobalMealSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            UIControls.SearchTextBox caller = (UIControls.SearchTextBox)e.Source;
            string searchstring = caller.Text;
            // Empty or null text returns without reloading, so the list keeps its last results.
            if ((searchstring != null) && (searchstring.Length > 0))
            {
                this.loadMealLibrary(searchstring);
            }            
        }

        private void loadMealLibrary(string searchstring)
        {                        
            var mealManager = ((DorraVexApplication)(Application.Current)).PersistenceManager.GetMealMasterDataManager();
            ICollection<MealTemplate> mealtemplatelist = null;
            if (searchstring == null)
            {
                mealtemplatelist = mealManager.GetAllMealTemplates();
            } 
            else
            {
                mealtemplatelist = mealManager.SearchAllMealTemplates(searchstring);
            }            

            // Each item shows its NameClean property, and SelectedValue gives the template's Id.
            MealLibraryListBox.ItemsSource = (IEnumerable)mealtemplatelist;
            MealLibraryListBox.DisplayMemberPath = "NameClean";
            MealLibraryListBox.SelectedValuePath = "Id";
        }
    }

    
}
