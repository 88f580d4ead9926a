/*
 * Lets the user assemble a meal from up to several dish calculations, shows the summed portion
 * prices, and saves, renames or deletes the meal in a meal library held by the application's
 * PersistenceManager. Picking a library entry switches the form to update mode and loads the
 * meal's dishes into TemporaryDishCalculations on a BackgroundWorker. Typing in a row's
 * SearchTextBox resolves the text against stored dish names and fills or clears that row. Every
 * change to the rows ends in calculatePrices, which sums the filled rows on the UI thread after a
 * short delay. currentAccessMode decides whether SaveButton_Click inserts a new meal or updates
 * the one whose Id is in IdTextBox.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorraVex.Screens.Popups;
using DorraVex.UIControls;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using NHibernate;

namespace DorraVex.Screens
{
    /// <summary>
    ///     Interaction logic for TabItemCalculationMeals.xaml
    /// </summary>
    public partial class TabItemCalculationMeals : UserControl
    {
        #region attributes

        /// <summary>
        /// Left at its default of 0; compared against currentAccessMode to mean "creating a new
        /// meal".
        /// </summary>
        private int ACCESS_MODE_NEW;

        private int ACCESS_MODE_UNDEFINED = -1;

        private int ACCESS_MODE_UPDATE = 1;

        /// <summary>
        /// Starts at -1, the same value as ACCESS_MODE_UNDEFINED, so the mode stays undefined until
        /// setAccessMode is first called.
        /// </summary>
        private int currentAccessMode = -1;

        /// <summary>
        /// Holds the meal handed to setDishCalculationListToForm so that DoWork, which runs on a
        /// worker thread, can read it.
        /// </summary>
        private MealTemplate currentMealTemplate;

        private DishLibraryPopupWindow DishLibraryPopupWindow;

        /// <summary>
        /// Least number of rows the dish list shows; empty rows are added up to this count.
        /// </summary>
        private int MIN_DISH_LIST_COUNT = 5;

        /// <summary>
        /// Set once the first Loaded pass has built the lists, so a later Loaded event does not
        /// rebuild them and wipe the user's rows.
        /// </summary>
        private bool layoutIsUpToDate = false;

        /// <summary>
        /// Rows bound to TemporaryDishCalculationsList; DoWork may replace the whole collection, so
        /// code must read this property each time and not keep an older reference.
        /// </summary>
        public ObservableCollection<TemporaryDishCalculation> TemporaryDishCalculations { get; private set; }

        #endregion

        #region constructors

        public TabItemCalculationMeals()
        {
            // Registers this instance on the application object so other screens can reach it.
            InitializeComponent();
            ((DorraVexApplication)Application.Current).TabItemCalculationMeals = this;
        }

        #endregion

        #region methods

        public void refreshMasterData(string part)
        {
        }

        /// <summary>
        /// WPF can raise Loaded more than once for the same control, for example when its tab is
        /// shown again; the flag makes the setup run only on the first pass.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!layoutIsUpToDate)
            {
                // Null loads every meal template, not a filtered search.
                loadMealLibrary(null);

                TemporaryDishCalculations = new ObservableCollection<TemporaryDishCalculation>();
                TemporaryDishCalculationsList.ItemsSource = TemporaryDishCalculations;
                // Starts the form with MIN_DISH_LIST_COUNT empty rows, each with DishCalculationId
                // 0.
                for (var i = 0; i < MIN_DISH_LIST_COUNT; i++)
                {
                    addEmptyTemporaryDishCalculation(TemporaryDishCalculations);
                }
                calculatePrices();

                // Leaves the undefined mode so a first save inserts a new meal.
                setAccessMode(ACCESS_MODE_NEW);

                layoutIsUpToDate = true;
            }
        }

        private void DishCalculationTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)e.Source;
            // Selects the list row whose data the focused text box is bound to, so the highlighted
            // row follows the cell being edited.
            TemporaryDishCalculationsList.SelectedItem = textBox.DataContext;
            if ((textBox.Text != null) && (textBox.Text.Length > 0))
            {
                // Selecting the whole text lets typing replace an existing name instead of
                // appending to it.
                textBox.SelectAll();
                e.Handled = true;
            }
        }


        private void DishCalculationTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // A search box only resets its caret so the start of a long name stays visible; any
            // other text box may hold an edited price, so the totals are recomputed.
            if (sender.GetType() == typeof(SearchTextBox))
            {
                ((SearchTextBox)sender).CaretIndex = 0;
            }
            else
            {
                calculatePrices();
            }
        }

        private void MealLibraryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue holds the template Id, because loadMealLibrary sets SelectedValuePath
            // to "Id".
            var pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            // UnselectAll in setAccessMode also raises this event with a null value, which is
            // ignored here.
            if (MealLibraryListBox.SelectedValue != null)
            {
                // Switch to update mode before filling the form, so the Id and name loaded next
                // belong to the meal being edited.
                setAccessMode(ACCESS_MODE_UPDATE);

                var mealTemplate = (MealTemplate)pm.Get(typeof(MealTemplate), (int)MealLibraryListBox.SelectedValue);
                fillMealFormValues(mealTemplate);

                if (!GenerateMealNameButton.IsEnabled)
                {
                    GenerateMealNameButton.IsEnabled = true;
                }
            }
        }

        private void ModeNewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // ModeInformationLabel is still null while InitializeComponent builds the tree, so a
            // Checked event raised that early is ignored.
            if (ModeInformationLabel != null)
            {
                var labelContent = "Zur Menübibliothek hinzufügen";
                ModeInformationLabel.Content = labelContent;
                // Entering new mode always empties the name and resets the rows to empty ones.
                clearMealFormValues();
            }
        }

        private void ModeUpdateRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (ModeInformationLabel != null)
            {
                var labelContent = "In der Menübibliothek ändern";
                ModeInformationLabel.Content = labelContent;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written unless the name field is filled.
            if (validateForm())
            {
                // Without a selection or an earlier mode switch, a save is treated as an insert.
                if (getAccessMode() == ACCESS_MODE_UNDEFINED)
                {
                    setAccessMode(ACCESS_MODE_NEW);
                }

                var renamed = false;
                var saved = false;
                MealTemplate meal = null;
                // Only a non-zero value reselects a library entry after the refresh below.
                int newId = 0;
                var pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                try
                {
                    pm.BeginTransaction();

                    // A transient object that only carries the entered name (and, in update mode,
                    // the Id) for the checks below; in update mode the stored meal is changed
                    // instead.
                    var selectedMeal = new MealTemplate();
                    selectedMeal.Name = NameTextBox.Text;

                    if (getAccessMode() == ACCESS_MODE_NEW)
                    {
                        // A name may be used by only one meal; on a clash the transaction is
                        // rolled back and focus goes back to the name field.
                        var possibleDouble = pm.GetMealMasterDataManager().GetMealTemplateByName(selectedMeal.Name);
                        if (possibleDouble == null)
                        {
                            // Components are copied from the filled rows only after the name check
                            // passed.
                            setDishCalculationListFromForm(selectedMeal, pm);
                            pm.Save(selectedMeal);
                            saved = true;
                        }
                        else
                        {
                            MessageBox.Show("Es ist bereits ein Menü mit der Bezeichnung '" + selectedMeal.Name +
                                "' vorhanden. Bitte wählen Sie eine andere Bezeichnung.", "Warnung",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            pm.RollbackTransaction();
                            pm.Clear();
                            NameTextBox.Focus();
                            return;
                        }
                    }
                    else if (getAccessMode() == ACCESS_MODE_UPDATE)
                    {
                        // Inside the try block, so an Id that does not parse ends in the catch
                        // branch with a rollback and an error message.
                        selectedMeal.Id = int.Parse(IdTextBox.Text);

                        var newMeal = (MealTemplate)pm.Get(typeof(MealTemplate), selectedMeal.Id);

                        // The duplicate check runs only when the name changed, so saving an
                        // unchanged name never collides with the meal itself.
                        if (newMeal.Name != selectedMeal.Name)
                        {
                            var possibleDouble = pm.GetMealMasterDataManager()
                                .GetMealTemplateByName(selectedMeal.Name);
                            // A meal found under the new name blocks the save unless it is this
                            // same meal.
                            if ((possibleDouble != null) && (possibleDouble.Id != newMeal.Id))
                            {
                                MessageBox.Show("Es ist bereits ein anderes Menü mit der Bezeichnung '" +
                                    selectedMeal.Name + "' vorhanden. Bitte wählen Sie eine andere Bezeichnung.",
                                    "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                                pm.RollbackTransaction();
                                pm.Clear();
                                NameTextBox.Focus();
                                return;
                            }

                            // A rename must refresh the library list even though this is an
                            // update, because the list shows names.
                            renamed = true;
                        }

                        // Ids from the library are positive; any other value gets the warning and
                        // the method returns.
                        if (selectedMeal.Id > 0)
                        {
                            newMeal.Name = selectedMeal.Name;
                            setDishCalculationListFromForm(newMeal, pm);
                            pm.Update(newMeal);
                            // Kept so the form can be refilled from storage after the commit.
                            meal = newMeal;
                            saved = true;
                        }
                        else
                        {
                            MessageBox.Show("Das Menü mit der Id '" + selectedMeal.Id + "' konnte nicht gefunden werden.",
                                "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    pm.CommitTransaction();
                    // Clearing after the commit means the reload below asks storage again for the
                    // meal.
                    pm.Clear();
                    showStatusMessage("Speichern erfolgreich", DorravexStatusMessages.SUCCESS);
                }
                catch (Exception exc)
                {
                    pm.RollbackTransaction();
                    pm.Clear();
                    MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten: " + exc.Message, "Warnung",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // The library list changes only when a meal was added or renamed; other screens
                // are told that meal master data changed.
                if (renamed || (saved && (getAccessMode() == ACCESS_MODE_NEW)))
                {
                    refreshMealLibrary();
                    if (newId != 0)
                    {
                        MealLibraryListBox.SelectedValue = newId;
                    }

                    ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Meals");
                }

                // After an insert the form is emptied for the next meal; after an update it is
                // refilled from the saved meal, which also reloads its rows.
                if (saved && (getAccessMode() == ACCESS_MODE_NEW))
                {
                    clearMealFormValues();
                }
                else if (saved && (getAccessMode() == ACCESS_MODE_UPDATE))
                {
                    if (meal != null)
                    {
                        meal =
                            (MealTemplate)
                                pm.Get(typeof(MealTemplate), meal.Id);

                        fillMealFormValues(meal);
                    }
                }
            }
        }

        private void NewMealButton_Click(object sender, RoutedEventArgs e)
        {
            setAccessMode(ACCESS_MODE_NEW);
        }

        /// <summary>
        /// Removes the meal whose Id is in IdTextBox after a yes/no confirmation, then returns the
        /// form to new mode and reloads the library with the current search text.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (IdTextBox.Text == null)
            {
                MessageBox.Show("Es wurde kein Menü ausgewählt.", "Warnung", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }
            var result = MessageBox.Show("Soll das ausgewählte Menü wirklich gelöscht werden?", "Löschen bestätigen",
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Parsed before the transaction begins, outside the try block.
                var mealId = int.Parse(IdTextBox.Text);

                var pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                pm.BeginTransaction();
                try
                {
                    var mealTemplate =
                        (MealTemplate)pm.Get(typeof(MealTemplate), mealId);

                    // Delete and commit share one try block; on any error the transaction is
                    // rolled back and the error text is shown.
                    pm.Delete(mealTemplate);
                    pm.CommitTransaction();
                    showStatusMessage("Löschen erfolgreich", DorravexStatusMessages.SUCCESS);
                }
                catch (Exception exc)
                {
                    pm.RollbackTransaction();
                    MessageBox.Show("Beim Löschen des Menüs ist ein Fehler aufgetreten: " + exc.Message, "Fehler",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Runs whether the delete succeeded or not, so the form never keeps showing the
                // meal it tried to delete.
                setAccessMode(ACCESS_MODE_NEW);
                loadMealLibrary(GlobalMealSearchTextBox.Text);
                ((DorraVexApplication)Application.Current).notifyArticleMasterDataChanged("Meals");
                pm.Clear();
                pm.Flush();
            }
        }
        #endregion

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads the library and every filled row from storage so prices changed elsewhere
            // show up here.
            refreshCalculation();
        }

        private void ShowDishLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            showDishLibraryPopup();
        }

        private void GenerateMealNameButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds the name from the rows, then focuses the field so the user can edit it before
            // saving.
            NameTextBox.Text = generateMealNameByComponentNames();
            NameTextBox.Focus();
        }

        /// <summary>
        /// A right click on an empty search box pastes the clipboard text into it; a box that
        /// already has text is left as it is.
        /// </summary>
        private void SearchTextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var searchTextBox = (SearchTextBox)sender;
            if ((searchTextBox.Text.Length == 0) && Clipboard.ContainsData(DataFormats.Text))
            {
                searchTextBox.Text = Clipboard.GetData(DataFormats.Text) as string;
            }
        }

        #region helper methods

        /// <summary>
        /// </summary>
        /// <param name="searchstring"> </param>
        private void loadMealLibrary(string searchstring)
        {
            // Replaces the library list's items; null loads every template, any other string, even
            // an empty one, runs the search.
            var pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            var mealMasterData = pm.GetMealMasterDataManager();

            ICollection<MealTemplate> mealTemplates = null;
            if (searchstring == null)
            {
                mealTemplates = mealMasterData.GetAllMealTemplates();
            }
            else
            {
                mealTemplates = mealMasterData.SearchAllMealTemplates(searchstring);
            }

            MealLibraryListBox.ItemsSource = mealTemplates;
            // Items show NameClean while the selected value is the numeric Id, which
            // MealLibraryListBox_SelectionChanged casts to int.
            MealLibraryListBox.DisplayMemberPath = "NameClean";
            MealLibraryListBox.SelectedValuePath = "Id";
        }

        private void refreshMealLibrary()
        {
            // Keeps the user's current filter text when the list is reloaded.
            loadMealLibrary(GlobalMealSearchTextBox.Text);
        }

        /// <summary>
        /// Resets the name and rows to an empty form; IdTextBox keeps its old value, so the mode is
        /// what decides whether a save inserts.
        /// </summary>
        private void clearMealFormValues()
        {
            NameTextBox.Text = "";
            // TemporaryDishCalculations is null until the first Loaded pass, for example when a
            // radio button's Checked event fires earlier.
            if (TemporaryDishCalculations != null)
            {
                TemporaryDishCalculations.Clear();
                for (var i = 0; i < MIN_DISH_LIST_COUNT; i++)
                {
                    addEmptyTemporaryDishCalculation(TemporaryDishCalculations);
                }
            }
            calculatePrices();
            // With no rows filled there are no names to join, so name generation is turned off
            // until a dish is picked.
            GenerateMealNameButton.IsEnabled = false;
        }

        private void fillMealFormValues(MealTemplate mealTemplate)
        {
            IdTextBox.Text = mealTemplate.Id.ToString();
            NameTextBox.Text = mealTemplate.Name;
            // Row loading continues on a worker thread, so the rows appear after this call
            // returns.
            setDishCalculationListToForm(mealTemplate);
        }

        /// <summary>
        /// Binds a row to a found dish by copying its Id and both portion prices, then keeps the
        /// list growable and the totals current.
        /// </summary>
        private void updateTemporaryDishCalculation(TemporaryDishCalculation tempDishCalc, DishCalculation newDishCalc)
        {
            tempDishCalc.DishCalculationId = newDishCalc.Id;
            tempDishCalc.DishCalculationPrice1 = newDishCalc.GetPortionSize1Price();
            tempDishCalc.DishCalculationPrice2 = newDishCalc.GetPortionSize2Price();

            // Guarantees at least one empty row after a row is filled, so another dish can always
            // be added; for example filling the fifth of five rows appends a sixth.
            if (!hasEmptyDishCalculation())
            {
                addEmptyTemporaryDishCalculation(TemporaryDishCalculations);
            }
            calculatePrices();

            if (!GenerateMealNameButton.IsEnabled)
            {
                GenerateMealNameButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Marks the row as empty by setting DishCalculationId and both prices to 0; the name field
        /// is not touched.
        /// </summary>
        private void clearTemporaryDishCalculation(TemporaryDishCalculation tempDishCalc)
        {
            tempDishCalc.DishCalculationId = 0;
            tempDishCalc.DishCalculationPrice1 = 0;
            tempDishCalc.DishCalculationPrice2 = 0;
            calculatePrices();
        }

        /// <summary>
        /// Builds a row with Id 0, DishCalculationId 0, an empty name and zero prices, and appends
        /// it to the given list, which may be the bound list or one still being built.
        /// </summary>
        private void addEmptyTemporaryDishCalculation(ObservableCollection<TemporaryDishCalculation> list)
        {
            var newDishCalculation = new TemporaryDishCalculation();
            newDishCalculation.Id = 0;
            newDishCalculation.DishCalculationId = 0;
            newDishCalculation.DishCalculationName = "";
            newDishCalculation.DishCalculationPrice1 = 0;
            newDishCalculation.DishCalculationPrice2 = 0;

            list.Add(newDishCalculation);
        }

        private void refreshCalculation()
        {
            // Forces the reload to run each time, even right after the first Loaded pass.
            layoutIsUpToDate = false;
            if (!layoutIsUpToDate)
            {
                // reload meal libary
                if (GlobalMealSearchTextBox.Text == "")
                {
                    // An empty filter loads every meal; any other text runs the search.
                    loadMealLibrary(null);
                }
                else
                {
                    loadMealLibrary(GlobalMealSearchTextBox.Text);
                }

                // refresh dish calculations
                if (TemporaryDishCalculations != null)
                {
                    var pm = ((DorraVexApplication)Application.Current).PersistenceManager;

                    foreach (var tempDishCalc in TemporaryDishCalculations)
                    {
                        // Empty rows have Id 0 and are skipped; only filled rows are looked up.
                        if (tempDishCalc.DishCalculationId > 0)
                        {
                            var dc =
                                (DishCalculation)
                                    pm.Get(typeof(DishCalculation), tempDishCalc.DishCalculationId);

                            // A dish that is no longer stored empties its row instead of keeping a
                            // stale price.
                            if (dc == null)
                            {
                                clearTemporaryDishCalculation(tempDishCalc);
                                continue;
                            }

                            // Copies the current name and prices so edits made in the dish library
                            // show up in this form.
                            tempDishCalc.DishCalculationName = dc.Name;
                            tempDishCalc.DishCalculationPrice1 = dc.GetPortionSize1Price();
                            tempDishCalc.DishCalculationPrice2 = dc.GetPortionSize2Price();
                        }
                    }
                }

                calculatePrices();

                layoutIsUpToDate = true;
            }
        }

        /// <summary>
        /// Runs the library search for non-empty text and loads every meal when the text is empty.
        /// </summary>
        private void GlobalMealSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            var textBox = (SearchTextBox)e.Source;
            if ((textBox.Text != null) && (textBox.Text.Length > 0))
            {
                loadMealLibrary(textBox.Text);
            }
            else if (textBox.Text.Length == 0)
            {
                loadMealLibrary(null);
            }
        }

        /// <summary>
        /// Resolves a row's typed text to a dish: an exact name match first, then names starting
        /// with the text, then an exact match of the trimmed text. One hit fills the row and shows
        /// green; several hits shorten the text to their common prefix and show yellow with a
        /// choice popup unless that prefix is itself a name; no hit shows red and empties the row.
        /// </summary>
        private void SingleSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            var searchTextBox = (SearchTextBox)e.Source;

            // Only the box the user is typing in reacts, so text set in code on a box without
            // focus does not start another lookup.
            if (((SearchTextBox)sender).IsFocused)
            {
                var greenColor = "#FFFFFFFF";
                var yellowColor = "#FFb5ffe7";
                var redColor = "#FFffcab5";

                var text = searchTextBox.Text;
                if (text.Length > 0)
                {
                    var dm = ((DorraVexApplication)Application.Current).PersistenceManager.GetDishMasterDataManager();

                    ICollection<DishCalculation> foundDishCalculations;

                    var perfectMatch = dm.GetDishCalculationByName(text);
                    if (perfectMatch != null)
                    {
                        foundDishCalculations = new List<DishCalculation>();
                        foundDishCalculations.Add(perfectMatch);
                    }
                    else
                    {
                        foundDishCalculations = dm.GetDishCalculationByNameStarting(text);

                        // The trimmed retry runs only when the prefix search found nothing and the
                        // text had leading or trailing spaces.
                        if ((foundDishCalculations.Count == 0) && ((text.Trim()) != text))
                        {
                            perfectMatch = dm.GetDishCalculationByName(text.Trim());
                            if (perfectMatch != null)
                            {
                                foundDishCalculations = new List<DishCalculation>();
                                foundDishCalculations.Add(perfectMatch);
                            }
                        }
                    }

                    if ((foundDishCalculations != null) && (foundDishCalculations.Count > 0))
                    {
                        if (foundDishCalculations.Count == 1)
                        {
                            // With a single hit the box shows the stored spelling of the name,
                            // with the caret at the end.
                            var newText = foundDishCalculations.ToArray()[0].Name;
                            searchTextBox.Text = newText;
                            searchTextBox.CaretIndex = searchTextBox.Text.Length;
                            searchTextBox.Background =
                                (Brush)(new BrushConverter().ConvertFrom(greenColor));
                            // The row is filled only when the box is bound to a grid row.
                            if (typeof(TemporaryDishCalculation) == searchTextBox.DataContext.GetType())
                            {
                                var tempDishCalc = (TemporaryDishCalculation)searchTextBox.DataContext;
                                updateTemporaryDishCalculation(
                                    tempDishCalc,
                                    foundDishCalculations.ToArray()[0]);
                                hideDishCalculationSearchPopup();
                            }
                        }
                        else
                        {
                            // Several candidates leave the row without a chosen dish, so its old
                            // Id and prices are dropped.
                            var staleDishCalc = searchTextBox.DataContext as TemporaryDishCalculation;
                            if (staleDishCalc != null)
                            {
                                clearTemporaryDishCalculation(staleDishCalc);
                            }

                            // The common prefix starts as the first candidate's full name and can
                            // only get shorter.
                            var commonText = foundDishCalculations.ToArray()[0].Name;

                            var commonTextLen = commonText.Length;
                            var commonTextBuffer = commonText;
                            foreach (var dc in foundDishCalculations)
                            {
                                var dcName = dc.Name;
                                // For each name, tries its prefixes from longest to shortest and
                                // keeps the first one that is no longer than the current common
                                // text and starts it, ignoring case. Example: "Apple pie" and
                                // "Apple tart" give "Apple "; the text takes the casing of the
                                // name that shortened it last.
                                for (var subLen = dcName.Length; subLen >= 0; subLen--)
                                {
                                    var testText = dcName.Substring(0, subLen);
                                    if ((testText.Length <= commonTextLen) &&
                                        (commonTextBuffer.ToLower().StartsWith(testText.ToLower())))
                                    {
                                        commonTextBuffer = testText;
                                        commonTextLen = testText.Length;
                                        break;
                                    }
                                }
                            }

                            searchTextBox.Text = commonTextBuffer;
                            searchTextBox.CaretIndex = searchTextBox.Text.Length;

                            // If the common prefix is itself a complete dish name the box turns
                            // green, but the row is still left empty until a single match is
                            // found.
                            var perfectFitFound = dm.GetDishCalculationByName(
                                commonTextBuffer);
                            if (perfectFitFound != null)
                            {
                                searchTextBox.Background =
                                   (Brush)(new BrushConverter().ConvertFrom(greenColor));
                            }
                            else
                            {
                                searchTextBox.Background =
                                    (Brush)(new BrushConverter().ConvertFrom(yellowColor));

                                // The popup lists every candidate for the user to pick from.
                                showDishCalculationSearchPopup(sender, foundDishCalculations);
                            }
                        }
                    }
                    else
                    {
                        searchTextBox.Background =
                                (Brush)(new BrushConverter().ConvertFrom(redColor));
                        var unmatchedDishCalc = searchTextBox.DataContext as TemporaryDishCalculation;
                        if (unmatchedDishCalc != null)
                        {
                            clearTemporaryDishCalculation(unmatchedDishCalc);
                        }
                    }
                }
                else
                {
                    searchTextBox.Background =
                            (Brush)(new BrushConverter().ConvertFrom(greenColor));
                    // An emptied box empties its row; this cast expects the box to be bound to a
                    // grid row.
                    var tempDishCalc = (TemporaryDishCalculation)searchTextBox.DataContext;
                    clearTemporaryDishCalculation(tempDishCalc);
                }
            }
        }

        private void showDishCalculationSearchPopup(object sender,
            ICollection<DishCalculation> foundDishCalculations)
        {
            // Anchors the popup under the box being typed in; the selection handlers later read
            // this target to know which box to fill.
            DishCalculationSearchPopup.PlacementTarget = (TextBox)sender;

            DishCalculationSearchPopupListBox.ItemsSource = foundDishCalculations;
            DishCalculationSearchPopupListBox.DisplayMemberPath = "Name";
            DishCalculationSearchPopupListBox.SelectedValuePath = "Id";

            if (foundDishCalculations.Count > 0)
            {
                // Preselecting the first entry lets Down followed by Return pick it without using
                // the mouse.
                DishCalculationSearchPopupListBox.SelectedIndex = 0;
            }

            DishCalculationSearchPopup.IsOpen = true;
        }

        private void hideDishCalculationSearchPopup()
        {
            DishCalculationSearchPopup.IsOpen = false;
        }

        private void SingleSearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down moves focus into the open popup list so the arrow keys can move through the
            // candidates.
            if (e.Key == Key.Down)
            {
                if (DishCalculationSearchPopup.IsOpen)
                {
                    DishCalculationSearchPopupListBox.Focus();
                }
            }
        }

        private void DishCalculationSearchPopupListBoxItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Writes the chosen name into the box the popup is anchored to.
            setDishCalculationSearchText(
                (TextBox)DishCalculationSearchPopup.PlacementTarget,
                ((DishCalculation)DishCalculationSearchPopupListBox.SelectedItem).Name);
            e.Handled = true;
        }

        private void DishCalculationSearchPopupListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                setDishCalculationSearchText(
                    (TextBox)DishCalculationSearchPopup.PlacementTarget,
                    ((DishCalculation)DishCalculationSearchPopupListBox.SelectedItem).Name);
            }
        }

        /// <summary>
        /// Sets the text, gives focus back to the box and closes the popup.
        /// </summary>
        private void setDishCalculationSearchText(TextBox sender, string text)
        {
            sender.Text = text;
            sender.Focus();
            hideDishCalculationSearchPopup();
        }

        private bool validateForm()
        {
            // Only an empty name is rejected; a name made only of spaces passes.
            if (NameTextBox.Text == "")
            {
                MessageBox.Show("Bitte geben Sie eine Bezeichnung an.", "Warnung", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                NameTextBox.Focus();
                return false;
            }
            return true;
        }

        private void showDishLibraryPopup()
        {
            // Each click opens a new non-modal window owned by the main window; the field keeps
            // only the most recent one.
            DishLibraryPopupWindow = new DishLibraryPopupWindow();
            DishLibraryPopupWindow.Owner = Application.Current.MainWindow;
            DishLibraryPopupWindow.Show();
        }

        /// <summary>
        /// Joins the names of filled rows in list order with ", "; empty rows are skipped. Rows
        /// "Soup", empty, "Bread" give "Soup, Bread"; no filled rows give an empty string.
        /// </summary>
        private string generateMealNameByComponentNames()
        {
            var result = "";
            var first = true;

            foreach (var tempDishCalc in TemporaryDishCalculations)
            {
                if (tempDishCalc.DishCalculationId > 0)
                {
                    if (first)
                    {
                        result += tempDishCalc.DishCalculationName;
                        first = false;
                    }
                    else
                    {
                        result += ", " + tempDishCalc.DishCalculationName;
                    }
                }
            }

            return result;
        }

        private int getAccessMode()
        {
            return currentAccessMode;
        }

        /// <summary>
        /// Does nothing when the requested mode is already active or is neither new nor update.
        /// </summary>
        private void setAccessMode(int mode)
        {
            if (mode == ACCESS_MODE_NEW)
            {
                if (getAccessMode() != ACCESS_MODE_NEW)
                {
                    currentAccessMode = ACCESS_MODE_NEW;
                    // Checking the radio button raises its Checked event, which updates the mode
                    // label.
                    ModeNewRadioButton.IsChecked = true;
                    ModeNewRadioButtonLabel.Visibility = Visibility.Visible;
                    ModeUpdateRadioButtonLabel.Visibility = Visibility.Collapsed;
                    DeleteFunctionality.Visibility = Visibility.Collapsed;
                    NewMealButton.IsEnabled = false;

                    NameTextBox.Focus();
                    // Dropping the library selection makes the form no longer stand for a stored
                    // meal; the SelectionChanged event this raises carries a null value and is
                    // ignored.
                    MealLibraryListBox.UnselectAll();
                }
            }
            else if (mode == ACCESS_MODE_UPDATE)
            {
                if (getAccessMode() != ACCESS_MODE_UPDATE)
                {
                    currentAccessMode = ACCESS_MODE_UPDATE;
                    ModeUpdateRadioButton.IsChecked = true;
                    ModeUpdateRadioButtonLabel.Visibility = Visibility.Visible;
                    ModeNewRadioButtonLabel.Visibility = Visibility.Collapsed;
                    // Delete is offered only while a stored meal is being edited.
                    DeleteFunctionality.Visibility = Visibility.Visible;
                    NewMealButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Replaces the meal's components with the dishes of all filled rows, in row order, loading
        /// each by Id from storage.
        /// </summary>
        private void setDishCalculationListFromForm(MealTemplate mealTemplate, PersistenceManager pm)
        {
            if (mealTemplate.MealTemplateComponentsList != null)
            {
                // The old list is emptied before a new list is assigned to the property.
                mealTemplate.MealTemplateComponentsList.Clear();
            }

            mealTemplate.MealTemplateComponentsList = new List<DishCalculation>();
            foreach (var tempDishCalc in TemporaryDishCalculations)
            {
                // Rows with Id 0 are skipped, and a dish Id that is no longer stored is dropped; a
                // dish picked in two rows is added twice.
                if (tempDishCalc.DishCalculationId > 0)
                {
                    var selectedDishCalc = (DishCalculation)pm.Get(typeof(DishCalculation), tempDishCalc.DishCalculationId);
                    if (selectedDishCalc != null)
                    {
                        mealTemplate.MealTemplateComponentsList.Add(selectedDishCalc);
                    }
                }
            }
        }

        private void setDishCalculationListToForm(MealTemplate mealTemplate)
        {
            // DoWork reads this field on the worker thread to build the rows.
            currentMealTemplate = mealTemplate;
            TemporaryDishCalculations.Clear();
            // The library stays disabled until the worker completes, so no other meal can be
            // picked while rows are being loaded.
            deactivateLibraryControl();
            var worker = new BackgroundWorker();
            worker.RunWorkerCompleted += RunWorkerCompleted;
            worker.DoWork += DoWork;
            worker.RunWorkerAsync();
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // Rethrows on the thread that raised the completed event, so an error in DoWork is
                // not silently lost.
                throw e.Error;
            }

            activateLibraryControl();
        }

        /// <summary>
        /// Builds the new rows off the UI thread, then hands them to the dispatcher, because the
        /// bound list and the price fields may only be changed on the UI thread.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            ObservableCollection<TemporaryDishCalculation> temporaryDishCalculations;
            if (currentMealTemplate != null)
            {
                temporaryDishCalculations = createDishCalculationListForForm(currentMealTemplate);

                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // Replaces the whole collection instead of filling the cleared one, so the
                        // list's ItemsSource is rebound to the new object.
                        TemporaryDishCalculations = temporaryDishCalculations;
                        TemporaryDishCalculationsList.ItemsSource = TemporaryDishCalculations;
                        calculatePrices();
                    }));
            }
        }

        private void activateLibraryControl()
        {
            MealLibraryListBox.IsEnabled = true;

            // set selection focus at proper position
            var listBoxItem =
                MealLibraryListBox.ItemContainerGenerator.ContainerFromItem(MealLibraryListBox.SelectedItem) as ListBoxItem;
            if (listBoxItem != null)
            {
                listBoxItem.Focus();
            }
        }

        private void deactivateLibraryControl()
        {
            MealLibraryListBox.IsEnabled = false;
        }

        private ObservableCollection<TemporaryDishCalculation> createDishCalculationListForForm(MealTemplate mealTemplate)
        {
            var result = new ObservableCollection<TemporaryDishCalculation>();

            // add items from database
            if (mealTemplate.MealTemplateComponentsList != null)
            {
                foreach (var dc in mealTemplate.MealTemplateComponentsList)
                {
                    var newTempDishCalc = new TemporaryDishCalculation();
                    // Both Id and DishCalculationId take the dish's Id.
                    newTempDishCalc.Id = dc.Id;
                    newTempDishCalc.DishCalculationId = dc.Id;
                    newTempDishCalc.DishCalculationName = dc.Name;
                    newTempDishCalc.DishCalculationPrice1 = dc.GetPortionSize1Price();
                    newTempDishCalc.DishCalculationPrice2 = dc.GetPortionSize2Price();

                    result.Add(newTempDishCalc);
                }
            }

            var currentCount = result.Count;

            // adjust to min and always provide one more empty list item
            if (currentCount < MIN_DISH_LIST_COUNT)
            {
                for (var i = currentCount; i < MIN_DISH_LIST_COUNT; i++)
                {
                    addEmptyTemporaryDishCalculation(result);
                }
            }
            else if (currentCount >= MIN_DISH_LIST_COUNT)
            {
                addEmptyTemporaryDishCalculation(result);
            }

            return result;
        }

        private void calculatePrices()
        {
            // Each call starts its own worker; nothing cancels or merges earlier calls, so every
            // call writes the totals again.
            var worker = new BackgroundWorker();
            worker.DoWork += DoPriceUpdateWork;
            worker.RunWorkerAsync();
        }

        private void DoPriceUpdateWork(object sender, DoWorkEventArgs e)
        {
            // The sum is taken about 250 ms after the call, so it reads the rows as they stand
            // then, not at the moment of the call.
            Thread.Sleep(250);
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    float price1 = 0;
                    float price2 = 0;
                    if (TemporaryDishCalculations != null)
                    {
                        foreach (var tempDishCalc in TemporaryDishCalculations)
                        {
                            // Only rows holding a dish count toward the totals; with no filled
                            // rows both totals are 0.
                            if (tempDishCalc.DishCalculationId > 0)
                            {
                                price1 += tempDishCalc.DishCalculationPrice1;
                                price2 += tempDishCalc.DishCalculationPrice2;
                            }
                        }
                    }

                    // The totals are formatted with German culture settings.
                    PortionSize1PriceTextBox.Text = price1.ToString("0.0,0", CultureInfo.CreateSpecificCulture("de-DE"));
                    PortionSize2PriceTextBox.Text = price2.ToString("0.0,0", CultureInfo.CreateSpecificCulture("de-DE"));
                }));
        }

        /// <summary>
        /// True when any row has DishCalculationId 0; false for an empty or missing list.
        /// </summary>
        private bool hasEmptyDishCalculation()
        {
            if (TemporaryDishCalculations != null)
            {
                foreach (var tempDishCalc in TemporaryDishCalculations)
                {
                    if (tempDishCalc.DishCalculationId == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first row with DishCalculationId 0, or null when there is none or the list
        /// is missing.
        /// </summary>
        private TemporaryDishCalculation getNextEmptyDishCalculation()
        {
            if (TemporaryDishCalculations != null)
            {
                foreach (var tempDishCalc in TemporaryDishCalculations)
                {
                    if (tempDishCalc.DishCalculationId == 0)
                    {
                        return tempDishCalc;
                    }
                }
            }

            return null;
        }

        private void showStatusMessage(string message, string color)
        {
            // Shows a coloured status bar and fades it with the shared animation; color is a
            // string that ColorConverter can parse.
            StatusMessage.Text = message;

            StatusPanel.Background = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString(color));

            StatusPanel.Visibility = Visibility.Visible;

            var an = DorravexStatusMessages.GetDoubleAnimation();

            var sb = new Storyboard
            {
                Children = { an }
            };

            Storyboard.SetTarget(an, StatusPanel);
            // The animation runs on the panel's Opacity.
            Storyboard.SetTargetProperty(an, new PropertyPath(OpacityProperty));

            // When the fade ends the panel is hidden so it does not stay in the layout.
            sb.Completed += (s, e) => StatusPanel.Visibility = Visibility.Hidden;
            sb.Begin();
        }

        #endregion

        /// <summary>
        /// A row of the dish grid. DishCalculationId 0 marks an empty row.
        /// </summary>
        public class TemporaryDishCalculation : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing fields for the properties below whose setters raise PropertyChanged so bound
            /// cells update; Id and DishCalculationId raise no change notification.
            /// </summary>
            private string _DishCalculationName;

            private float _DishCalculationPrice1;

            private float _DishCalculationPrice2;

            public int Id { get; set; }

            public int DishCalculationId { get; set; }

            public string DishCalculationName
            {
                get { return _DishCalculationName; }
                set
                {
                    _DishCalculationName = value;
                    NotifyPropertyChanged("DishCalculationName");
                }
            }

            public float DishCalculationPrice1
            {
                get { return _DishCalculationPrice1; }
                set
                {
                    _DishCalculationPrice1 = value;
                    NotifyPropertyChanged("DishCalculationPrice1");
                }
            }

            public float DishCalculationPrice2
            {
                get { return _DishCalculationPrice2; }
                set
                {
                    _DishCalculationPrice2 = value;
                    NotifyPropertyChanged("DishCalculationPrice2");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string name)
            {
                // Copies the handler into a local so a subscriber removed between the check and
                // the call does not cause a null call.
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }
    }
}
