/*
 * Shows dish calculations from the persistence layer, filtered by a category combo box and an
 * optional search text, and lets the user drag a dish name out of the list. Window_Loaded fills
 * the combo box once, putting a catch-all entry first. Every category change or search reloads the
 * list through loadDishLibrary, which reads the selected category Id from the combo box. Dragging
 * sends only the dish name string, with a copy effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using DorraVex.UIControls;
using System.Collections.Generic;

namespace DorraVex.Screens.Popups
{
    /// <summary>
    /// Interaction logic for DishLibraryPopupWindow.xaml
    /// </summary>

    public partial class DishLibraryPopupWindow : Window
    {

        /// <summary>
        /// Guards Window_Loaded so the categories are fetched and the placeholder inserted only on
        /// the first load.
        /// </summary>
        private bool layoutIsUpToDate;

        public DishLibraryPopupWindow()
        {
            InitializeComponent();
        }

        private void initializeDishCategories(PersistenceManager pm)
        {
            ICollection<DishCategory> catlist = pm.GetDishMasterDataManager().GetAllDishCatagories();
            // The cast below requires the manager to return a List; the placeholder with Id 0 goes
            // to index 0 so it becomes the default selection.
            DishCategory allCats = new DishCategory() { Id = 0, Name = "Kategorie auswählen (Alle)" };
            ((List<DishCategory>)catlist).Insert(0, allCats);

            DishLibraryComboBox.ItemsSource = catlist;
            DishLibraryComboBox.DisplayMemberPath = "Name";
            DishLibraryComboBox.SelectedValuePath = "Id";

            // loadDishLibrary casts SelectedValue to int, so a selection must exist before it
            // runs; index 0 is the placeholder.
            DishLibraryComboBox.SelectedIndex = 0;
            loadDishLibrary(null);
        }

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!layoutIsUpToDate)
            {
                PersistenceManager mypm = ((DorraVex.DorraVexApplication)Application.Current).PersistenceManager;
                initializeDishCategories(mypm);

                layoutIsUpToDate = true;
            }
        }

        private void DishLibraryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            loadDishLibrary(null);
            // Switching category shows the whole list for that category and clears any earlier
            // search text.
            GlobalDishSearchTextBox.Text = "";
        }

        private void DishLibraryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void DishLibraryListBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBox parent = (ListBox)sender;
                // ContainerFromElement yields null when the pointer is not over an item, for
                // example on empty list space, and then no drag starts.
                ListBoxItem draggedItem = ItemsControl.ContainerFromElement((ListBox)(sender as ListBox), e.OriginalSource as DependencyObject) as ListBoxItem;
                if (draggedItem != null)
                {
                    string content = ((DishCalculation)draggedItem.DataContext).Name;

                    if (content != null)
                    {
                        // Drop targets receive the dish name as a string, not the DishCalculation
                        // object.
                        DragDrop.DoDragDrop(parent, content, DragDropEffects.Copy);
                    }
                }
            }
        }

        private void GlobalDishSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            SearchTextBox source = (SearchTextBox)e.Source;
            // Empty search text is ignored, and the current list stays as it is.
            if ((source.Text != null) && (source.Text.Length > 0))
            {
                loadDishLibrary(source.Text);
            }
        }

        #endregion

        #region Helper Methods

        private void loadDishLibrary(string searchstring)
        {
            PersistenceManager mypm = ((DorraVex.DorraVexApplication)Application.Current).PersistenceManager;
            DishMasterDataManager dmdmgr = mypm.GetDishMasterDataManager();
            // For the placeholder entry this looks up Id 0, and the managers below receive
            // whatever that lookup returns.
            DishCategory selectedCat = (DishCategory)mypm.Get(typeof(DishCategory), (int)DishLibraryComboBox.SelectedValue);

            ICollection<DishCalculation> dishCollection = null;
            // A null search string means no text filter; the category change and the initial load
            // call it this way.
            if (searchstring == null)
            {
                dishCollection = dmdmgr.GetAllDishCalculations(selectedCat);
            }
            else
            {
                dishCollection = dmdmgr.SearchAllDishCalculations(searchstring, selectedCat);
            }

            // Bind the data source to the ListBox control.
            DishLibraryListBox.ItemsSource = dishCollection;
            DishLibraryListBox.DisplayMemberPath = "Name";
            DishLibraryListBox.SelectedValuePath = "Id";

        }

        #endregion
    }
    }
