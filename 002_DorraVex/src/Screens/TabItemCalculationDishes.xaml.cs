/*
 * Drives the WPF screen for building and maintaining dish calculations from articles. It fills the
 * category, releasing-unit and library lists from the PersistenceManager and keeps an editable
 * grid of TemporaryDishCalculationArticle rows. From each row's price, calculation factor and
 * quantities it computes a cost per portion. Selecting a library entry switches to update mode and
 * loads that entry's rows on a BackgroundWorker. Saving either inserts a new calculation, whose
 * name must be unique, or changes the loaded one inside a transaction, rebuilding its article rows
 * from the grid. The event handlers share the layoutIsUpToDate flag, currentAccessMode and
 * currentPortionCount, and price totals are recomputed through a delayed dispatcher callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using NHibernate;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using VisualPrint;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Threading;
using DorraVex.UIControls;
using DorraVex.Utils;

namespace DorraVex.Screens
{
    /// <summary>
    /// Interaction-Logik für TabItemCalculationDishes.xaml
    /// </summary>
    public partial class TabItemCalculationDishes : UserControl
    {
        /// <summary>
        /// Rows of the ingredient grid. The collection stays null until UserControl_Loaded creates
        /// it, which is why the helpers test it for null. DoWork later replaces the whole instance,
        /// so the grid's ItemsSource has to be rebound to each new collection.
        /// </summary>
        public ObservableCollection<TemporaryDishCalculationArticle> TemporaryDishCalculationArticles { get; private set; }

        // Access type to database and layout monitoring
        private int ACCESS_MODE_UNDEFINED = -1;
        /// <summary>
        /// Mode constant compared against currentAccessMode. In new mode SaveButton_Click inserts a
        /// new calculation; in update mode it changes the one whose id is in IdTextBox.
        /// </summary>
        private int ACCESS_MODE_NEW = 0;
        private int ACCESS_MODE_UPDATE = 1;
        /// <summary>
        /// Starts at -1, the undefined value, until setAccessMode first runs. setAccessMode only
        /// acts when the requested mode differs from this value.
        /// </summary>
        private int currentAccessMode = -1;

        /// <summary>
        /// Lower bound for the number of grid rows. The grid is padded with empty rows up to this
        /// count when the form is cleared or a calculation is loaded.
        /// </summary>
        private int MIN_ACTICLE_LIST_COUNT = 5;

        /// <summary>
        /// Becomes true once setup or a refresh has finished. While it is false,
        /// PortionCountTextBox_TextChanged ignores edits and UserControl_Loaded performs its setup.
        /// refreshMasterData and refreshCalculation hold it false while they work.
        /// </summary>
        private bool layoutIsUpToDate;
        /// <summary>
        /// Hands the calculation from setDishCalculationArticleListToForm to the DoWork background
        /// method, which reads it to build the new grid rows.
        /// </summary>
        private DishCalculation currentDishCalculation;
        /// <summary>
        /// Portion count that the current row quantities refer to.
        /// updateArticleReleaseUnitQuantities scales quantities by the new count divided by this
        /// value and then stores the new count. fillDishFormValues sets it to the loaded
        /// calculation's count.
        /// </summary>
        private int currentPortionCount = 1;


        /// <summary>
        /// Constructor
        /// </summary>
        public TabItemCalculationDishes()
        {
            // Once the XAML elements exist, the instance stores itself in the application object's
            // TabItemCalculationDishes property, so it can be reached through Application.Current.
            this.InitializeComponent();

            ((DorraVexApplication)Application.Current).TabItemCalculationDishes = this;
        }


        /// <summary>
        /// Reloads master data.
        /// </summary>
        /// <param name="part">masterdata part</param>
        public void refreshMasterData(string part)
        {
            // While the flag is false, PortionCountTextBox_TextChanged does nothing, so rebinding
            // lists cannot trigger quantity rescaling; the flag is set back to true at the end. A
            // null part refreshes every section below; any other value refreshes only the section
            // whose name matches exactly.
            layoutIsUpToDate = false;

            PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;

            if (part == null || part == "ArticleCategories")
            {
                // initializeArticleCategories already selects the first entry and loads the
                // library. Selecting index 0 again and reloading with a null search shows the
                // unfiltered articles of the placeholder category.
                this.initializeArticleCategories(persistenceManager);
                if (this.ArticleLibraryComboBox.Items.Count > 0)
                {
                    this.ArticleLibraryComboBox.SelectedIndex = 0;
                }
                this.loadArticleLibrary(null);
            }

            if (part == null || part == "DishCategories")
            {
                this.initializeDishCategories(persistenceManager);
            }

            if (part == null || part == "Articles")
            {
                string searchString = this.GlobalArticleSearchTextBox.Text;
                // An empty search box is turned into null, so loadArticleLibrary lists all
                // articles of the selected category instead of running a search.
                if (searchString.Length == 0)
                {
                    searchString = null;
                }
                this.loadArticleLibrary(searchString);
            }

            if (part == null || part == "CalculationUnits")
            {
                // Rebinds the releasing-unit combobox when the calculation units are refreshed.
                this.initializeReleasingUnits(persistenceManager);
            }

            this.layoutIsUpToDate = true;
        }


        /// <summary>
        /// adapt access rights to the needed needs for this form.
        /// </summary>
        private void RealizePermissionDependencies()
        {
            // Both Excel export buttons are made visible unconditionally; UserControl_Loaded calls
            // this once during its setup.
            this.ExcelExportArticlesButton.Visibility = Visibility.Visible;
            this.ExcelExportDishCalculationsButton.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Initializes the article category combobox.
        /// </summary>
        /// <param name="pm">PersistenceManager</param>
        private void initializeArticleCategories(PersistenceManager pm)
        {
            // The cast requires the manager to return an actual List<ArticleCategory>; otherwise
            // an InvalidCastException is thrown. A placeholder category with Id 0 is inserted
            // first, and its value 0 is what the Excel export and loadArticleLibrary receive as
            // the category id when it is chosen.
            List<ArticleCategory> l = (List<ArticleCategory>)pm.GetArticleMasterDataManager().GetAllArticleCatagories();
            ArticleCategory ac = new ArticleCategory() { Id = 0, Name = "Kategorie auswählen (Alle)" };
            l.Insert(0, ac);
            // Binding the items and then selecting index 0 can raise
            // ArticleLibraryComboBox_SelectionChanged, which also reloads the library and empties
            // the global article search box.
            this.ArticleLibraryComboBox.ItemsSource = l;
            this.ArticleLibraryComboBox.DisplayMemberPath = "Name";
            this.ArticleLibraryComboBox.SelectedValuePath = "Id";
            this.ArticleLibraryComboBox.SelectedIndex = 0;
            this.loadArticleLibrary(null);
        }


        /// <summary>
        /// Initializes the dish category combobox.
        /// </summary>
        /// <param name="pm">PersistenceManager</param>
        private void initializeDishCategories(PersistenceManager pm)
        {
            // Categories
            DishMasterDataManager manager = pm.GetDishMasterDataManager();
            // Two separate lookups are made. The first result is bound as it is to the editing
            // combobox, which therefore has no placeholder entry. The second, cast to List, gets
            // the Id 0 placeholder used for filtering the library.
            ICollection<DishCategory> dishCategories = manager.GetAllDishCatagories();
            this.DishCategoryComboBox.ItemsSource = dishCategories;
            this.DishCategoryComboBox.DisplayMemberPath = "Name";
            this.DishCategoryComboBox.SelectedValuePath = "Id";

            // Library
            List<DishCategory> l = (List<DishCategory>)manager.GetAllDishCatagories();
            DishCategory dc = new DishCategory() { Id = 0, Name = "Kategorie auswählen (Alle)" };
            l.Insert(0, dc);
            this.DishLibraryComboBox.ItemsSource = l;
            this.DishLibraryComboBox.DisplayMemberPath = "Name";
            this.DishLibraryComboBox.SelectedValuePath = "Id";
            this.DishLibraryComboBox.SelectedIndex = 0;

            // Loads the library for the placeholder category with no search text.
            this.loadDishLibrary(null);
        }


        /// <summary>
        /// Initializes the releasing units.
        /// </summary>
        /// <param name="pm">PersistenceManager</param>
        private void initializeReleasingUnits(PersistenceManager pm)
        {
            // The combobox items are ReleasingUnit entities and SelectedValue yields their Id.
            // SaveButton_Click and ReleasingUnitComboBox_SelectionChanged cast that value to int.
            ICollection<ReleasingUnit> releasingUnits = pm.GetDishMasterDataManager().GetAllReleasingUnits();
            this.ReleasingUnitComboBox.ItemsSource = releasingUnits;
            this.ReleasingUnitComboBox.DisplayMemberPath = "Name";
            this.ReleasingUnitComboBox.SelectedValuePath = "Id";
        }


        /// <summary>
        /// Initializes the user control after it is loaded.
        /// </summary>
        /// <param name="sender">UserControl</param>
        /// <param name="e">RoutedEventArgs</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised more than once, for example when the tab is shown again. The
            // flag limits the setup below to runs where it is still false. The grid collection is
            // created here and seeded with MIN_ACTICLE_LIST_COUNT empty rows before the first
            // price calculation.
            if (this.layoutIsUpToDate == false)
            {
                PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;

                this.initializeArticleCategories(persistenceManager);
                this.initializeDishCategories(persistenceManager);
                this.initializeReleasingUnits(persistenceManager);

                if (this.ArticleLibraryComboBox.Items.Count > 0)
                {
                    this.ArticleLibraryComboBox.SelectedIndex = 0;
                    this.loadArticleLibrary(null);
                }

                this.TemporaryDishCalculationArticles = new ObservableCollection<TemporaryDishCalculationArticle>();
                this.TemporaryDishCalculationArticlesList.ItemsSource = this.TemporaryDishCalculationArticles;

                for (int i = 0; i < MIN_ACTICLE_LIST_COUNT; ++i)
                {
                    this.addEmptyTemporaryDishCalculationArticle(TemporaryDishCalculationArticles);
                }
                // Prices are computed over empty rows, which gives 0 for both portion sizes.
                // Switching from the undefined mode to new mode right after this also clears the
                // form and seeds the grid again.
                this.calculatePrices();

                // Grund-Setups
                this.setAccessMode(ACCESS_MODE_NEW, true);
                this.RealizePermissionDependencies();

                this.layoutIsUpToDate = true;
            }
        }


        /// <summary>
        /// Event handler for the got focus event on textboxes of the articles list
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ArticleTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the grid row that the focused text box is bound to, so focusing any cell
            // marks its row. Non-empty text is fully selected so that typing overwrites it, and
            // the event is marked handled.
            TextBox textBox = (TextBox)e.Source;
            TemporaryDishCalculationArticlesList.SelectedItem = textBox.DataContext;

            if (textBox.Text != null && textBox.Text.Length > 0)
            {
                textBox.SelectAll();
                e.Handled = true;
            }
        }


        /// <summary>
        /// Event handler for the lost focus event on textboxes of the articles list
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ArticleTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The type test is exact, so only SearchTextBox itself matches and subclasses do not.
            // For a search box the caret goes back to the start and prices are not recomputed
            // here, because the row update and row clearing paths already call calculatePrices.
            // Any other grid text box, such as a quantity, triggers calculatePrices.
            if (sender.GetType() == typeof(SearchTextBox))
            {
                SearchTextBox searchTextBox = (SearchTextBox)sender;
                searchTextBox.CaretIndex = 0;
                return;
            }

            this.calculatePrices();
        }


        /// <summary>
        /// Event handler for the selection changed event on the article library combobox.
        /// </summary>
        /// <param name="sender">ComboBox</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void ArticleLibraryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads the unfiltered library for the newly chosen category, then empties the
            // search box, so the list and the search text agree.
            this.loadArticleLibrary(null);
            this.GlobalArticleSearchTextBox.Text = "";
        }


        /// <summary>
        /// Event handler for the selection changed event on the dish library combobox.
        /// </summary>
        /// <param name="sender">ComboBox</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void DishLibraryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same pattern for dishes: the library is reloaded without a search for the new
            // category, then the dish search box is emptied.
            this.loadDishLibrary(null);
            this.GlobalDishSearchTextBox.Text = "";
        }


        /// <summary>
        /// Event handler for the selection changed event on the dish library list box.
        /// </summary>
        /// <param name="sender">ListBox</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void DishLibraryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            // SelectedValue is null when the list is unselected, as setAccessMode does when it
            // enters new mode, and then nothing happens. Otherwise update mode is entered first,
            // which changes only buttons and labels. The entity is then read by id and the form is
            // filled from it.
            if (DishLibraryListBox.SelectedValue != null)
            {
                this.setAccessMode(ACCESS_MODE_UPDATE, true);

                DishCalculation dishCalculation = (DishCalculation)pm.Get(typeof(DishCalculation), (int)DishLibraryListBox.SelectedValue);
                this.fillDishFormValues(dishCalculation);
            }
        }


        /// <summary>
        /// Event handler for the checked event of the new data set radio button.
        /// </summary>
        /// <param name="sender">RadioButton</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The Checked event can be raised while the XAML is still loading, before the label
            // field is assigned, hence the null test.
            if (this.ModeInformationLabel != null)
            {
                string modeInfo = "Zur Speisenbibliothek hinzufügen";
                this.ModeInformationLabel.Content = modeInfo;
            }
        }


        /// <summary>
        /// Event handler for the checked event of the update data set radio button.
        /// </summary>
        /// <param name="sender">RadioButton</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Same null guard as for the new-mode button, since this event can also fire during
            // XAML loading.
            if (this.ModeInformationLabel != null)
            {
                string modeInfo = "In der Speisenbibliothek ändern";
                this.ModeInformationLabel.Content = modeInfo;
            }
        }


        /// <summary>
        /// Event handler for the text changed event on portion count textbox.
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void PortionCountTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignored while layoutIsUpToDate is false, for example during refreshMasterData.
            // Otherwise quantities are rescaled to the new portion count first, so calculatePrices
            // then works on the rescaled values.
            if (this.layoutIsUpToDate)
            {
                this.updateArticleReleaseUnitQuantities();
                this.calculatePrices();
            }
        }


        /// <summary>
        /// Event handler for the click event on the save button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before anything else; besides rejecting input, it replaces an empty
            // portion count with "1".
            if (validateForm() == false)
            {
                return;
            }

            if (this.getAccessMode() == ACCESS_MODE_UNDEFINED)
            {
                this.setAccessMode(ACCESS_MODE_NEW, true);
            }

            bool nameIsChanged = false;
            // nameIsChanged and saveSucceeded decide the library refresh and form reset after the
            // transaction. dishCalculation receives the updated entity in update mode so that it
            // can be read again afterwards.
            bool saveSucceeded = false;
            DishCalculation dishCalculation = null;
            int newSelectedDishCategory = 0;

            PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
            try
            {
                // All database work below runs in one transaction. The catch block rolls it back
                // and shows the exception message.
                persistenceManager.BeginTransaction();

                // A transient DishCalculation is filled from the form in both modes. In new mode
                // it is saved itself; in update mode its values are copied onto the persisted
                // entity.
                DishCalculation newDishCalculation = new DishCalculation();
                newDishCalculation.Name = NameTextBox.Text;
                newDishCalculation.GastroName = GastroNameTextBox.Text;
                newDishCalculation.DishCategory = (DishCategory)persistenceManager.Get(typeof(DishCategory), (int)DishCategoryComboBox.SelectedValue);
                newDishCalculation.ReleasingUnit = (ReleasingUnit)persistenceManager.Get(typeof(ReleasingUnit), (int)ReleasingUnitComboBox.SelectedValue);
                float portionSize1 = 0f;
                // The TryParse results are not checked because validateForm has already parsed
                // both sizes with the same de-DE culture and NumberStyles. In that culture the
                // comma is the decimal separator, so "0,5" becomes 0.5.
                float.TryParse(this.PortionSize1TextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out portionSize1);
                newDishCalculation.PortionSize1 = portionSize1;
                float portionSize2 = 0f;
                float.TryParse(this.PortionSize2TextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out portionSize2);
                newDishCalculation.PortionSize2 = portionSize2;
                newDishCalculation.PreparationText = this.PreparationTextTextBox.Text;
                newDishCalculation.RegenerationText = this.RegenerationTextTextBox.Text;
                // An empty box was already set to "1" by validateForm. Text that int.Parse rejects
                // throws inside the try block, so the catch block rolls back and reports it.
                newDishCalculation.PortionCount = int.Parse(this.PortionCountTextBox.Text);

                if (this.getAccessMode() == ACCESS_MODE_NEW)
                {
                    // New calculations need a unique name, and the lookup by name decides between
                    // inserting and warning. The entity is saved before its rows are built because
                    // each new DishCalculationArticle references it and is saved separately in
                    // setDishCalculationArticleListFromForm.
                    DishCalculation existingDishCalculation = persistenceManager.GetDishMasterDataManager().GetDishCalculationByName(newDishCalculation.Name);
                    if (existingDishCalculation == null)
                    {
                        persistenceManager.Save(newDishCalculation);
                        //  Update too to set Position 
                        this.setDishCalculationArticleListFromForm(newDishCalculation, persistenceManager);
                        persistenceManager.Update(newDishCalculation);
                        saveSucceeded = true;
                    }
                    else
                    {
                        MessageBox.Show("Es ist bereits eine Rezeptur mit der Bezeichnung '" + newDishCalculation.Name + "' vorhanden.",
                            "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // The transaction opened above is rolled back before this return.
                        persistenceManager.RollbackTransaction();
                        return;
                    }
                }
                else if (this.getAccessMode() == ACCESS_MODE_UPDATE)
                {
                    // In update mode the id comes from IdTextBox, which fillDishFormValues filled.
                    // Comparing the stored name with the form name sets nameIsChanged, which later
                    // forces a library refresh so the list shows the new name.
                    newDishCalculation.Id = int.Parse(IdTextBox.Text);

                    DishCalculation oldDishCalculation = (DishCalculation)persistenceManager.Get(typeof(DishCalculation), newDishCalculation.Id);
                    if (oldDishCalculation.Name != newDishCalculation.Name)
                    {
                        nameIsChanged = true;
                    }

                    if (newDishCalculation.Id > 0)
                    {
                        // Every form field is copied onto the persisted entity. Its article rows
                        // are then deleted and rebuilt from the grid before Update is called.
                        oldDishCalculation.Name = newDishCalculation.Name;
                        oldDishCalculation.GastroName = newDishCalculation.GastroName;
                        oldDishCalculation.DishCategory = newDishCalculation.DishCategory;
                        oldDishCalculation.ReleasingUnit = newDishCalculation.ReleasingUnit;
                        oldDishCalculation.PortionSize1 = newDishCalculation.PortionSize1;
                        oldDishCalculation.PortionSize2 = newDishCalculation.PortionSize2;
                        oldDishCalculation.PreparationText = newDishCalculation.PreparationText;
                        oldDishCalculation.RegenerationText = newDishCalculation.RegenerationText;
                        oldDishCalculation.PortionCount = newDishCalculation.PortionCount;
                        this.setDishCalculationArticleListFromForm(oldDishCalculation, persistenceManager);

                        persistenceManager.Update(oldDishCalculation);

                        dishCalculation = oldDishCalculation;
                        saveSucceeded = true;
                    }
                    else
                    {
                        MessageBox.Show("Die Rezeptur mit der Id '" + newDishCalculation.Id.ToString() + "' konnte nicht gefunden werden.",
                            "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                // Reached only when neither branch returned early. After Clear, the update path
                // further down fetches the calculation again by id instead of reusing the object
                // held in dishCalculation.
                persistenceManager.CommitTransaction();
                persistenceManager.Clear();

                this.showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
            }
            catch (Exception ex)
            {
                persistenceManager.RollbackTransaction();
                MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + ex.Message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }


            // The library is refreshed after a rename or a successful insert. The refresh happens
            // only when the library shows the placeholder category (value 0) or the category the
            // calculation was saved to. Example: with the library filtered to category 3 and the
            // dish saved in category 5, the list is left as it is. The change notification to the
            // application is sent in either case.
            if (nameIsChanged == true || (saveSucceeded == true && this.getAccessMode() == ACCESS_MODE_NEW))
            {
                if ((int)DishLibraryComboBox.SelectedValue == 0 || (int)DishCategoryComboBox.SelectedValue == (int)DishLibraryComboBox.SelectedValue)
                {
                    this.refreshDishLibrary((int)DishLibraryComboBox.SelectedValue);
                }

                if (newSelectedDishCategory != 0)
                {
                    DishLibraryListBox.SelectedValue = newSelectedDishCategory;
                }

                // Notify other parts of the application about the change
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("DishCalculations");
            }

            // After an insert the form is emptied for the next entry. After an update the
            // calculation is read again and the form refilled, which reloads the grid from the
            // stored rows.
            if (saveSucceeded == true && this.getAccessMode() == ACCESS_MODE_NEW)
            {
                this.clearDishCalculationFormValues();
            }
            else if (saveSucceeded == true && this.getAccessMode() == ACCESS_MODE_UPDATE && dishCalculation != null)
            {
                dishCalculation = (DishCalculation)persistenceManager.Get(typeof(DishCalculation), dishCalculation.Id);
                this.fillDishFormValues(dishCalculation);
            }
        }


        /// <summary>
        /// Event handler for the click event on the new recipe button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void NewDishCalculationButton_Click(object sender, RoutedEventArgs e)
        {
            // In new mode this call changes nothing, because setAccessMode only acts on a change
            // of mode; the button is disabled in that mode anyway.
            this.setAccessMode(ACCESS_MODE_NEW, true);
        }


        /// <summary>
        /// Event handler for the click event on the delete button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde keine Rezeptur ausgewählt.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (MessageBox.Show("Soll die ausgewählte Rezeptur wirklich gelöscht werden? Die Rezeptur wird dabei ebenfalls auch aus allen vorhandenen Speiseplänen entfernt.",
                "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // After the user confirms, the id is parsed from IdTextBox and all the following
                // steps run inside one transaction.
                int dishCalculationId = int.Parse(IdTextBox.Text);

                PersistenceManager persistenceManager = ((DorraVexApplication)Application.Current).PersistenceManager;
                persistenceManager.BeginTransaction();

                try
                {
                    DishCalculation dishCalculation = (DishCalculation)persistenceManager.Get(typeof(DishCalculation), dishCalculationId);

                    // Check if the dish calculation is used in any meal template
                    ICollection<MealTemplate> mealTemplates = persistenceManager.GetMealMasterDataManager().GetMealTemplatesByDishCalculation(dishCalculation);
                    // Any meal template that uses the calculation blocks the deletion. At most
                    // five names are listed; at the sixth an ellipsis is appended and the loop
                    // stops. Example: 7 templates list names 1 to 5 followed by "...", while the
                    // message still reports the full count of 7. ElementAt follows the
                    // collection's enumeration order.
                    if (mealTemplates != null && mealTemplates.Count > 0)
                    {
                        // Limit the number of meal template names shown to the user for reasonable reading
                        string mealTemplateNames = "";
                        for (int i = 0; i < mealTemplates.Count; ++i)
                        {
                            if (i < 5)
                            {
                                mealTemplateNames = mealTemplateNames + "\r\n" + (i + 1).ToString() + ". " + mealTemplates.ElementAt(i).NameClean;
                            }
                            else
                            {
                                mealTemplateNames = mealTemplateNames + "\r\n...";
                                break;
                            }
                        }

                        MessageBox.Show("Die Rezeptur kann nicht gelöscht werden, da sie in den folgenden " + mealTemplates.Count.ToString() + " Menüs verwendet wird:" + mealTemplateNames,
                            "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Nothing has been changed at this point, so committing only ends the
                        // transaction. Returning here also skips the form reset and library reload
                        // that follow the try block.
                        persistenceManager.CommitTransaction();
                        return;
                    }

                    // Delete all meal components in order to remove the dish calculation and the article relationships
                    this.deleteMealComponents(dishCalculation, persistenceManager);
                    
                    // Delete dish calculation articles in order to remove the article relationships
                    this.deleteDishCalculationArticles(dishCalculation, persistenceManager);
                    
                    // Delete dish calculation itself
                    persistenceManager.Delete(dishCalculation);
                    
                    // Order matters: meal components and article rows that reference the
                    // calculation are removed and flushed before the calculation itself is
                    // deleted. Everything is then committed together.
                    persistenceManager.CommitTransaction();

                    this.showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                }
                catch (Exception ex)
                {
                    persistenceManager.RollbackTransaction();
                    MessageBox.Show("Beim Löschen der Rezeptur ist ein Fehler aufgetreten: " + ex.Message,
                        "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // These steps run after success and after failure alike. New mode clears the form,
                // the library is reloaded with the current search text, the application is
                // notified, and the persistence manager is cleared and flushed.
                this.setAccessMode(ACCESS_MODE_NEW, true);
                this.loadDishLibrary(GlobalDishSearchTextBox.Text);
                // Notify other parts of the application about the change
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("DishCalculations");

                persistenceManager.Clear();
                persistenceManager.Flush();
            }
        }


        /// <summary>
        /// Event handler for the click event on the article add button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void AddArticleButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the selected library article into the first empty grid row, or into a newly
            // appended row when every row is in use.
            if (ArticleLibraryListBox.SelectedValue != null)
            {
                Article newArticle = (Article)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(Article), (int)ArticleLibraryListBox.SelectedValue);

                if (newArticle != null)
                {
                    TemporaryDishCalculationArticle tempArticle = this.getNextEmptyArticle();

                    if (tempArticle == null)
                    {
                        tempArticle = new TemporaryDishCalculationArticle();
                        TemporaryDishCalculationArticles.Add(tempArticle);
                    }

                    // Store the article informations
                    tempArticle.Id = 2;
                    tempArticle.ArticleId = newArticle.Id;
                    tempArticle.ArticleName = newArticle.Name;
                    tempArticle.ArticleUnitId = newArticle.Unit.Id;
                    tempArticle.ArticleUnitShortName = newArticle.Unit.ShortNameForCalculation;
                    tempArticle.ArticlePrice = newArticle.Price;
                    // Quantities start at 0, so the row price text starts at zero and no
                    // recalculation is needed here.
                    tempArticle.ArticlePriceSize1 = "0,00 €";

                    // Articles with the dynamic unit type get factor 1, so their row price is
                    // price times quantity. Other units divide the price by the unit's
                    // CalculationFactor. updateTemporaryDishCalculationArticle, refreshCalculation
                    // and createDishCalculationArticleListForForm apply the same rule.
                    if (newArticle.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
                    {
                        tempArticle.CalculationFactor = 1.0f;
                    }
                    else
                    {
                        tempArticle.CalculationFactor = newArticle.Unit.CalculationFactor;
                    }
                    tempArticle.ReleaseUnitQuantity1 = 0f;
                    tempArticle.ReleaseUnitQuantity2 = 0f;

                    // Keeps at least one empty row at the end so the next article can be entered;
                    // the row just filled is then selected.
                    if (this.hasEmptyArticle() == false)
                    {
                        this.addEmptyTemporaryDishCalculationArticle(TemporaryDishCalculationArticles);
                    }

                    TemporaryDishCalculationArticlesList.SelectedItem = tempArticle;
                }
            }
        }



        /// <summary>
        /// Event handler for the click event on the copy button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CopyDishCalculationButton_Click(object sender, RoutedEventArgs e)
        {
            // Turns the shown calculation into an unsaved copy. The id is reset and the name gets
            // a "KOPIE: " prefix. New mode is entered with clearing turned off, so the grid rows
            // and other fields stay. Saving then takes the new-mode path, including its
            // unique-name check.
            IdTextBox.Text = "0";
            NameTextBox.Text = "KOPIE: " + NameTextBox.Text;
            this.setAccessMode(ACCESS_MODE_NEW, false);
        }


        /// <summary>
        /// Event handler for the selected value changed event on the releasing unit combobox.
        /// </summary>
        /// <param name="sender">ComboBox</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void ReleasingUnitComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReleasingUnitComboBox.SelectedValue != null)
            {
                // Reads the unit by the selected id and shows its short name next to the combobox.
                ReleasingUnit releasingUnit = (ReleasingUnit)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(ReleasingUnit), (int)ReleasingUnitComboBox.SelectedValue);
                if (releasingUnit != null)
                {
                    this.ReleasingUnitInformationLabel.Text = releasingUnit.ShortName;
                }
            }
        }


        /// <summary>
        /// Event handler for the click event on the refresh button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the article data of every used row and recomputes prices, keeping the
            // entered quantities.
            this.refreshCalculation();
        }


        /// <summary>
        /// Event handler for the click event on the articles excel export button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ExcelExportArticlesButton_Click(object sender, RoutedEventArgs e)
        {
            // The export popup opens only when MSOfficeHelper.checkExcel succeeds. An empty search
            // string becomes null, and the category id is the combobox value, which is 0 for the
            // placeholder entry.
            if (MSOfficeHelper.checkExcel())
            {
                string searchString = this.GlobalArticleSearchTextBox.Text;
                if (searchString != null && searchString.Length == 0)
                {
                    searchString = null;
                }

                int ArticleCategoryId = (int)ArticleLibraryComboBox.SelectedValue;

                DorraVex.Screens.Popups.ArticleExportFieldSelectionPopupWindow fsw = new DorraVex.Screens.Popups.ArticleExportFieldSelectionPopupWindow(((DorraVexApplication)Application.Current).PersistenceManager, searchString, ArticleCategoryId);
                fsw.ShowDialog();

            }
            else
            {
                MessageBox.Show("Ihr System unterstützt diese Funktion nicht\r\nMicrosoft Excel 2007 oder neuer muß installiert sein.", "Microsoft Excel Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Event handler for the click event on the dish calculations excel export button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ExcelExportDishCalculationsButton_Click(object sender, RoutedEventArgs e)
        {
            if (MSOfficeHelper.checkExcel())
            {
                // Same preparation as the article export: an empty dish search becomes null, and
                // the dish library category value is passed on.
                string searchString = this.GlobalDishSearchTextBox.Text;
                if (searchString != null && searchString.Length == 0)
                {
                    searchString = null;
                }

                int dishCategoryId = (int)DishLibraryComboBox.SelectedValue;

                DorraVex.Screens.Popups.DishExportFieldSelectionPopupWindow fsw = new DorraVex.Screens.Popups.DishExportFieldSelectionPopupWindow(((DorraVexApplication)Application.Current).PersistenceManager, searchString, dishCategoryId);
                fsw.ShowDialog();

            }
            else
            {
                MessageBox.Show("Ihr System unterstützt diese Funktion nicht\r\nMicrosoft Excel 2007 oder neuer muß installiert sein.", "Microsoft Excel Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Event handler for the click event on the print dish calculation button.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void PrintDishCalculationButton_Click(object sender, RoutedEventArgs e)
        {
            // Printing needs a loaded calculation id. The calculation is read from persistence by
            // that id, so the printout shows stored values, not unsaved edits in the form.
            if (this.IdTextBox.Text != null && this.IdTextBox.Text != "")
            {
                int dishCalculationId = int.Parse(IdTextBox.Text);

                DishCalculation dishCalculation = (DishCalculation)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(DishCalculation), dishCalculationId);


                // Builds the print layout in code as a vertical StackPanel. It holds the title,
                // the portion count, the amounts per portion, an ingredient table, a cost line and
                // the optional preparation and regeneration texts, and is then handed to
                // VisualPrintDialog.
                StackPanel visualContainer = new StackPanel();
                TextBlock tb;


                // Master data

                tb = new TextBlock();
                tb.Margin = new Thickness(0, 10, 0, 5);
                tb.Text = dishCalculation.Name;
                tb.FontSize = 24;
                tb.FontWeight = FontWeights.DemiBold;
                tb.HorizontalAlignment = HorizontalAlignment.Left;
                tb.TextWrapping = TextWrapping.Wrap;

                visualContainer.Children.Add(tb);


                tb = new TextBlock();
                tb.Margin = new Thickness(0, 5, 0, 5);
                tb.Text = "Mengenangaben für " + dishCalculation.PortionCount.ToString() + " Portion(en)";
                tb.FontSize = 16;
                tb.FontWeight = FontWeights.DemiBold;
                tb.HorizontalAlignment = HorizontalAlignment.Left;
                tb.TextWrapping = TextWrapping.Wrap;

                visualContainer.Children.Add(tb);


                // Both portion sizes are printed with the releasing unit's short name. Passing a
                // null style to getTextBlock leaves the default TextBlock look.
                TextBlock tb1 = getTextBlock("Menge pro Portion: " + dishCalculation.PortionSize1.ToString() + " " + dishCalculation.ReleasingUnit.ShortName + " / " + dishCalculation.PortionSize2.ToString() + " " + dishCalculation.ReleasingUnit.ShortName, null);
                visualContainer.Children.Add(tb1);


                // Table

                // Header
                Border bo = new Border();
                // The table sits in a Border that draws only its top and left edges, with border
                // and background in the same colour. Its child StackPanel holds a header row with
                // columns 500, 75 and 75 wide, plus a content panel that gets one row per article
                // and the totals row.
                bo.HorizontalAlignment = HorizontalAlignment.Left;
                bo.Margin = new Thickness(0, 15, 0, 15);
                bo.BorderThickness = new Thickness(1, 1, 0, 0);
                bo.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                bo.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));

                visualContainer.Children.Add(bo);
                StackPanel sp = new StackPanel();
                TextBlock head = null;

                StackPanel header = new StackPanel();
                header.Margin = new Thickness(0, 0, 0, 0);
                header.Orientation = Orientation.Horizontal;

                head = getTextBlock("Zutaten", "TableHeader");
                head.Width = 500;
                header.Children.Add(head);

                head = getTextBlock("groß", "TableHeader");
                head.Width = 75;
                head.TextAlignment = TextAlignment.Center;
                header.Children.Add(head);

                head = getTextBlock("klein", "TableHeader");
                head.Width = 75;
                head.TextAlignment = TextAlignment.Center;
                header.Children.Add(head);

                StackPanel content = new StackPanel();

                sp.Children.Add(header);
                sp.Children.Add(content);
                bo.Child = sp;

                // Each stored article row prints its name and both release quantities, followed by
                // the unit's calculation short name. The quantities use the default float
                // ToString, which follows the current culture.
                foreach (var dishCalculationArticle in dishCalculation.DishCalculationArticlesList)
                {
                    StackPanel r = new StackPanel();

                    r.Orientation = Orientation.Horizontal;
                    r.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                    content.Children.Add(r);

                    TextBlock textblock = getTextBlock(dishCalculationArticle.Article.Name, "TableContentFieldFlexible");
                    textblock.TextWrapping = TextWrapping.Wrap;
                    textblock.Width = 500;
                    r.Children.Add(textblock);

                    textblock = getTextBlock(dishCalculationArticle.ReleaseUnitQuantity1.ToString() + " " + dishCalculationArticle.Article.Unit.ShortNameForCalculation, "TableContentFieldFlexible");
                    textblock.TextWrapping = TextWrapping.Wrap;
                    textblock.TextAlignment = TextAlignment.Right;
                    textblock.Width = 75;
                    r.Children.Add(textblock);

                    textblock = getTextBlock(dishCalculationArticle.ReleaseUnitQuantity2.ToString() + " " + dishCalculationArticle.Article.Unit.ShortNameForCalculation, "TableContentFieldFlexible");
                    textblock.TextWrapping = TextWrapping.Wrap;
                    textblock.TextAlignment = TextAlignment.Right;
                    textblock.Width = 75;
                    r.Children.Add(textblock);

                }

                // The totals row takes its prices from the domain methods GetPortionSize1Price and
                // GetPortionSize2Price, formatted with German number formatting and a euro sign.
                StackPanel m = new StackPanel();
                m.Orientation = Orientation.Horizontal;
                m.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                content.Children.Add(m);
                TextBlock sumwk = getTextBlock("Warenkosten", "TableHeader");
                sumwk.TextWrapping = TextWrapping.Wrap;
                sumwk.Width = 500;
                m.Children.Add(sumwk);

                string pr1 = dishCalculation.GetPortionSize1Price().ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " €";
                TextBlock pr1tb = getTextBlock(pr1, "TableHeader");
                pr1tb.TextWrapping = TextWrapping.Wrap;
                pr1tb.TextAlignment = TextAlignment.Right;
                pr1tb.Width = 75;
                m.Children.Add(pr1tb);

                string pr2 = dishCalculation.GetPortionSize2Price().ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " €";
                TextBlock pr2tb = getTextBlock(pr2, "TableHeader");
                pr2tb.TextWrapping = TextWrapping.Wrap;
                pr2tb.TextAlignment = TextAlignment.Right;
                pr2tb.Width = 75;
                m.Children.Add(pr2tb);

                // The preparation and regeneration sections are added only when their text differs
                // from the empty string; each has a bold caption and a wrapped body 650 wide.
                if (dishCalculation.PreparationText != "")
                {
                    TextBlock pttb1 = getTextBlock("Zubereitung:", null);
                    pttb1.TextWrapping = TextWrapping.Wrap;
                    pttb1.FontWeight = FontWeights.DemiBold;
                    pttb1.HorizontalAlignment = HorizontalAlignment.Left;

                    pttb1.Width = 650;
                    visualContainer.Children.Add(pttb1);
                    TextBlock pttb2 = getTextBlock(dishCalculation.PreparationText, null);
                    pttb2.Margin = new Thickness(0, 0, 0, 15);
                    pttb2.TextWrapping = TextWrapping.Wrap;
                    pttb2.HorizontalAlignment = HorizontalAlignment.Left;

                    pttb2.Width = 650;
                    visualContainer.Children.Add(pttb2);
                }
                if (dishCalculation.RegenerationText != "")
                {
                    TextBlock pttb1 = getTextBlock("Regenerierhinweise:", null);
                    pttb1.TextWrapping = TextWrapping.Wrap;
                    pttb1.FontWeight = FontWeights.DemiBold;
                    pttb1.HorizontalAlignment = HorizontalAlignment.Left;

                    pttb1.Width = 650;
                    visualContainer.Children.Add(pttb1);
                    TextBlock pttb2 = getTextBlock(dishCalculation.RegenerationText, null);
                    pttb2.TextWrapping = TextWrapping.Wrap;
                    pttb2.HorizontalAlignment = HorizontalAlignment.Left;

                    pttb2.Width = 650;
                    visualContainer.Children.Add(pttb2);
                }

                // VisualPrintDialog receives the finished panel, and ShowDialog blocks until the
                // dialog is closed.
                VisualPrintDialog dialog = new VisualPrintDialog(visualContainer);
                dialog.ShowDialog();

            }
        }


        /// <summary>
        /// Event handler for the mouse move event.
        /// </summary>
        /// <param name="sender">ListBox</param>
        /// <param name="e">MouseEventArgs</param>
        private void ArticleLibraryListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is held, the ListBoxItem under the pointer is found from the
            // event's original source. Its article name is then started as a copy drag with a
            // string payload. Moving over empty list space finds no item and starts nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ListBox lb = (ListBox)sender;
                ListBoxItem li = System.Windows.Controls.ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as System.Windows.DependencyObject) as ListBoxItem;
                if (li != null)
                {
                    string name = ((Article)li.DataContext).Name;
                    if (name != null)
                    {
                        DragDrop.DoDragDrop(lb, name, DragDropEffects.Copy);
                    }
                }
            }
        }


        /// <summary>
        /// Loads the article combobox with data.
        /// </summary>
        /// <param name="searchstring">string to search for</param>
        private void loadArticleLibrary(string searchstring)
        {
            // No selected value means the category list is not bound yet, so there is nothing to
            // filter by. Otherwise the category entity is loaded by the selected id, which is 0
            // for the placeholder, and passed on with or without the search text.
            if (ArticleLibraryComboBox.SelectedValue == null)
            {
                // No article caegory is available
                return;
            }

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            ArticleMasterDataManager manager = pm.GetArticleMasterDataManager();

            ArticleCategory articleCategory = (ArticleCategory)pm.Get(typeof(ArticleCategory), (int)ArticleLibraryComboBox.SelectedValue);
            ICollection<Article> articles = null;

            if (searchstring == null)
            {
                articles = manager.GetAllArticles(articleCategory);
            }
            else
            {
                articles = manager.SearchAllArticles(searchstring, articleCategory);
            }

            ArticleLibraryListBox.ItemsSource = articles;
            ArticleLibraryListBox.DisplayMemberPath = "Name";
            ArticleLibraryListBox.SelectedValuePath = "Id";
        }


        /// <summary>
        /// Loads the dish combobox with data.
        /// </summary>
        /// <param name="searchstring">string to search for</param>
        private void loadDishLibrary(string searchstring)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            DishMasterDataManager manager = pm.GetDishMasterDataManager();

            DishCategory dishCategory = null;
            // With nothing selected a null category is passed on. A null search lists all
            // calculations; any other string, even an empty one, goes to
            // SearchAllDishCalculations.
            if (this.DishLibraryComboBox.SelectedValue != null)
            {
                dishCategory = (DishCategory)pm.Get(typeof(DishCategory), (int)this.DishLibraryComboBox.SelectedValue);
            }
            ICollection<DishCalculation> dishCalculations = null;

            if (searchstring == null)
            {
                dishCalculations = manager.GetAllDishCalculations(dishCategory);
            }
            else
            {
                dishCalculations = manager.SearchAllDishCalculations(searchstring, dishCategory);
            }

            DishLibraryListBox.ItemsSource = dishCalculations;
            DishLibraryListBox.DisplayMemberPath = "Name";
            DishLibraryListBox.SelectedValuePath = "Id";
        }


        /// <summary>
        /// Refreshes the dish library for display and selection after creating a new id.
        /// </summary>
        /// <param name="selectedDishCategory">Selected Dish Category in ComboBox</param>
        private void refreshDishLibrary(int selectedDishCategory)
        {
            // If this changes the selection, DishLibraryComboBox_SelectionChanged runs first,
            // which loads the list and empties the search box, so the reload that follows searches
            // with empty text. If the value is unchanged, the current search text is kept.
            this.DishLibraryComboBox.SelectedValue = selectedDishCategory;
            this.loadDishLibrary(GlobalDishSearchTextBox.Text);
        }


        /// <summary>
        /// Clears the dish calculation form values.
        /// </summary>
        private void clearDishCalculationFormValues()
        {
            // Resets the editing fields. Setting the portion count to "1" raises
            // PortionCountTextBox_TextChanged. When layoutIsUpToDate is true, that handler
            // rescales the current rows and sets currentPortionCount to 1 before the rows are
            // replaced below.
            this.NameTextBox.Text = "";
            this.GastroNameTextBox.Text = "";
            this.PortionSize1TextBox.Text = "0";
            this.PortionSize2TextBox.Text = "0";
            this.PreparationTextTextBox.Text = "";
            this.RegenerationTextTextBox.Text = "";
            this.PortionCountTextBox.Text = "1";
            // The grid is emptied and refilled with MIN_ACTICLE_LIST_COUNT empty rows; before
            // UserControl_Loaded the collection does not exist yet.
            if (TemporaryDishCalculationArticles != null)
            {
                this.TemporaryDishCalculationArticles.Clear();
                for (int i = 0; i < MIN_ACTICLE_LIST_COUNT; ++i)
                {
                    this.addEmptyTemporaryDishCalculationArticle(TemporaryDishCalculationArticles);
                }
            }
            this.calculatePrices();
        }



        /// <summary>
        /// Fills the dish form with given dish calculation values.
        /// </summary>
        /// <param name="dishCalculation">DisCalculation</param>
        private void fillDishFormValues(DishCalculation dishCalculation)
        {
            // Fills every field from the entity. Portion sizes are formatted with the de-DE
            // culture, matching the parsing in validateForm and SaveButton_Click, so 0.5 shows as
            // "0,5".
            IdTextBox.Text = dishCalculation.Id.ToString();
            NameTextBox.Text = dishCalculation.Name;
            GastroNameTextBox.Text = dishCalculation.GastroName;
            DishCategoryComboBox.SelectedValue = dishCalculation.DishCategory.Id;
            ReleasingUnitComboBox.SelectedValue = dishCalculation.ReleasingUnit.Id;
            ReleasingUnitInformationLabel.Text = dishCalculation.ReleasingUnit.ShortName;
            PortionSize1TextBox.Text = dishCalculation.PortionSize1.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
            PortionSize2TextBox.Text = dishCalculation.PortionSize2.ToString(CultureInfo.CreateSpecificCulture("de-DE"));
            PreparationTextTextBox.Text = dishCalculation.PreparationText.ToString();
            RegenerationTextTextBox.Text = dishCalculation.RegenerationText != null ? dishCalculation.RegenerationText.ToString() : "";
            // Setting this text raises PortionCountTextBox_TextChanged. When layoutIsUpToDate is
            // true, that handler rescales the rows still shown and moves currentPortionCount. The
            // next line therefore sets the count to the loaded value explicitly before the rows
            // are replaced.
            PortionCountTextBox.Text = dishCalculation.PortionCount.ToString();

            currentPortionCount = dishCalculation.PortionCount;

            // Row loading continues in the background, and the grid stays empty until the worker
            // posts the new list.
            this.setDishCalculationArticleListToForm(dishCalculation);
        }


        /// <summary>
        /// Updates a temporary dish calculation article.
        /// </summary>
        /// <param name="tempArticle">TemporaryDishCalculationArticle</param>
        /// <param name="newArticle">Article</param>
        private void updateTemporaryDishCalculationArticle(TemporaryDishCalculationArticle tempArticle, Article newArticle)
        {
            // Points an existing row at a newly found article. Ids, unit short name, factor and
            // price are copied while the row's quantities stay. An empty trailing row is then
            // ensured and prices are recomputed.
            tempArticle.ArticleId = newArticle.Id;
            tempArticle.ArticleUnitId = newArticle.Unit.Id;
            tempArticle.ArticleUnitShortName = newArticle.Unit.ShortNameForCalculation;
            // Dynamic unit types use factor 1, as in the other paths that set the factor.
            tempArticle.CalculationFactor = newArticle.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE ? 1.0f : newArticle.Unit.CalculationFactor;
            tempArticle.ArticlePrice = newArticle.Price;

            if (this.hasEmptyArticle() == false)
            {
                this.addEmptyTemporaryDishCalculationArticle(TemporaryDishCalculationArticles);
            }

            this.calculatePrices();
        }


        /// <summary>
        /// Clears a temporary dish calculation article.
        /// </summary>
        /// <param name="tempArticle">TemporaryDishCalculationArticle </param>
        private void clearTemporaryDishCalculationArticle(TemporaryDishCalculationArticle tempArticle)
        {
            // Setting ArticleId to 0 makes the row count as empty. hasEmptyArticle and
            // getNextEmptyArticle pick it, saving ignores it, and the price loop skips it, so the
            // zero factor is never used as a divisor. The name and quantities are left untouched.
            tempArticle.ArticleId = 0;
            tempArticle.ArticleUnitId = 0;
            tempArticle.CalculationFactor = 0f;
            tempArticle.ArticlePrice = 0f;
            tempArticle.ArticleUnitShortName = "";
            tempArticle.ArticlePriceSize1 = "";

            this.calculatePrices();
        }


        /// <summary>
        /// Adds an empty article to the dish calculation article list.
        /// </summary>
        /// <param name="list">list of TemporaryDishCalculationArticle</param>
        private void addEmptyTemporaryDishCalculationArticle(ObservableCollection<TemporaryDishCalculationArticle> list)
        {
            // ArticleId 0 is the empty-row marker used throughout this screen, and the factor
            // starts at 1 rather than 0.
            list.Add(new TemporaryDishCalculationArticle()
            {
                Id = 0,
                ArticleId = 0,
                ArticleName = "",
                ArticleUnitId = 0,
                ArticleUnitShortName = "",
                ArticlePrice = 0f,
                CalculationFactor = 1f,
                ReleaseUnitQuantity1 = 0f,
                ReleaseUnitQuantity2 = 0f
            });
        }


        /// <summary>
        /// Refreshes the calculation.
        /// </summary>
        private void refreshCalculation()
        {
            // Reloads the article library with the search text if there is one. Name, price, unit
            // and factor of every used row are read again from persistence so master-data changes
            // appear, while entered quantities stay. layoutIsUpToDate is false for the duration,
            // so portion-count edits are not processed meanwhile.
            this.layoutIsUpToDate = false;
            if (this.layoutIsUpToDate == false)
            {
                if (this.GlobalArticleSearchTextBox.Text == "")
                {
                    this.loadArticleLibrary(null);
                }
                else
                {
                    this.loadArticleLibrary(this.GlobalArticleSearchTextBox.Text);
                }

                if (TemporaryDishCalculationArticles != null)
                {
                    PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                    foreach (TemporaryDishCalculationArticle tempArticle in TemporaryDishCalculationArticles)
                    {
                        if (tempArticle.ArticleId > 0)
                        {
                            Article article = (Article)pm.Get(typeof(Article), tempArticle.ArticleId);

                            tempArticle.ArticleName = article.Name;
                            tempArticle.ArticlePrice = article.Price;
                            tempArticle.ArticleUnitId = article.Unit.Id;
                            tempArticle.ArticleUnitShortName = article.Unit.ShortNameForCalculation;
                            if (article.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
                            {
                                tempArticle.CalculationFactor = 1.0f;
                            }
                            else
                            {
                                tempArticle.CalculationFactor = article.Unit.CalculationFactor;
                            }
                        }
                    }
                }

                this.calculatePrices();
                this.layoutIsUpToDate = true;
            }
        }


        /// <summary>
        /// Event handler for the search event on the global dish search text box.
        /// </summary>
        /// <param name="sender">SearchTextBox</param>
        /// <param name="e">RoutedEventArgs</param>
        private void GlobalDishSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            // Non-empty text searches the dish library; empty text lists the whole selected
            // category.
            SearchTextBox searchTextBox = (SearchTextBox)e.Source;
            if (searchTextBox.Text != null && searchTextBox.Text.Length > 0)
            {
                this.loadDishLibrary(searchTextBox.Text);
            }
            else if (searchTextBox.Text.Length == 0)
            {
                this.loadDishLibrary(null);
            }
        }


        /// <summary>
        /// Event handler for the search event on the global article search text box.
        /// </summary>
        /// <param name="sender">SearchTextBox</param>
        /// <param name="e">RoutedEventArgs</param>
        private void GlobalArticleSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            // Same rule for articles: non-empty text searches, empty text lists the whole selected
            // category.
            SearchTextBox searchTextBox = (SearchTextBox)e.Source;
            if (searchTextBox.Text != null && searchTextBox.Text.Length > 0)
            {
                this.loadArticleLibrary(searchTextBox.Text);
            }
            else if (searchTextBox.Text.Length == 0)
            {
                this.loadArticleLibrary(null);
            }
        }


        /// <summary>
        /// Event handler for the search event on the single article search text box.
        /// </summary>
        /// <param name="sender">SearchTextBox</param>
        /// <param name="e">RoutedEventArgs</param>
        private void SingleSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            SearchTextBox searchTextBox = (SearchTextBox)e.Source;
            // Acts only while the sending box has focus. Non-empty text is resolved in three
            // steps: exact name, then names starting with the text, then the exact trimmed name,
            // tried only when nothing starts with the text and it has leading or trailing blanks.
            // Example: "Salt " matches no name start, so "Salt" is looked up exactly.
            if (((SearchTextBox)sender).IsFocused == true)
            {
                // Background colours for the three outcomes: a unique or exact match, several
                // candidates with the popup shown, and no match.
                string searchResultFoundColor = "#FFFFFFFF";
                string searchResultPopupColor = "#FFb5ffe7";
                string searchResultNotFoundColor = "#FFffcab5";

                if (searchTextBox.Text.Length > 0)
                {
                    ArticleMasterDataManager manager = ((DorraVexApplication)Application.Current).PersistenceManager.GetArticleMasterDataManager();
                    string search = searchTextBox.Text;
                    ICollection<Article> foundArticles = null;

                    // Search for exact article name
                    Article targetArticle = manager.GetArticleByName(search);
                    if (targetArticle != null)
                    {
                        foundArticles = new List<Article>();
                        foundArticles.Add(targetArticle);
                    }
                    else
                    {
                        // Search for article name starting string
                        foundArticles = manager.GetArticleByNameStarting(search);

                        // If search string contains trailing blanks, wait until the last key is typed and search for text without blanks.
                        if (foundArticles.Count == 0 && search.Trim() != search)
                        {
                            targetArticle = manager.GetArticleByName(search.Trim());
                            if (targetArticle != null)
                            {
                                foundArticles = new List<Article>();
                                foundArticles.Add(targetArticle);
                            }
                        }

                    }

                    if (foundArticles != null && foundArticles.Count > 0)
                    {
                        // A single hit completes the text to the full name and puts the caret at
                        // the end. The row is updated only when the box's DataContext is exactly a
                        // TemporaryDishCalculationArticle, and an open popup is then closed.
                        if (foundArticles.Count == 1)
                        {
                            string toSet = foundArticles.ToArray()[0].Name;

                            searchTextBox.Text = toSet;
                            searchTextBox.CaretIndex = searchTextBox.Text.Length;
                            // Color: found
                            searchTextBox.Background = (Brush)new BrushConverter().ConvertFrom(searchResultFoundColor);


                            // Store the article informationen in the temporary calculation list only when the dish calculation article data context is assigned.
                            TemporaryDishCalculationArticle tempArticle = null;
                            if (typeof(TemporaryDishCalculationArticle) == searchTextBox.DataContext.GetType())
                            {
                                tempArticle = (TemporaryDishCalculationArticle)searchTextBox.DataContext;
                                this.updateTemporaryDishCalculationArticle(tempArticle, foundArticles.ToArray()[0]);

                                // Close the popup, if it is visible
                                this.hideArticleSearchPopup();
                            }
                        }
                        else
                        {
                            // The text no longer names the row's article, so the row is emptied.
                            this.clearTemporaryDishCalculationArticle((TemporaryDishCalculationArticle)searchTextBox.DataContext);

                            // Get the first article
                            string toSet = foundArticles.ToArray()[0].Name;
                            // With several hits, toSetMax shrinks to the longest common prefix of
                            // all names, compared case-insensitively. Each name's prefixes are
                            // tried from longest to shortest, and the first one that is no longer
                            // than the current result and starts it wins. The empty prefix always
                            // matches, so the inner loop always breaks. Example: "Apfel" and
                            // "Ananas" reduce to "A". The kept prefix takes the casing of the
                            // later name.
                            int toSetLength = toSet.Length;
                            string toSetMax = toSet;

                            // Search for article names matching the first characters and keep the text that fits all article names
                            foreach (Article article in foundArticles)
                            {
                                string name = article.Name;

                                for (int i = name.Length; i >= 0; --i)
                                {
                                    string partName = name.Substring(0, i);

                                    if (partName.Length <= toSetLength && toSetMax.ToLower().StartsWith(partName.ToLower()))
                                    {
                                        toSetMax = partName;
                                        toSetLength = partName.Length;
                                        break;
                                    }
                                }
                            }

                            searchTextBox.Text = toSetMax;
                            searchTextBox.CaretIndex = searchTextBox.Text.Length;

                            // Search for exact article name
                            targetArticle = manager.GetArticleByName(toSetMax);
                            if (targetArticle != null)
                            {
                                // Color: found
                                searchTextBox.Background = (Brush)new BrushConverter().ConvertFrom(searchResultFoundColor);
                            }
                            else
                            {
                                // Color: not found exact, but similar
                                searchTextBox.Background = (Brush)new BrushConverter().ConvertFrom(searchResultPopupColor);
                                this.showArticleSearchPopup(sender, foundArticles);
                            }
                        }
                    }
                    else
                    {
                        // Color: not found
                        searchTextBox.Background = (Brush)new BrushConverter().ConvertFrom(searchResultNotFoundColor);
                        // With no candidates, the row is emptied so it no longer adds to the
                        // prices.
                        this.clearTemporaryDishCalculationArticle((TemporaryDishCalculationArticle)searchTextBox.DataContext);
                    }
                }
                else
                {
                    // Color: standard
                    searchTextBox.Background = (Brush)new BrushConverter().ConvertFrom(searchResultFoundColor);

                    TemporaryDishCalculationArticle tempArticle = (TemporaryDishCalculationArticle)searchTextBox.DataContext;
                    this.clearTemporaryDishCalculationArticle(tempArticle);
                }
            }
        }


        /// <summary>
        /// Shows the article search popup.
        /// </summary>
        /// <param name="sender">Control</param>
        /// <param name="foundArticles">List of Article</param>
        private void showArticleSearchPopup(object sender, ICollection<Article> foundArticles)
        {
            // The popup is anchored to the typing box, and the popup list handlers later read
            // PlacementTarget to know which box to write into. The first candidate is preselected
            // so Return picks it right away.
            ArticleSearchPopup.PlacementTarget = (TextBox)sender;
            ArticleSearchPopupListBox.ItemsSource = foundArticles;
            ArticleSearchPopupListBox.DisplayMemberPath = "Name";
            ArticleSearchPopupListBox.SelectedValuePath = "Id";
            if (foundArticles.Count > 0)
            {
                ArticleSearchPopupListBox.SelectedIndex = 0;
            }
            ArticleSearchPopup.IsOpen = true;
        }


        /// <summary>
        /// Hides the article search popup.
        /// </summary>
        private void hideArticleSearchPopup()
        {
            ArticleSearchPopup.IsOpen = false;
        }


        /// <summary>
        /// Event handler for the preview key down event on article search text box.
        /// </summary>
        /// <param name="sender">SearchTextBox</param>
        /// <param name="e">KeyEventArgs</param>
        private void SingleSearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The down arrow moves focus into the open popup list so the candidates can be browsed
            // with the keyboard.
            if (e.Key == Key.Down)
            {
                if (ArticleSearchPopup.IsOpen == true)
                {
                    ArticleSearchPopupListBox.Focus();
                }
            }
        }


        /// <summary>
        /// Event handler for the mouse double click event on article search popup list box.
        /// </summary>
        /// <param name="sender">ListBoxItem</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ArticleSearchPopupListBoxItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Double-click and Return both write the selected candidate's full name back into the
            // box the popup is anchored to.
            this.setArticleSearchText((TextBox)ArticleSearchPopup.PlacementTarget, ((Article)ArticleSearchPopupListBox.SelectedItem).Name);
            e.Handled = true;
        }


        /// <summary>
        /// Event handler for the preview key down event on article search popup list box.
        /// </summary>
        /// <param name="sender">ListBoxItem</param>
        /// <param name="e">KeyEventArgs</param>
        private void ArticleSearchPopupListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.setArticleSearchText((TextBox)ArticleSearchPopup.PlacementTarget, ((Article)ArticleSearchPopupListBox.SelectedItem).Name);
            }
        }


        /// <summary>
        /// Sets the article search text box.
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="text">Text</param>
        private void setArticleSearchText(TextBox sender, string text)
        {
            // Focus goes back to the box because SingleSearchTextBox_Search only acts on a focused
            // box; the popup is then closed.
            sender.Text = text;
            sender.Focus();
            this.hideArticleSearchPopup();
        }


        /// <summary>
        /// Validates the global dish calculation form.
        /// </summary>
        /// <returns>True if form is valid</returns>
        private bool validateForm()
        {
            // Checks run in form order and stop at the first failure, which shows a warning and
            // focuses the control at fault. Portion sizes only need to parse with the de-DE
            // culture and NumberStyles.Any, so negative values pass.
            if (this.NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.NameTextBox.Focus();
                return false;
            }

            if (this.DishCategoryComboBox.SelectedValue == null)
            {
                MessageBox.Show("Bitte wählen Sie eine Speisengruppe aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.DishCategoryComboBox.Focus();
                return false;
            }

            if (this.ReleasingUnitComboBox.SelectedValue == null)
            {
                MessageBox.Show("Bitte wählen Sie eine Abgabeeinheit aus.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.ReleasingUnitComboBox.Focus();
                return false;
            }

            float portionSizeSmall = 0f;
            if (float.TryParse(this.PortionSize1TextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out portionSizeSmall) == false)
            {
                MessageBox.Show("Bitte geben Sie einen gültigen Wert für die Portionsgröße ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.PortionSize1TextBox.Focus();
                return false;
            }

            float portionSizeBig = 0f;
            if (float.TryParse(this.PortionSize2TextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out portionSizeBig) == false)
            {
                MessageBox.Show("Bitte geben Sie einen gültigen Wert für die Portionsgröße ein.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.PortionSize2TextBox.Focus();
                return false;
            }

            int portionCount = 1;
            // An empty portion count is replaced by "1" without a warning; otherwise the text must
            // parse as an integer greater than zero. Setting "1" raises
            // PortionCountTextBox_TextChanged, which rescales row quantities from
            // currentPortionCount to 1.
            if (this.PortionCountTextBox.Text == "")
            {
                this.PortionCountTextBox.Text = "1";
            }
            else if (int.TryParse(this.PortionCountTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out portionCount) == false || portionCount <= 0)
            {
                MessageBox.Show("Bitte geben Sie einen korrekten Wert für die Portionsanzahl ein (Ganzzahl > 0).", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                this.PortionCountTextBox.Focus();
                return false;
            }

            return true;
        }


        /// <summary>
        /// Gets the standard textblock.
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="style">TextBlock style key</param>
        /// <returns>TextBlock</returns>
        private TextBlock getTextBlock(string text, string style)
        {
            // A named style is looked up with FindResource, which throws when the key is not
            // found; a null style skips styling.
            TextBlock tb = new TextBlock();
            if (style != null)
            {
                tb.Style = (Style)this.FindResource(style);
            }
            tb.Text = text;

            return tb;
        }


        /// <summary>
        /// Gets the petting list textblock.
        /// </summary>
        /// <param name="text">Text</param>
        /// <param name="fontSize">Font size</param>
        /// <param name="fontWeight">Font weight</param>
        /// <param name="colorHex">Color</param>
        /// <param name="width">Width</param>
        /// <returns>TextBlock</returns>
        private TextBlock getTextBlock(string text, int fontSize, FontWeight fontWeight, string colorHex, int width)
        {
            // Variant that uses no style resources. It sets a fixed margin, Segoe UI, the given
            // size, weight and colour string, and wrapping, and applies the width only when it is
            // positive.
            TextBlock tb = new TextBlock();
            if (width > 0)
            {
                tb.Width = width;
            }
            tb.Margin = new Thickness(5, 2, 5, 2);
            tb.Text = text;
            tb.FontSize = fontSize;
            tb.FontFamily = new FontFamily("Segoe UI");
            tb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
            tb.FontWeight = fontWeight;
            tb.HorizontalAlignment = HorizontalAlignment.Left;
            tb.TextWrapping = TextWrapping.Wrap;

            return tb;
        }


        /// <summary>
        /// Gets the access mode type that is active for database manipulation.
        /// </summary>
        /// <returns>Access mode type</returns>
        private int getAccessMode()
        {
            return this.currentAccessMode;
        }


        /// <summary>
        /// Sets the access mode type that is active for database manipulation.
        /// </summary>
        /// <param name="mode">access mode type</param>
        private void setAccessMode(int mode, bool ClearAllArticleFieldsWhenNew = true)
        {
            // Nothing happens when the requested mode is already active. New mode hides copy and
            // delete, disables the new and print buttons, focuses the name box and unselects the
            // library list. That unselection can raise DishLibraryListBox_SelectionChanged with a
            // null value, which does nothing. The form is cleared unless the caller passes false,
            // as the copy button does.
            if (mode == ACCESS_MODE_NEW)
            {
                if (this.getAccessMode() != ACCESS_MODE_NEW)
                {
                    this.currentAccessMode = ACCESS_MODE_NEW;
                    this.ModeNewRadioButton.IsChecked = true;
                    this.ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                    this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;
                    this.CopyDishCalculationButton.Visibility = Visibility.Collapsed;
                    this.DeleteFunctionality.Visibility = Visibility.Collapsed;
                    this.NewDishCalculationButton.IsEnabled = false;
                    this.PrintDishCalculationButton.IsEnabled = false;

                    NameTextBox.Focus();
                    DishLibraryListBox.UnselectAll();

                    if (ClearAllArticleFieldsWhenNew)
                    {
                        this.clearDishCalculationFormValues();
                    }
                }
            }
            else if (mode == ACCESS_MODE_UPDATE)
            {
                // Update mode shows copy and delete and enables the new and print buttons. Form
                // values are left for the caller to fill.
                if (this.getAccessMode() != ACCESS_MODE_UPDATE)
                {
                    this.currentAccessMode = ACCESS_MODE_UPDATE;
                    this.ModeUpdateRadioButton.IsChecked = true;
                    this.ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                    this.CopyDishCalculationButton.Visibility = Visibility.Visible;
                    this.ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;
                    this.DeleteFunctionality.Visibility = Visibility.Visible;
                    this.NewDishCalculationButton.IsEnabled = true;
                    this.PrintDishCalculationButton.IsEnabled = true;
                }
            }
        }


        /// <summary>
        /// Deletes all dish calculation articles of the given calculation.
        /// </summary>
        /// <param name="dishCalculation">DishCalculation</param>
        /// <param name="pm">PersistenceManager</param>
        private void deleteDishCalculationArticles(DishCalculation dishCalculation, PersistenceManager pm)
        {
            // Each row is deleted through the persistence manager, and the deletes are flushed
            // before the in-memory collection is emptied, so the entity no longer lists removed
            // rows. A null collection is skipped.
            ICollection<DishCalculationArticle> articles = dishCalculation.DishCalculationArticlesList;

            if (articles != null)
            {
                foreach (DishCalculationArticle dishCalculationArticle in articles)
                {
                    pm.Delete(dishCalculationArticle);
                }

                pm.Flush();
                articles.Clear();
            }
        }


        /// <summary>
        /// Deletes all components of the given dish calculation.
        /// </summary>
        /// <param name="dishCalculation">DishCalculation</param>
        /// <param name="pm">PersistenceManager</param>
        private void deleteMealComponents(DishCalculation dishCalculation, PersistenceManager pm)
        {
            // Every meal component that uses the calculation is removed through the meal manager,
            // which also deletes the meal once it is empty; a flush follows.
            ICollection<MealComponent> mealComponents = pm.GetMealMasterDataManager().GetAllMealComponents(dishCalculation);

            if (mealComponents != null)
            {
                foreach (MealComponent mealComponent in mealComponents)
                {
                    // Delete meal component and meal, if meal is empty!
                    pm.GetMealMasterDataManager().DeleteMealComponentAndMealIfEmpty(mealComponent, pm);
                }

                pm.Flush();
            }
        }


        /// <summary>
        /// Sets the global dish calculation article list from the current form.
        /// </summary>
        /// <param name="dishCalculation">DishCalculation</param>
        /// <param name="pm">PersistenceManager</param>
        private void setDishCalculationArticleListFromForm(DishCalculation dishCalculation, PersistenceManager pm)
        {
            // Replaces the stored rows with the grid content. Existing rows are deleted first.
            // Then, in grid order, a new DishCalculationArticle is saved for every row with an
            // article id above 0 whose article can still be loaded. Empty rows and articles that
            // can no longer be loaded are dropped.
            ICollection<DishCalculationArticle> dishCalculationArticles = dishCalculation.DishCalculationArticlesList;

            // Delete dish calculation articles if exists
            if (dishCalculationArticles != null)
            {
                this.deleteDishCalculationArticles(dishCalculation, pm);
            }
            else
            {
                dishCalculationArticles = new List<DishCalculationArticle>();
            }

            // Rebuild dish calculation articles
            foreach (TemporaryDishCalculationArticle tempArticle in TemporaryDishCalculationArticles)
            {
                if (tempArticle.ArticleId > 0)
                {
                    Article article = (Article)pm.Get(typeof(Article), tempArticle.ArticleId);

                    if (article != null)
                    {
                        DishCalculationArticle newDishCalculationArticle = new DishCalculationArticle();
                        newDishCalculationArticle.Article = article;
                        newDishCalculationArticle.ReleaseUnitQuantity1 = tempArticle.ReleaseUnitQuantity1;
                        newDishCalculationArticle.ReleaseUnitQuantity2 = tempArticle.ReleaseUnitQuantity2;
                        newDishCalculationArticle.DishCalculation = dishCalculation;

                        pm.Save(newDishCalculationArticle);
                        dishCalculationArticles.Add(newDishCalculationArticle);
                    }
                }
            }
        }


        /// <summary>
        /// Sets the article list in global dish calculation form with data from dish calculation.
        /// </summary>
        /// <param name="dishCalculation">DishCalculation</param>
        private void setDishCalculationArticleListToForm(DishCalculation dishCalculation)
        {
            // The field hands the calculation to the worker. The grid is emptied and the library
            // list disabled, so no other calculation can be picked until RunWorkerCompleted
            // enables it again.
            this.currentDishCalculation = dishCalculation;
            this.TemporaryDishCalculationArticles.Clear();
            this.deactivateLibraryControl();

            // Start background worker thread for filling dish calculations list
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.RunWorkerCompleted += RunWorkerCompleted;
            backgroundWorker.DoWork += DoWork;
            backgroundWorker.RunWorkerAsync();
        }


        /// <summary>
        /// Method worker completed event is called if setting of data is ready.
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">RunWorkerCompletedEventArgs</param>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork finishes. An exception from the worker is rethrown here, and
            // activateLibraryControl is then not reached.
            if (e.Error != null)
            {
                throw e.Error;
            }

            this.activateLibraryControl();
        }


        /// <summary>
        /// Method do worker work is called if setting
        /// of data is ready.
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">DoWorkEventArgs</param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            ObservableCollection<TemporaryDishCalculationArticle> newList;

            // Builds the rows off the UI thread, then posts to the dispatcher to swap in the new
            // collection, rebind the grid and recompute prices. The rebinding is needed because
            // the old binding points to the previous instance. The post is needed because UI
            // elements may only be changed on the dispatcher's thread.
            if (currentDishCalculation != null)
            {
                newList = this.createDishCalculationArticleListForForm(currentDishCalculation);
                this.Dispatcher.BeginInvoke(new Action(() =>
                       {
                           this.TemporaryDishCalculationArticles = newList;
                           this.TemporaryDishCalculationArticlesList.ItemsSource = this.TemporaryDishCalculationArticles;
                           this.calculatePrices();
                       })
                );
            }
        }


        /// <summary>
        /// Activates the library control within a background thread.
        /// </summary>
        private void activateLibraryControl()
        {
            this.DishLibraryListBox.IsEnabled = true;

            // ContainerFromItem returns null when nothing is selected or the item's container has
            // not been generated; otherwise that item gets focus.
            ListBoxItem item = (this.DishLibraryListBox.ItemContainerGenerator.ContainerFromItem(DishLibraryListBox.SelectedItem) as ListBoxItem);
            if (item != null)
            {
                item.Focus();
            }
        }


        /// <summary>
        /// Deactivates the library control within a background thread.
        /// </summary>
        private void deactivateLibraryControl()
        {
            this.DishLibraryListBox.IsEnabled = false;
        }


        /// <summary>
        /// Creates a temporary dish calculation article for the observable collection.
        /// </summary>
        /// <param name="dishCalculation">DishCalculation</param>
        /// <returns>ObservableCollection of TemporaryDishCalculationArticle</returns>
        private ObservableCollection<TemporaryDishCalculationArticle> createDishCalculationArticleListForForm(DishCalculation dishCalculation)
        {
            ObservableCollection<TemporaryDishCalculationArticle> list = new ObservableCollection<TemporaryDishCalculationArticle>();

            if (dishCalculation.DishCalculationArticlesList != null)
            {
                foreach (DishCalculationArticle dishCalculationArticle in dishCalculation.DishCalculationArticlesList)
                {
                    TemporaryDishCalculationArticle newTempArticle = new TemporaryDishCalculationArticle();
                    // Each stored row becomes a grid row that keeps its database id, its article
                    // data and both quantities. The factor follows the dynamic-unit rule, and the
                    // row price is price divided by factor times the first quantity. Example:
                    // price 8.0, factor 1000 and quantity 250 give 2.0, shown in German number
                    // format with a euro sign.
                    newTempArticle.Id = dishCalculationArticle.Id;
                    newTempArticle.ArticleId = dishCalculationArticle.Article.Id;
                    newTempArticle.ArticleName = dishCalculationArticle.Article.Name;
                    newTempArticle.ArticleUnitId = dishCalculationArticle.Article.Unit.Id;
                    newTempArticle.ArticleUnitShortName = dishCalculationArticle.Article.Unit.ShortNameForCalculation;
                    newTempArticle.ArticlePrice = dishCalculationArticle.Article.Price;
                    newTempArticle.ReleaseUnitQuantity1 = dishCalculationArticle.ReleaseUnitQuantity1;
                    newTempArticle.ReleaseUnitQuantity2 = dishCalculationArticle.ReleaseUnitQuantity2;

                    if (dishCalculationArticle.Article.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
                    {
                        newTempArticle.CalculationFactor = 1.0f;
                    }
                    else
                    {
                        newTempArticle.CalculationFactor = dishCalculationArticle.Article.Unit.CalculationFactor;
                    }
                    float priceSize1 = ((float)newTempArticle.ArticlePrice / newTempArticle.CalculationFactor) * newTempArticle.ReleaseUnitQuantity1;
                    newTempArticle.ArticlePriceSize1 = priceSize1.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " €";

                    list.Add(newTempArticle);
                }
            }

            // Fewer rows than MIN_ACTICLE_LIST_COUNT are topped up with empty rows; otherwise
            // exactly one empty row is appended. Example: 3 stored rows give 5 grid rows, and 7
            // stored rows give 8.
            int articleCount = list.Count;
            if (articleCount < MIN_ACTICLE_LIST_COUNT)
            {
                for (int i = articleCount; i < MIN_ACTICLE_LIST_COUNT; ++i)
                {
                    this.addEmptyTemporaryDishCalculationArticle(list);
                }
            }
            else if (articleCount >= MIN_ACTICLE_LIST_COUNT)
            {
                // Show one additional empty article for normal input and ease of use
                this.addEmptyTemporaryDishCalculationArticle(list);
            }

            return list;
        }


        /// <summary>
        /// Updates article release unit quantities in article list data and shows changes in layout.
        /// </summary>
        private void updateArticleReleaseUnitQuantities()
        {
            int oldPortionCount = currentPortionCount;
            int newPortionCount = currentPortionCount;

            // Rescales all used rows only when the box holds a positive integer; other text leaves
            // the rows and currentPortionCount unchanged. The factor is the new count over the
            // old: going from 4 to 6 portions gives 1.5, so a quantity of 200 becomes 300. Both
            // quantities change in place and raise change notifications.
            if (int.TryParse(this.PortionCountTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out newPortionCount) && newPortionCount > 0)
            {
                float pcFactor = (float)newPortionCount / (float)oldPortionCount;

                if (this.TemporaryDishCalculationArticles != null)
                {
                    foreach (TemporaryDishCalculationArticle tempArticle in TemporaryDishCalculationArticles)
                    {
                        if (tempArticle.ArticleId > 0)
                        {
                            tempArticle.ReleaseUnitQuantity1 = tempArticle.ReleaseUnitQuantity1 * pcFactor;
                            tempArticle.ReleaseUnitQuantity2 = tempArticle.ReleaseUnitQuantity2 * pcFactor;
                        }
                    }
                }

                currentPortionCount = newPortionCount;
            }
        }


        /// <summary>
        /// Calculates the portion prices.
        /// </summary>
        private void calculatePrices()
        {
            // Each call starts its own worker and nothing cancels earlier ones, so several quick
            // calls each produce an update; no completion handler is attached.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += DoPriceUpdateWork;
            backgroundWorker.RunWorkerAsync();
        }


        /// <summary>
        /// Does the price update work.
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">DoWorkEventArgs</param>
        private void DoPriceUpdateWork(object sender, DoWorkEventArgs e)
        {
            // The worker waits 250 ms and then posts the calculation to the dispatcher, because it
            // reads the grid collection and text boxes and writes to UI controls.
            Thread.Sleep(250);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                float portionSize1Price = 0f;
                float portionSize2Price = 0f;

                if (TemporaryDishCalculationArticles != null)
                {
                    foreach (TemporaryDishCalculationArticle temporaryDishCalculationArticle in TemporaryDishCalculationArticles)
                    {
                        // Only rows with an article contribute. Each adds price divided by factor
                        // times its quantity for each portion size, and its own price text uses
                        // the first quantity. Example: 4.0/1 × 1.5 and 10.0/1000 × 200 give 6.0 +
                        // 2.0 = 8.0.
                        if (temporaryDishCalculationArticle.ArticleId > 0)
                        {
                            portionSize1Price = portionSize1Price + ((temporaryDishCalculationArticle.ArticlePrice / temporaryDishCalculationArticle.CalculationFactor) * temporaryDishCalculationArticle.ReleaseUnitQuantity1);
                            portionSize2Price = portionSize2Price + ((temporaryDishCalculationArticle.ArticlePrice / temporaryDishCalculationArticle.CalculationFactor) * temporaryDishCalculationArticle.ReleaseUnitQuantity2);

                            float articleSize1Price = ((temporaryDishCalculationArticle.ArticlePrice / temporaryDishCalculationArticle.CalculationFactor) * temporaryDishCalculationArticle.ReleaseUnitQuantity1);
                            temporaryDishCalculationArticle.ArticlePriceSize1 = articleSize1Price.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " €";
                        }
                    }

                    int portionCount = 1;
                    // The totals are divided by the portion count when it parses as a positive
                    // integer, which makes them prices per portion: 8.0 with 4 portions gives 2.0.
                    // Otherwise the undivided sum is shown. The row price texts always stay
                    // undivided.
                    if (int.TryParse(PortionCountTextBox.Text, NumberStyles.Any, CultureInfo.CreateSpecificCulture("de-DE"), out portionCount) && portionCount > 0)
                    {
                        portionSize1Price = portionSize1Price / portionCount;
                        portionSize2Price = portionSize2Price / portionCount;
                    }

                }

                PortionSize1PriceTextBox.Text = portionSize1Price.ToString("0.0,0", CultureInfo.CreateSpecificCulture("de-DE"));
                PortionSize2PriceTextBox.Text = portionSize2Price.ToString("0.0,0", CultureInfo.CreateSpecificCulture("de-DE"));
            })
            );
        }


        /// <summary>
        /// Determines whether the temporary calculation article list has an empty article.
        /// </summary>
        /// <returns>Flag indicating whether the list has an empty article</returns>
        private bool hasEmptyArticle()
        {
            // A row with ArticleId 0 is an empty row; finding the first such row is enough to
            // return true.
            if (TemporaryDishCalculationArticles != null)
            {
                foreach (TemporaryDishCalculationArticle temporaryDishCalculationArticle in TemporaryDishCalculationArticles)
                {
                    if (temporaryDishCalculationArticle.ArticleId == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Gets the next empty article from the temporary calculation article.
        /// </summary>
        /// <returns>Next empty TemporaryDishCalculationArticle</returns>
        private TemporaryDishCalculationArticle getNextEmptyArticle()
        {
            // Returns the first row with ArticleId 0 in grid order, or null when every row is in
            // use or the grid does not exist.
            if (TemporaryDishCalculationArticles != null)
            {
                foreach (TemporaryDishCalculationArticle temporaryDishCalculationArticle in TemporaryDishCalculationArticles)
                {
                    if (temporaryDishCalculationArticle.ArticleId == 0)
                    {
                        return temporaryDishCalculationArticle;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Shows the status message.
        /// </summary>
        private void showStatusMessage(string message, string color)
        {
            // The colour argument is parsed by ColorConverter, so it must be a colour string such
            // as the DorravexStatusMessages constants. The panel is shown, its Opacity is
            // animated, and the panel is hidden again when the storyboard completes.
            StatusMessage.Text = message;
            StatusPanel.Background = (Brush)new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            StatusPanel.Visibility = Visibility.Visible;

            DoubleAnimation animation = DorravexStatusMessages.GetDoubleAnimation();
            Storyboard storyBoard = new Storyboard
            {
                Children = { animation }
            };
            Storyboard.SetTarget(animation, StatusPanel);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            storyBoard.Completed += new EventHandler(delegate(object s, EventArgs args)
            {
                StatusPanel.Visibility = Visibility.Hidden;
            });
            storyBoard.Begin();
        }


        /// <summary>
        /// Temporary dish calculation article
        /// </summary>
        public class TemporaryDishCalculationArticle : INotifyPropertyChanged
        {
            /// <summary>
            /// Editable grid row that mirrors a DishCalculationArticle. Name, unit short name,
            /// price text and both quantities raise PropertyChanged so bound cells update. Id,
            /// ArticleId, ArticleUnitId, ArticlePrice and CalculationFactor are plain
            /// auto-properties whose changes are not announced. ArticleId 0 marks an empty row.
            /// </summary>
            private string _ArticleName;
            private string _ArticleUnitShortName;
            private string _ArticlePriceSize1;
            private float _ReleaseUnitQuantity1;
            private float _ReleaseUnitQuantity2;


            /// <summary>
            /// Gets or sets the dish calculation article id.
            /// </summary>
            public int Id { get; set; }
            
            
            /// <summary>
            /// Gets or sets the article id.
            /// </summary>
            public int ArticleId { get; set; }
            
            
            /// <summary>
            /// Gets or sets the article unit id.
            /// </summary>
            public int ArticleUnitId { get; set; }
            
            
            /// <summary>
            /// Gets or sets the article name.
            /// </summary>
            public string ArticleName
            {
                get { return _ArticleName; }
                set { _ArticleName = value; NotifyPropertyChanged("ArticleName"); }
            }

            
            /// <summary>
            /// Gets or sets the article unit short name.
            /// </summary>
            public string ArticleUnitShortName 
            {
                get { return _ArticleUnitShortName; }
                set { _ArticleUnitShortName = value; NotifyPropertyChanged("ArticleUnitShortName"); }
            }


            /// <summary>
            /// Gets or sets the article price.
            /// </summary>
            public float ArticlePrice { get; set; }


            /// <summary>
            /// Gets or sets the article price size one.
            /// </summary>
            public string ArticlePriceSize1
            {
                get { return _ArticlePriceSize1; }
                set { _ArticlePriceSize1 = value; NotifyPropertyChanged("ArticlePriceSize1"); }
            }


            /// <summary>
            /// Gets or sets the article unit calculation factor.
            /// </summary>
            public float CalculationFactor { get; set; }


            /// <summary>
            /// Gets or sets the article release unit quantity for portion size one.
            /// </summary>
            public float ReleaseUnitQuantity1
            {
                get { return _ReleaseUnitQuantity1; }
                set { _ReleaseUnitQuantity1 = value; NotifyPropertyChanged("ReleaseUnitQuantity1"); }
            }


            /// <summary>
            /// Gets or sets the article release unit quantity for portion size two.
            /// </summary>
            public float ReleaseUnitQuantity2
            {
                get { return _ReleaseUnitQuantity2; }
                set { _ReleaseUnitQuantity2 = value; NotifyPropertyChanged("ReleaseUnitQuantity2"); }
            }


            /// <summary>
            /// Raised by the notifying setters, each with its own property name.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            
            /// <summary>
            /// Notifies the property changed.
            /// </summary>
            /// <param name="name">Name of property</param>
            private void NotifyPropertyChanged(String name)
            {
                // The handler is copied to a local first, so an unsubscribe between the null test
                // and the call cannot leave a null delegate to invoke.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }

        }

    }
}
