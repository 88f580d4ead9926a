using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using DorraVex.Screens.Popups;
using DorraVexBusinessObjects.Persistence;
using DorraVexBusinessObjects.Domain;
using DorraVex.Utils;
using DorraVex.ImportExport;
using System.Windows.Markup;

namespace DorraVex.Screens
{
    public partial class TabItemDishplanMain : UserControl, ICalendarWeekLoader
    {
        /// <summary>
        /// The week on display. It is set from today's date at construction and replaced by week
        /// navigation and by loadCalendarWeek. Load, delete, copy and the overview, print and
        /// export dialogs take year and week from here, and the workers read it when they run, not
        /// when they are started.
        /// </summary>
        private CalendarWeek CurrentWeek;

        /// <summary>
        /// Set once, at the end of the first Loaded event. Loaded can be raised again when the tab
        /// is shown again, and this flag keeps the setup from running twice. Until it is set,
        /// MealTypeComboBox_SelectionChanged, showLoadingPopup and the LostFocus handlers do
        /// nothing.
        /// </summary>
        private bool layoutCompleted = false;

        /// <summary>
        /// Becomes true only in the dispatcher callback of the first finished load. Until then
        /// loadDataBySuperordinateInitEvent may start a load, and the load worker waits longer
        /// before it queries.
        /// </summary>
        private bool initializationLoadDone = false;
        /// <summary>
        /// Works as an idle flag, not as a connection test. deactivateHeaderControls clears it and
        /// activateHeaderControls sets it, and loadDishplanAsync, paste and delete start a worker
        /// only while it is true, so a request made while a worker runs is dropped, not queued.
        /// </summary>
        private bool databaseConnectionAvailable = true;

        /// <summary>
        /// Id of the MealType chosen in MealTypeComboBox. It stays 0 until initializeMealTypes or
        /// refreshMasterData selects an entry.
        /// </summary>
        private int CurrentMealTypeId;

        /// <summary>
        /// Each field holds the most recently opened window of its kind; the show methods create a
        /// new window on every call. loadCalendarWeek closes CalendarWeekLoadPopupWindow, so that
        /// field must be set before it runs.
        /// </summary>
        private DishLibraryPopupWindow DishLibraryPopupWindow;
        private MealLibraryPopupWindow MealLibraryPopupWindow;
        private DishplanCalendarWeekOverviewPopupWindow DishplanCalendarWeekOverviewPopupWindow;
        private DishplanPrintPopupWindow DishplanPrintPopupWindow;
        private CalendarWeekLoadPopupWindow CalendarWeekLoadPopupWindow;
        private DishplanExportPopupWindow DishplanExportPopupWindow;

        /// <summary>
        /// Bound to DishplanDaysList.ItemsSource in UserControl_Loaded and null before that. The
        /// workers empty and refill this same collection instead of assigning a new one, so the
        /// binding keeps pointing at the live list.
        /// </summary>
        public SafeObservable<DishplanDay> DishplanDays { get; private set; }

        /// <summary>
        /// Source of a paste: the week and meal type recorded by the copy button, not the meal
        /// data, which the paste worker reads from the database later. A null week or an id of 0
        /// means nothing has been copied.
        /// </summary>
        private CalendarWeek CopiedCalendarWeek;
        private int CopiedMealTypeId;

        /// <summary>
        /// Flag for unsaved edits. Focused text edits, slot updates, slot clears and a paste set
        /// it; a successful save, a load and a delete clear it. While it is set, navigation asks
        /// before discarding, and activateHeaderControls enables SaveButton only while it is true.
        /// </summary>
        private bool MustBeSaved = false;

        /// <summary>
        /// True only while refreshMasterData rebinds MealTypeComboBox. The selection changes caused
        /// by the rebinding then neither prompt nor start a load.
        /// </summary>
        private bool externalRefreshIsRunning = false;

        /// <summary>
        /// The three show flags are changed only by their check boxes. createDishPlanDataContext
        /// reads them when it builds meals, and updateDishplanMealComponent reads the nutrient flag
        /// when it assigns a dish. Meals already on screen therefore change only after the next
        /// load or dish assignment.
        /// </summary>
        private bool showNutrientValues = false;

        private bool showMealCustomNames = false;

        private bool showMealSalesPrices = false;

        /// <summary>
        /// Fallback slot count for a meal label whose MealComponentsCount is 0. It is read from the
        /// application object once, when the control is constructed.
        /// </summary>
        private int MIN_MEALCOMPONENTS_COUNT = ((DorraVexApplication)Application.Current).MIN_MEAL_COMPONENTS_COUNT;

        /// <summary>
        /// ARGB hex strings, parsed by ColorConverter each time a drag enters, leaves or drops. The
        /// drag-over value marks a meal panel that will accept a dropped MealTemplate.
        /// </summary>
        private string MEAL_COMPONENT_DRAG_OVER_COLOR = "#FF34b11b";

        private string MEAL_COMPONENT_NORMAL_COLOR = "#FFf5f5f5";

        public TabItemDishplanMain()
        {
            InitializeComponent();
            ((DorraVexApplication)Application.Current).TabItemDishplanMain = this;
            // No data is loaded here. CurrentWeek only fixes which week the first load will show.
            CurrentWeek = CalendarWeek.GetCalendarWeek2(DateTime.Today);
        }

        /// <summary>
        /// Reloads the master data named by part. A null part or "MealTypes" rebinds the meal type
        /// list; any other value does nothing. The previous index is kept when the new list is
        /// still long enough; otherwise the first entry is selected and its Id stored, so index 3
        /// with two types after the reload becomes index 0. The dish plan itself is not reloaded.
        /// </summary>
        public void refreshMasterData(string part)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            int i = MealTypeComboBox.SelectedIndex;

            if (part == null || part == "MealTypes")
            {
                // Set before initializeMealTypes because rebinding ItemsSource and setting
                // SelectedIndex raise SelectionChanged, and that handler must not prompt or load
                // while the list is rebuilt.
                externalRefreshIsRunning = true;
                initializeMealTypes();

                if (MealTypeComboBox.Items.Count > i)
                {
                    MealTypeComboBox.SelectedIndex = i;
                }
                else
                {
                    MealTypeComboBox.SelectedIndex = 0;
                    CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;
                }
                externalRefreshIsRunning = false;
            }
        }

        /// <summary>
        /// Called from outside the control to start the first load. After a first load has
        /// finished, later calls are ignored. Calls made while the first load is still running are
        /// dropped by loadDishplanAsync, because the header is deactivated at once.
        /// </summary>
        public void loadDataBySuperordinateInitEvent()
        {        
            if (!initializationLoadDone)
            {
                initializeDishplan();
            }
        }

        /// <summary>
        /// Shows the two export buttons unconditionally; nothing is checked here.
        /// </summary>
        private void RealizePermissionDependencies()
        {
            WordExportCalendarWeekButton.Visibility = Visibility.Visible;
            ExcelExportCalendarWeekButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rebinds MealTypeComboBox to every MealType from the meal master data manager, showing
        /// Name and using Id as the value. A default is chosen only when types exist and the
        /// previous index was 0 or -1; with a higher index the caller sets the selection. When
        /// called from UserControl_Loaded, layoutCompleted is still false, so the SelectionChanged
        /// raised here starts no load.
        /// </summary>
        private void initializeMealTypes()
        {
            int i = MealTypeComboBox.SelectedIndex;
            ICollection<MealType> mealTypes = ((DorraVexApplication)Application.Current).PersistenceManager.GetMealMasterDataManager().GetAllMealTypes();
            MealTypeComboBox.ItemsSource = mealTypes;
            MealTypeComboBox.DisplayMemberPath = "Name";
            MealTypeComboBox.SelectedValuePath = "Id";

            if (mealTypes.Count > 0 && i <= 0)
            {
                MealTypeComboBox.SelectedIndex = 0;
                CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;
            }
        }

        /// <summary>
        /// Only starts the asynchronous load; whether it runs depends on the idle flag that
        /// loadDishplanAsync checks.
        /// </summary>
        private void initializeDishplan()
        {
            loadDishplanAsync();
        }

        /// <summary>
        /// The body runs only on the first Loaded event. DishplanDays is created before any worker
        /// can fill it. The meal types are loaded before layoutCompleted becomes true, so the
        /// selection change this causes is ignored.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!layoutCompleted)
            {
                RealizePermissionDependencies();
                DishplanDays = new SafeObservable<DishplanDay>();
                DishplanDaysList.ItemsSource = DishplanDays;
                initializeMealTypes();
                layoutCompleted = true;
            }
        }

        /// <summary>
        /// Puts the caret of a search box back at the start when the box loses focus, so a long
        /// dish name shows its beginning. The type test is exact, so other boxes, subclasses
        /// included, are left alone.
        /// </summary>
        private void DishplanMealComponentNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (layoutCompleted)
            {
                if (sender.GetType() == typeof(UIControls.SearchTextBox))
                {
                    ((UIControls.SearchTextBox)sender).CaretIndex = 0;
                }
            }
        }

        /// <summary>
        /// When a portion count box loses focus, the meal's prices are recalculated. An edit in the
        /// meal's first slot is also copied to the other slots when they all agree. Search boxes
        /// only get their caret reset and leave here.
        /// </summary>
        private void DishplanMealComponentCountTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (layoutCompleted)
            {
                if (sender.GetType() == typeof(UIControls.SearchTextBox))
                {
                    ((UIControls.SearchTextBox)sender).CaretIndex = 0;
                    return;
                }

                // The slot is the DataContext of the TextBox that raised the event.
                DishplanMealComponent dpmc = ((DishplanMealComponent)((TextBox)e.Source).DataContext);

                if (dpmc != null && dpmc.Parent != null)
                {
                    dpmc.Parent.updatePrices();

                    // Propagation applies only when the edited slot carries the same
                    // DishCalculationId as the meal's first slot.
                    if (dpmc.Parent.DishplanMealComponents.Count > 0 && dpmc.Parent.DishplanMealComponents.ElementAt(0).DishCalculationId == dpmc.DishCalculationId)
                    {
                        // Finds which count the box holds by comparing its text with each count.
                        // When both counts have the same value, both flags are true and both
                        // counts are propagated.
                        bool pc1Changed = ((TextBox)sender).Text == dpmc.PortionSize1Count.ToString();
                        bool pc2Changed = ((TextBox)sender).Text == dpmc.PortionSize2Count.ToString();

                        // Checks whether slots 1 to n-1 share one count for each portion size.
                        // From index 2 on, each slot is compared with the one before; a zero count
                        // is not compared but still becomes the value the next slot is checked
                        // against. Example for size 1: [12, 8, 8, 0] counts as the same, so slots
                        // 1 to 3 get 12. [12, 8, 0, 9] does not, because 9 is compared with 0.
                        bool pc1IsSame = true;
                        bool pc2IsSame = true;
                        int pc1Prev = -1;
                        int pc2Prev = -1;
                        for (int i = 1; i < dpmc.Parent.DishplanMealComponents.Count; i++)
                        {
                            DishplanMealComponent current = dpmc.Parent.DishplanMealComponents.ElementAt(i);

                            if (i > 1)
                            {
                                if (current.PortionSize1Count != 0 && current.PortionSize1Count != pc1Prev)
                                {
                                    pc1IsSame = false;
                                }

                                if (current.PortionSize2Count != 0 && current.PortionSize2Count != pc2Prev)
                                {
                                    pc2IsSame = false;
                                }
                            }

                            pc1Prev = current.PortionSize1Count;
                            pc2Prev = current.PortionSize2Count;
                        }

                        // Overwrites slots 1 to n-1, empty slots included, with the first slot's
                        // new count. This is done separately for each portion size whose two flags
                        // both hold.
                        for (int i = 1; i < dpmc.Parent.DishplanMealComponents.Count; i++)
                        {
                            DishplanMealComponent current = dpmc.Parent.DishplanMealComponents.ElementAt(i);
                            if (pc1Changed && pc1IsSame)
                            {
                                current.PortionSize1Count = dpmc.PortionSize1Count;
                            }
                            if (pc2Changed && pc2IsSame)
                            {
                                current.PortionSize2Count = dpmc.PortionSize2Count;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the whole count when the box gains focus with text, so typing replaces the
        /// number. Marking the event handled stops it from being handled further up the tree.
        /// </summary>
        private void DishplanMealComponentCountTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = ((TextBox)sender);
            if (textBox.Text != null && textBox.Text.Length > 0)
            {
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only a MealTemplate payload is accepted, and it highlights the panel. Any other data
        /// sets the effect to None, so the cursor shows that a drop is refused.
        /// </summary>
        private void MealStackPanel_DragEnter(object sender, DragEventArgs e)
        {
            if (((MealTemplate)e.Data.GetData(typeof(MealTemplate))) != null)
            {
                ((StackPanel)sender).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(MEAL_COMPONENT_DRAG_OVER_COLOR)); ;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// DragOver is raised repeatedly during a drag, so the refusal of data that is not a
        /// MealTemplate is set again on every call.
        /// </summary>
        private void StackPanel_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(MealTemplate)) == null)
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Restores the normal background when the drag leaves the panel without dropping.
        /// </summary>
        private void MealStackPanel_DragLeave(object sender, DragEventArgs e)
        {
            ((StackPanel)sender).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(MEAL_COMPONENT_NORMAL_COLOR)); ;
        }

        /// <summary>
        /// Fills a meal from a dropped meal template. The target DishplanMeal is the DataContext of
        /// the DishplanMealComponentList found inside the panel. The template is read again by Id
        /// from the persistence manager, so its current components are used; if it no longer
        /// exists, nothing changes.
        /// </summary>
        private void MealStackPanel_Drop(object sender, DragEventArgs e)
        {
            StackPanel stackPanel = (StackPanel)sender;
            stackPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(MEAL_COMPONENT_NORMAL_COLOR));

            MealTemplate data = (MealTemplate)e.Data.GetData(typeof(MealTemplate));
            if (data != null)
            {
                DishplanMeal dishplanMeal = (DishplanMeal)((ListView)stackPanel.FindName("DishplanMealComponentList")).DataContext;
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                data = (MealTemplate)pm.Get(typeof(MealTemplate), data.Id);

                if (data != null)
                {
                    // The template's name replaces the meal's custom name, even while custom names
                    // are hidden.
                    dishplanMeal.MealCustomName = data.Name;

                    // Slots are filled by position. Slot i gets the DishCalculation with the Id of
                    // the template's i-th entry, slots beyond the template are cleared, and
                    // template entries beyond the slot count are dropped. Example: four slots and
                    // a two-entry template fill slots 0 and 1 and clear slots 2 and 3. Each update
                    // or clear sets MustBeSaved.
                    for (int i = 0; i < dishplanMeal.DishplanMealComponents.Count; i++)
                    {
                        DishplanMealComponent emptyDishplanMealComponent = dishplanMeal.DishplanMealComponents.ElementAt(i);
                        if (i < data.MealTemplateComponentsList.Count)
                        {
                            DishCalculation dishCalculation = (DishCalculation)pm.Get(typeof(DishCalculation), data.MealTemplateComponentsList.ElementAt(i).Id);
                            updateDishplanMealComponent(emptyDishplanMealComponent, dishCalculation);
                        }
                        else
                        {
                            clearDishplanMealComponent(emptyDishplanMealComponent);
                        }

                        emptyDishplanMealComponent.NotifyPropertyChanged("MealComponentName"); /* trigger rule check color */
                    }
                }
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only a change in a focused box counts as a user edit, so text written by bindings during
        /// a load leaves MustBeSaved untouched. The first such edit enables SaveButton; later edits
        /// skip the work.
        /// </summary>
        private void DataTextField_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (((TextBox)sender).IsFocused && !MustBeSaved)
            {
                MustBeSaved = true;
                SaveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// A new meal type reloads the week. Nothing happens before setup, while refreshMasterData
        /// rebinds the list, or when the selection becomes empty. With unsaved edits the user is
        /// asked first, and answering No returns without loading.
        /// </summary>
        private void MealTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (layoutCompleted && !externalRefreshIsRunning && MealTypeComboBox.SelectedIndex > -1)
            {
                if (MustBeSaved)
                {
                    if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Sollen diese Änderungen verworfen werden?", "Änderungen verwerfen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    MealTypeComboBox.SelectedItem = CurrentMealTypeId;
                }

                // The Id is taken from the combo box selection; the load worker reads it when it
                // runs.
                CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;

                loadDishplanAsync();
            }
        }

        /// <summary>
        /// Steps one week back. The target Monday comes from getInitialDishplanDate, and
        /// CurrentWeek is derived again from that date, so the new year and week come from the date
        /// and not from the arithmetic. From week 1, asking for week 0 gives the Monday seven days
        /// before week 1, in the previous year.
        /// </summary>
        private void WeekBackwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Sollen diese Änderungen verworfen werden?", "Änderungen verwerfen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            DateTime initialDate = getInitialDishplanDate(CurrentWeek.Week - 1, CurrentWeek.Year);
            CurrentWeek = CalendarWeek.GetCalendarWeek2(initialDate);

            loadDishplanAsync();
        }

        /// <summary>
        /// Steps one week forward. A week number past the year's last week lands on a Monday in the
        /// next year, and the week is derived from that date.
        /// </summary>
        private void WeekForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Sollen diese Änderungen verworfen werden?", "Vorgang bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            DateTime initialDate = getInitialDishplanDate(CurrentWeek.Week + 1, CurrentWeek.Year);
            CurrentWeek = CalendarWeek.GetCalendarWeek2(initialDate);

            loadDishplanAsync();
        }

        /// <summary>
        /// Opens the week selection dialog modally. loadCalendarWeek, this control's
        /// ICalendarWeekLoader method, closes that dialog once a week is chosen.
        /// </summary>
        private void LoadCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            showLoadCalendarWeekPopup();
        }

        /// <summary>
        /// Only the flag changes. Meals already shown keep their nutrient visibility until the next
        /// load or the next dish assignment.
        /// </summary>
        private void ShowNutrientValuesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            showNutrientValues = true;
        }

        private void ShowNutrientValuesCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            showNutrientValues = false;
        }

        /// <summary>
        /// Only the flag changes. Custom name visibility is set only when createDishPlanDataContext
        /// builds the meals, so it shows after the next load.
        /// </summary>
        private void ShowMealCustomNamesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            showMealCustomNames = true;
        }

        private void ShowMealCustomNamesCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            showMealCustomNames = false;
        }

        /// <summary>
        /// Only the flag changes. Sales price visibility is set only when createDishPlanDataContext
        /// builds the meals, so it shows after the next load.
        /// </summary>
        private void ShowMealSalesPricesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            showMealSalesPrices = true;
        }

        private void ShowMealSalesPricesCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            showMealSalesPrices = false;
        }

        /// <summary>
        /// Starts the save on a worker after the header is disabled and the loading panel is shown.
        /// No RunWorkerCompleted handler is attached, because the DoWork method catches every
        /// exception and posts the outcome to the dispatcher itself.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            deactivateHeaderControls();
            showLoadingPopup();

            BackgroundWorker background = new BackgroundWorker();
            background.DoWork += new DoWorkEventHandler(SaveDishplanByBackgroundWorker_DoWork);
            background.RunWorkerAsync();
        }

        /// <summary>
        /// Exceptions from the save are swallowed here. saveOk then stays false, and the failure is
        /// reported by the dispatcher callback instead of through the worker's error result.
        /// </summary>
        private void SaveDishplanByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);

            bool saveOk = false;
            try
            {
                saveOk = SaveDisplanAction();
            }
            catch (Exception)
            {
            }

            // Runs on the UI thread. MustBeSaved is cleared before activateHeaderControls because
            // that method sets SaveButton from MustBeSaved. After a failure the flag stays set, so
            // Save stays enabled and the edits stay on screen.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                databaseConnectionAvailable = true;
                if (saveOk)
                {
                    MustBeSaved = false;
                    hideLoadingPopup();
                    activateHeaderControls();
                }
                else
                {
                    hideLoadingPopup();
                    activateHeaderControls();
                    MessageBox.Show("Beim Speichern ist ein Fehler aufgetreten.\r\nBitte laden Sie den Speiseplan neu.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }));
        }

        /// <summary>
        /// Writes every meal of the displayed grid in one transaction and returns true only after
        /// the commit. On any error it rolls the transaction back, clears the persistence manager
        /// and passes the exception on. For each day and meal label, the stored Meal for that date
        /// and label is loaded or created, its old components are deleted, and its name and prices
        /// are overwritten from the grid.
        /// </summary>
        private bool SaveDisplanAction()
        {
            bool saveOk = false;
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            pm.BeginTransaction();
            try
            {
                foreach (DishplanDay day in DishplanDays)
                {
                    foreach (DishplanMeal meal in day.DishplanMeals)
                    {
                        MealLabel mealLabel = (MealLabel)pm.Get(typeof(MealLabel), meal.MealLabelId);

                        //erstmal aus der Datenbank das korrespondierende Meal oder ein neues anlegen
                        bool mealExists = false;
                        Meal newMeal = pm.GetMealMasterDataManager().GetMealByDay(day.Date, mealLabel);
                        if (newMeal == null)
                        {
                            newMeal = new Meal();
                        }
                        else
                        {
                            mealExists = true;
                            // Old components are deleted one at a time, with a flush after each.
                            // The new ones are built afterwards from the grid, so saving a stored
                            // meal replaces its components and does not merge them.
                            if (newMeal.MealComponentsList != null && newMeal.MealComponentsList.Count > 0)
                            {
                                foreach (MealComponent oldMc in newMeal.MealComponentsList)
                                {
                                    pm.Delete(oldMc);
                                    pm.Flush();
                                }
                            }
                        }

                        //und dann alle ganz einfachen Eigenschaften direkt sichern:
                        newMeal.Date = day.Date;
                        newMeal.MealLabel = mealLabel;
                        newMeal.MealCustomName = meal.MealCustomName;
                        newMeal.SalesPricePG1PortionSize1 = meal.MealPG1PortionSize1Price;
                        newMeal.SalesPricePG1PortionSize2 = meal.MealPG1PortionSize2Price;
                        newMeal.SalesPricePG2PortionSize1 = meal.MealPG2PortionSize1Price;
                        newMeal.SalesPricePG2PortionSize2 = meal.MealPG2PortionSize2Price;
                        // Replaced by a fresh list, which is filled below only with the components
                        // saved in this pass.
                        newMeal.MealComponentsList = new List<MealComponent>();

                        // The meal is kept only if it still has regular components after
                        // cleanUpMealComponents. It is then saved and flushed first so the
                        // components can reference it. Each slot with a non-zero DishCalculationId
                        // becomes a MealComponent and empty slots are skipped, so slots with ids
                        // 5, 0 and 7 produce two components.
                        meal.cleanUpMealComponents();
                        if (meal.hasRegularMealComponents())
                        {
                            pm.SaveOrUpdate(newMeal);
                            pm.Flush();

                            foreach (DishplanMealComponent mc in meal.DishplanMealComponents)
                            {
                                if (mc.DishCalculationId != 0)
                                {
                                    MealComponent component = new MealComponent();
                                    component.Meal = newMeal;
                                    component.PortionSize1Count = mc.PortionSize1Count;
                                    component.PortionSize2Count = mc.PortionSize2Count;
                                    component.DishCalculation = (DishCalculation)pm.Get(typeof(DishCalculation), mc.DishCalculationId);
                                    pm.Save(component);
                                    newMeal.MealComponentsList.Add(component);
                                }
                            }
                            pm.Update(newMeal);
                        }
                        else if (mealExists)
                        {
                            // A meal left without dishes is deleted if it was stored before; a new
                            // empty meal is never written.
                            pm.GetMealMasterDataManager().DeleteMeal(newMeal, pm);
                        }
                    }
                }
                pm.CommitTransaction();
                pm.Clear();
                saveOk = true;
            }
            catch(Exception e)
            {
                pm.RollbackTransaction();
                pm.Clear();
                throw e;
            }

            return saveOk;
        }

        /// <summary>
        /// The library windows open modeless with Show, so the dish plan stays usable while they
        /// are open. Each click creates a new window.
        /// </summary>
        private void ShowDishLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            showDishLibraryPopup();
        }

        private void ShowMealLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            showMealLibraryPopup();
        }

        /// <summary>
        /// The overview dialog reads stored data only, so unsaved edits bring up a warning first.
        /// OK opens the dialog anyway and Cancel does nothing.
        /// </summary>
        private void ShowCalendarWeekOverviewButton_Click(object sender, RoutedEventArgs e)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Die zu öffnende Ansicht wird nur gespeicherte Daten berücksichtigen.", "Speichern erforderlich", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            showDishplanCalendarWeekOverviewPopup();
        }

        /// <summary>
        /// Records only the week and meal type. The data is read from the database at paste time,
        /// so unsaved edits of this week are not part of the copy. The copy button is disabled
        /// because the copied week now equals the current one, and the label shows the meal type
        /// name, the week and the year.
        /// </summary>
        private void CopyCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            CopiedCalendarWeek = new CalendarWeek(CurrentWeek.Year, CurrentWeek.Week);
            CopiedMealTypeId = CurrentMealTypeId;
            CopyCalendarWeekButton.IsEnabled = false;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            pm.GetMealMasterDataManager();
            MealType mealType = (MealType)pm.Get(typeof(MealType), CurrentMealTypeId);

            CurrentCalendarWeekToPasteText.Text = mealType.Name + "\nKW " + CopiedCalendarWeek.Week.ToString() + " - " + CopiedCalendarWeek.Year.ToString();
        }

        /// <summary>
        /// Pastes only when the control is idle and something has been copied. The completion
        /// handler only reports errors; the paste worker posts its own success step to the
        /// dispatcher.
        /// </summary>
        private void PasteCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            if (databaseConnectionAvailable && CopiedCalendarWeek != null && CopiedMealTypeId != 0)
            {
                deactivateHeaderControls();
                showLoadingPopup();

                BackgroundWorker background = new BackgroundWorker();
                background.DoWork += new DoWorkEventHandler(SetCopiedDishplanByBackgroundWorker_DoWork);
                background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadingBackgroundWorker_RunWorkerCompleted);
                background.RunWorkerAsync();
            }
        }

        /// <summary>
        /// After confirmation, a worker deletes the stored meals of the week and commits at once,
        /// not at the next Save.
        /// </summary>
        private void DeleteCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Soll der aktuelle Speiseplan wirklich aus der Datenbank gelöscht werden? Dieser Vorgang kann nicht rückgängig gemacht werden!", "Löschen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (databaseConnectionAvailable)
                {
                    deactivateHeaderControls();
                    showLoadingPopup();

                    BackgroundWorker background = new BackgroundWorker();
                    background.DoWork += new DoWorkEventHandler(DeleteDishplanByBackgroundWorker_DoWork);
                    background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadingBackgroundWorker_RunWorkerCompleted);
                    background.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// The print dialog uses stored data only, so unsaved edits bring up the same warning as
        /// the overview.
        /// </summary>
        private void PrintCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Die Druckansicht wird nur gespeicherte Daten berücksichtigen.", "Speichern erforderlich", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            showDishplanPrintPopup();
        }

        /// <summary>
        /// Only this button is disabled during the export, and the rest of the header stays usable.
        /// The completion handler enables the button again and shows any error the worker raised.
        /// </summary>
        private void WordExportCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            WordExportCalendarWeekButton.IsEnabled = false;
            BackgroundWorker background = new BackgroundWorker();
            background.DoWork += new DoWorkEventHandler(WordExportCalendarWeekButton_DoWork);
            background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WordExportCalendarWeekButton_RunWorkerCompleted);
            background.RunWorkerAsync();
        }

        private void WordExportCalendarWeekButton_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!WordExportCalendarWeekButton.IsEnabled)
            {
                WordExportCalendarWeekButton.IsEnabled = true;
            }
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on the worker thread, so the unsaved-changes warning and the checkWord test happen
        /// there; Cancel ends the export without an error. The export is built on the persistence
        /// manager with the current week, meal type and nutrient flag.
        /// </summary>
        private void WordExportCalendarWeekButton_DoWork(object sender, DoWorkEventArgs e)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Die Word-Ansicht wird nur gespeicherte Daten berücksichtigen.", "Speichern erforderlich", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            if (MSOfficeHelper.checkWord())
            {
                DishplanWordExport dwe = new DishplanWordExport(((DorraVexApplication)Application.Current).PersistenceManager, CurrentWeek.Year, CurrentWeek.Week, CurrentMealTypeId, showNutrientValues);
                dwe.exportDishplan();
            }
            else
            {
                MessageBox.Show("Ihr System unterstützt diese Funktion nicht\r\nMicrosoft Word 2007 oder neuer muß installiert sein.", "Microsoft Word Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on the UI thread. After the warning and the checkExcel test it opens a modal export
        /// dialog set up with the week, the meal type and the nutrient flag.
        /// </summary>
        private void ExcelExportCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Die Excel-Ansicht wird nur gespeicherte Daten berücksichtigen.", "Speichern erforderlich", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            if (MSOfficeHelper.checkExcel())
            {
                showDishplanExportPopup();
            }
            else
            {
                MessageBox.Show("Ihr System unterstützt diese Funktion nicht\r\nMicrosoft Excel 2007 oder neuer muß installiert sein.", "Microsoft Excel Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void showDishplanExportPopup()
        {
            DishplanExportPopupWindow = new DishplanExportPopupWindow(((DorraVexApplication)Application.Current).PersistenceManager);
            DishplanExportPopupWindow.Owner = Application.Current.MainWindow;
            DishplanExportPopupWindow.setCurrentCalendarWeek(CurrentWeek.Year, CurrentWeek.Week);
            DishplanExportPopupWindow.setCurrentMealTypeId(CurrentMealTypeId);
            DishplanExportPopupWindow.setShowNutrientValues(showNutrientValues);
            DishplanExportPopupWindow.ShowDialog();
        }

        /// <summary>
        /// Reloads the week from the database, dropping unsaved edits once the user agrees.
        /// </summary>
        private void RefreshCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen vorgenommen, die noch nicht gespeichert sind. Sollen diese Änderungen verworfen werden?", "Vorgang bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }
            loadDishplanAsync();
        }

        /// <summary>
        /// A right click on an empty search box pastes the clipboard text into it; a box that
        /// already has text is left unchanged.
        /// </summary>
        private void SearchTextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            UIControls.SearchTextBox textBox = (UIControls.SearchTextBox)sender;
            if (textBox.Text.Length == 0 && Clipboard.ContainsData(DataFormats.Text))
            {
                textBox.Text = Clipboard.GetData(DataFormats.Text) as string;
            }
        }

        private void DishplanMealComponentCountTextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The single entry point for reloading. It does nothing while another worker runs, so the
        /// request is lost rather than queued. The load worker's dispatcher callback finishes a
        /// successful load; the completion handler only deals with errors.
        /// </summary>
        private void loadDishplanAsync()
        {
            if (databaseConnectionAvailable)
            {
                deactivateHeaderControls();
                showLoadingPopup();

                BackgroundWorker background = new BackgroundWorker();
                background.DoWork += new DoWorkEventHandler(SetDishplanByBackgroundWorker_DoWork);
                background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadingBackgroundWorker_RunWorkerCompleted);
                background.RunWorkerAsync();
            }
        }

        /// <summary>
        /// A failed load, paste or delete leaves no dispatcher call behind, so the header is
        /// released and the error reported here.
        /// </summary>
        private void LoadingBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                hideLoadingPopup();
                activateHeaderControls();
                MessageBox.Show(e.Error.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Called with the week chosen in the load dialog. Answering No to the discard prompt
        /// leaves the dialog open. Otherwise the week is normalised through its Monday, the dialog
        /// is closed and the week is loaded. Expects CalendarWeekLoadPopupWindow to have been
        /// opened by showLoadCalendarWeekPopup.
        /// </summary>
        public void loadCalendarWeek(int year, int week)
        {
            if (MustBeSaved)
            {
                if (MessageBox.Show("Sie haben Änderungen im aktuell angezeigten Speiseplan vorgenommen, die noch nicht gespeichert sind. Sollen diese Änderungen verworfen werden?", "Verwerfen bestätigen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            DateTime initialDate = getInitialDishplanDate(week, year);
            CurrentWeek = CalendarWeek.GetCalendarWeek2(initialDate);
            CalendarWeekLoadPopupWindow.Close();
            loadDishplanAsync();
        }

        /// <summary>
        /// The load worker. It reads CurrentMealTypeId and CurrentWeek as they are when it runs and
        /// fetches the meal type's labels and the stored meals from the week's Monday to Sunday
        /// (startDate plus six days). It builds the new day list in a separate list before swapping
        /// it into DishplanDays.
        /// </summary>
        private void SetDishplanByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!initializationLoadDone)
            {
                Thread.Sleep(300);
            }
            else
            {
                Thread.Sleep(100);
            }

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            MealMasterDataManager mmdm = pm.GetMealMasterDataManager();

            MealType mealType = (MealType)pm.Get(typeof(MealType), CurrentMealTypeId);

            ICollection<MealLabel> mealLabels = mmdm.GetAllMealLabels(mealType);

            DateTime startDate = getInitialDishplanDate(CurrentWeek.Week, CurrentWeek.Year);
            DateTime endDate = startDate.AddDays(6);
            ICollection<Meal> meals = pm.GetMealMasterDataManager().GetMealsByTimespan(startDate, endDate, mealType);

            List<DishplanDay> DishplanDaysListToWorkWith = new List<DishplanDay>();
            createDishPlanDataContext(CurrentWeek, mealLabels, meals, DishplanDaysListToWorkWith, mealType);

            // DishplanDays is emptied by removing the first item as many times as it had items,
            // then refilled item by item from the worker thread. The bound list therefore sees
            // single removals and additions.
            int size = DishplanDays.Count;
            for (int i = 0; i < size; i++)
            {
                DishplanDays.RemoveAt(0);
            }
            foreach (DishplanDay d in DishplanDaysListToWorkWith)
            {
                DishplanDays.Add(d);
            }

            // Runs on the UI thread after the swap. activateHeaderControls comes last, so the
            // copy, paste and delete states are computed from the new days with MustBeSaved
            // already cleared. The first finished load also sets initializationLoadDone.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MustBeSaved = false;
                hideLoadingPopup();
                resizeDishplanGridView();
                if (!initializationLoadDone)
                {
                    Thread.Sleep(2000);
                    initializationLoadDone = true;
                }
                activateHeaderControls();
            }));
        }

        /// <summary>
        /// The paste worker. Labels and grid dates come from the current meal type and CurrentWeek,
        /// but the meals come from the copied week and the copied meal type.
        /// createDishPlanDataContext matches them by weekday and label position, so the copied
        /// Tuesday's second meal lands on the current Tuesday's second meal.
        /// </summary>
        private void SetCopiedDishplanByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            MealMasterDataManager mmdm = pm.GetMealMasterDataManager();

            MealType mealType = (MealType)pm.Get(typeof(MealType), CurrentMealTypeId);
            MealType copiedMealType = (MealType)pm.Get(typeof(MealType), CopiedMealTypeId); //may or may not be the same than CurrentMealType, because users may switch while loadingPopup is shown

            ICollection<MealLabel> mealLabels = mmdm.GetAllMealLabels(mealType);

            DateTime startDate = getInitialDishplanDate(CopiedCalendarWeek.Week, CopiedCalendarWeek.Year);
            DateTime endDate = startDate.AddDays(6);
            ICollection<Meal> meals = pm.GetMealMasterDataManager().GetMealsByTimespan(startDate, endDate, copiedMealType);

            List<DishplanDay> DishplanDaysListToWorkWith = new List<DishplanDay>();
            createDishPlanDataContext(CurrentWeek, mealLabels, meals, DishplanDaysListToWorkWith, mealType);

            int size = DishplanDays.Count;
            for (int i = 0; i < size; i++)
            {
                DishplanDays.RemoveAt(0);
            }
            foreach (DishplanDay d in DishplanDaysListToWorkWith)
            {
                DishplanDays.Add(d);
            }

            // The pasted grid exists only on screen, so MustBeSaved is set and the user must save
            // to store it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MustBeSaved = true;
                hideLoadingPopup();
                activateHeaderControls();
                resizeDishplanGridView();
            }));
        }

        /// <summary>
        /// The delete worker. It deletes the stored meals of the current week and meal type, then
        /// reads the week again and rebuilds the grid from what is left.
        /// </summary>
        private void DeleteDishplanByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            MealMasterDataManager mmdm = pm.GetMealMasterDataManager();

            MealType mealType = (MealType)pm.Get(typeof(MealType), CurrentMealTypeId);

            ICollection<MealLabel> mealLabels = mmdm.GetAllMealLabels(mealType);

            DateTime startDate = getInitialDishplanDate(CurrentWeek.Week, CurrentWeek.Year);
            DateTime endDate = startDate.AddDays(6);
            ICollection<Meal> meals = pm.GetMealMasterDataManager().GetMealsByTimespan(startDate, endDate, mealType);

            // Every component is deleted and flushed before its meal, so no component is left
            // pointing at a deleted meal. On an error the transaction is rolled back, as in the
            // save, and the completion handler reports it.
            pm.BeginTransaction();
            try
            {
                int anzahl = meals.Count;
                for (int i = 0; i < anzahl; i++)
                {
                    Meal m = meals.ElementAt(i);

                    if (m.MealComponentsList != null)
                    {
                        int anzahlMCs = m.MealComponentsList.Count;
                        for (int j = 0; j < anzahlMCs; j++)
                        {
                            pm.Delete(m.MealComponentsList.ElementAt(j));
                            pm.Flush();
                        }
                    }
                    pm.Delete(m);
                    pm.Flush();
                }
                pm.CommitTransaction();
            }
            catch (Exception)
            {
                pm.RollbackTransaction();
                throw;
            }
            // Queried again after the commit, so the rebuilt grid reflects the database and not
            // the deleted objects.
            meals = pm.GetMealMasterDataManager().GetMealsByTimespan(startDate, endDate, mealType);
            List<DishplanDay> DishplanDaysListToWorkWith = new List<DishplanDay>();
            createDishPlanDataContext(CurrentWeek, mealLabels, meals, DishplanDaysListToWorkWith, mealType);

            int size = DishplanDays.Count;
            for (int i = 0; i < size; i++)
            {
                DishplanDays.RemoveAt(0);
            }
            foreach (DishplanDay d in DishplanDaysListToWorkWith)
            {
                DishplanDays.Add(d);
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                MustBeSaved = false;
                hideLoadingPopup();
                activateHeaderControls();
                resizeDishplanGridView();
            }));
        }

        /// <summary>
        /// Builds the day list for a week from labels and stored meals. Starting at the week's
        /// Monday, it visits seven dates and keeps a date only when the first two letters of its
        /// DayOfWeek enum name occur in mealType.WeekDaysCode. With a code holding only "Mo", "We"
        /// and "Fr", three days are built. Each kept day gets one DishplanMeal per label, in label
        /// order. Because this runs on worker threads, the header text boxes are updated through
        /// the dispatcher at the end.
        /// </summary>
        private void createDishPlanDataContext(CalendarWeek week, ICollection<MealLabel> mealLabels, ICollection<Meal> mealListFromDB, List<DishplanDay> DishPlanDaysListToWorkWith, MealType mealType)
        {
            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

            DateTime startDate = getInitialDishplanDate(week.Week, week.Year);
            DateTime currentDate = getInitialDishplanDate(week.Week, week.Year);
            DishplanDay currentDishplanDay;

            //Fill the DishplanDayList
            for (int i = 1; i < 8; i++)
            {
                // Skipped dates still advance currentDate except on the seventh pass. currentDate
                // therefore ends on the Sunday either way, and the header's until-date is always
                // the Monday plus six days.
                if (mealType.WeekDaysCode.IndexOf(currentDate.DayOfWeek.ToString().Substring(0, 2)) == -1)
                {
                    if(i < 7)
                    currentDate = currentDate.AddDays(1);
                    continue;
                }

                currentDishplanDay = new DishplanDay();
                currentDishplanDay.DayName = currentDate.ToString("dddd, dd. MMMM");
                currentDishplanDay.Date = currentDate;
                currentDishplanDay.MealTypeId = mealType.Id;

                //Iterate over all mealLabels and create various DishplanMeal for each mealLabel 
                foreach (MealLabel mealLabel in mealLabels)
                {
                    Meal foundMeal = null;

                    //Inspect, if mealListFromDb contains a Meal that fits the mealLabel and date
                    foreach (Meal meal in mealListFromDB)
                    {
                        if (currentDishplanDay.Date.DayOfWeek == meal.Date.DayOfWeek && getMealLabelPositionInDishplan(meal.MealLabel) == getMealLabelPositionInDishplan(mealLabel))
                        {
                            foundMeal = meal;
                            break;
                        }
                    }
                    if (foundMeal != null)
                    {
                        // The match is removed from the caller's collection, so each stored meal
                        // fills at most one DishplanMeal and later searches get shorter.
                        mealListFromDB.Remove(foundMeal);
                    }
                    
                    //a dishplanMeal (always) represents a mealLabel
                    DishplanMeal dishplanMeal = new DishplanMeal();
                    dishplanMeal.MealName = mealLabel.Name;
                    dishplanMeal.Parent = currentDishplanDay;
                    dishplanMeal.MealLabelId = mealLabel.Id;
                    dishplanMeal.DefaultCountPortionSize1 = mealLabel.DefaultCountPortionSize1;
                    dishplanMeal.DefaultCountPortionSize2 = mealLabel.DefaultCountPortionSize2;

                    //if there is a Meal for the currentDay and a mealLabel, however the meal may not have the number of needed mealComponents
                    if (foundMeal != null)
                    {
                        dishplanMeal.MealCustomName = foundMeal.MealCustomName;
                        dishplanMeal.MealPG1PortionSize1Price = foundMeal.SalesPricePG1PortionSize1;
                        dishplanMeal.MealPG1PortionSize2Price = foundMeal.SalesPricePG1PortionSize2;
                        dishplanMeal.MealPG2PortionSize1Price = foundMeal.SalesPricePG2PortionSize1;
                        dishplanMeal.MealPG2PortionSize2Price = foundMeal.SalesPricePG2PortionSize2;
                    }
                    else
                    {
                        dishplanMeal.MealPG1PortionSize1Price = mealLabel.DefaultSalesPricePG1PortionSize1;
                        dishplanMeal.MealPG1PortionSize2Price = mealLabel.DefaultSalesPricePG1PortionSize2;
                        dishplanMeal.MealPG2PortionSize1Price = mealLabel.DefaultSalesPricePG2PortionSize1;
                        dishplanMeal.MealPG2PortionSize2Price = mealLabel.DefaultSalesPricePG2PortionSize2;
                    }

                    int realComponentsCount = 0;

                    // Stored components come first, in their stored order. For a dish with an
                    // active repetition rule, the date of its last use is queried so the rule
                    // check can set the slot colour.
                    if (foundMeal != null && foundMeal.MealComponentsList != null && foundMeal.MealComponentsList.Count > 0)
                    {
                        //foundMeal with mealComponents, fill DishplanMealComponents
                        foreach (MealComponent mealComponent in foundMeal.MealComponentsList)
                        {
                            DishplanMealComponent dishplanMealComponent = new DishplanMealComponent();
                            dishplanMealComponent.Parent = dishplanMeal;
                            dishplanMealComponent.MealComponentName = mealComponent.DishCalculation.Name;
                            dishplanMealComponent.DishCalculationId = mealComponent.DishCalculation.Id;
                            dishplanMealComponent.PortionSize1Count = mealComponent.PortionSize1Count;
                            dishplanMealComponent.PortionSize2Count = mealComponent.PortionSize2Count;
                            dishplanMealComponent.DishRepetitionRuleIsActive = mealComponent.DishCalculation.RepetitionRuleIsActive == 1;
                            dishplanMealComponent.DishRepetitionWeekCount = mealComponent.DishCalculation.RepetitionRuleWeekCount;

                            if (dishplanMealComponent.DishRepetitionRuleIsActive)
                            {
                                dishplanMealComponent.DishCalculationLastUse = pm.GetMealMasterDataManager().GetLastDateOfDishCalculationUse(currentDishplanDay.Date, mealComponent.DishCalculation, mealLabel.MealType);
                                dishplanMealComponent.CheckDishRepetitionRuleAndSetColor();
                            }

                            dishplanMeal.DishplanMealComponents.Add(dishplanMealComponent);

                            realComponentsCount++;
                        }
                    }

                    // Empty slots fill the meal up to the label's MealComponentsCount, or to
                    // MIN_MEALCOMPONENTS_COUNT when that count is 0. A count of 4 with two stored
                    // components adds two empty slots; five stored components add none, and all
                    // five are shown.
                    int max = mealLabel.MealComponentsCount;
                    if (max == 0)
                    {
                        max = MIN_MEALCOMPONENTS_COUNT;
                    }

                    //All empty comboboxes for the mealComponents until mealLabel.MealComponentCount 
                    for (int j = realComponentsCount; j < max; j++)
                    {
                        DishplanMealComponent dishplanMealComponent = new DishplanMealComponent();
                        dishplanMealComponent.Parent = dishplanMeal;
                        dishplanMealComponent.MealComponentName = "";
                        dishplanMealComponent.DishCalculationId = 0;
                        dishplanMealComponent.PortionSize1Count = 0;
                        dishplanMealComponent.PortionSize1Price = 0;
                        dishplanMealComponent.PortionSize2Count = 0;
                        dishplanMealComponent.PortionSize1Price = 0;
                        dishplanMeal.DishplanMealComponents.Add(dishplanMealComponent);
                    }

                    // Visibility follows the show flags as they stand while this worker runs.
                    // Nutrient values are calculated only when they are shown.
                    if (showMealSalesPrices)
                    {
                        dishplanMeal.MealSalesPricesVisibility = Visibility.Visible;
                    }
                    else
                    {
                        dishplanMeal.MealSalesPricesVisibility = Visibility.Collapsed;
                    }

                    if (showMealCustomNames)
                    {
                        dishplanMeal.MealCustomNameVisibility = Visibility.Visible;
                    }
                    else
                    {
                        dishplanMeal.MealCustomNameVisibility = Visibility.Collapsed;
                    }

                    if (showNutrientValues)
                    {
                        dishplanMeal.NutrientVisibility = Visibility.Visible;
                        dishplanMeal.updateNutrientValues();
                    }
                    else
                    {
                        dishplanMeal.NutrientVisibility = Visibility.Collapsed;
                    }

                    dishplanMeal.updatePrices();

                    currentDishplanDay.DishplanMeals.Add(dishplanMeal);
                }

                DishPlanDaysListToWorkWith.Add(currentDishplanDay);
                if (i < 7)
                    currentDate = currentDate.AddDays(1);
            }

            // The dates use the current culture's short date pattern. Week and year come from the
            // week passed in, which for a paste is CurrentWeek.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                CurrentWeekFromDateTextBox.Text = startDate.ToString("d");
                CurrentWeekUntilDateTextBox.Text = currentDate.ToString("d");
                CalendarWeekTextBox.Text = week.Week.ToString();
                CalendarYearTextBox.Text = week.Year.ToString();
            }));
        }

        /// <summary>
        /// Assigns a dish to a slot and updates the rest of the meal. The repetition check uses the
        /// day's date and meal type id, reached through Parent.Parent, so the slot must belong to a
        /// meal inside a DishplanDay.
        /// </summary>
        private void updateDishplanMealComponent(DishplanMealComponent tempDishplanMealComponent, DishCalculation newDishCalculation)
        {
            tempDishplanMealComponent.DishCalculationId = newDishCalculation.Id;
            tempDishplanMealComponent.MealComponentName = newDishCalculation.Name;
            tempDishplanMealComponent.DishRepetitionRuleIsActive = newDishCalculation.RepetitionRuleIsActive == 1;
            tempDishplanMealComponent.DishRepetitionWeekCount = newDishCalculation.RepetitionRuleWeekCount;

            if (tempDishplanMealComponent.DishRepetitionRuleIsActive)
            {
                PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
                tempDishplanMealComponent.DishCalculationLastUse = pm.GetMealMasterDataManager().GetLastDateOfDishCalculationUse(tempDishplanMealComponent.Parent.Parent.Date, newDishCalculation, tempDishplanMealComponent.Parent.Parent.MealTypeId);
                tempDishplanMealComponent.CheckDishRepetitionRuleAndSetColor();
            }

            // vorbelegung Portionsmengen
            if (tempDishplanMealComponent.PortionSize1Count == 0 && tempDishplanMealComponent.PortionSize2Count == 0)
            {
                tempDishplanMealComponent.PortionSize1Count = tempDishplanMealComponent.Parent.DefaultCountPortionSize1;
                tempDishplanMealComponent.PortionSize2Count = tempDishplanMealComponent.Parent.DefaultCountPortionSize2;
            }
                        
            if (showNutrientValues)
            {
                tempDishplanMealComponent.Parent.NutrientVisibility = Visibility.Visible;
                tempDishplanMealComponent.Parent.updateNutrientValues();
            }
            else
            {
                tempDishplanMealComponent.Parent.NutrientVisibility = Visibility.Collapsed;
            }

            // Prices are recalculated after the counts are settled, and the first change enables
            // SaveButton.
            tempDishplanMealComponent.Parent.updatePrices();

            if (!MustBeSaved)
            {
                MustBeSaved = true;
                SaveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Removes the dish from a slot and resets its repetition data and colour, but keeps the
        /// portion counts. The meal's prices and nutrient values are recomputed whether or not
        /// nutrients are shown, and the edit marks the plan unsaved.
        /// </summary>
        private void clearDishplanMealComponent(DishplanMealComponent tempDishplanMealComponent)
        {
            tempDishplanMealComponent.DishCalculationId = 0;
            tempDishplanMealComponent.MealComponentName = "";
            tempDishplanMealComponent.DishCalculationLastUse = DateTime.MinValue;
            tempDishplanMealComponent.DishRepetitionRuleIsActive = false;
            tempDishplanMealComponent.DishRepetitionWeekCount = 0;
            tempDishplanMealComponent.Color = DishplanMealComponent.DEFAULT_COLOR_CODE;

            tempDishplanMealComponent.Parent.updatePrices();

            tempDishplanMealComponent.Parent.updateNutrientValues();

            if (!MustBeSaved)
            {
                MustBeSaved = true;
                SaveButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Handles the search box of one slot. It acts when the box has focus, or when the box has
        /// been emptied while it has a slot behind it, so emptying the text frees the slot even
        /// without focus.
        /// </summary>
        private void SingleSearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            UIControls.SearchTextBox mealInputTextBox = (UIControls.SearchTextBox)e.Source;
            DishplanMealComponent dishplanMealComponent = (DishplanMealComponent)mealInputTextBox.DataContext;

            if (((UIControls.SearchTextBox)sender).IsFocused || (dishplanMealComponent != null && mealInputTextBox.Text.Length == 0))
            {
                // The three backgrounds mark the search state: whiteColor for a settled or empty
                // box, greenColor for several candidates without an exact name, redColor for no
                // match.
                string whiteColor = "#FFFFFFFF";
                string greenColor = "#FFb5ffe7";
                string redColor = "#FFffcab5";

                // Lookup order: the exact name first, then all names starting with the input. Only
                // when that finds nothing and the input has leading or trailing spaces is the
                // exact trimmed name tried.
                if (mealInputTextBox.Text.Length > 0)
                {
                    DishMasterDataManager dmdm = ((DorraVexApplication)Application.Current).PersistenceManager.GetDishMasterDataManager();
                    string input = mealInputTextBox.Text;

                    ICollection<DishCalculation> foundDishCalculations;
                    DishCalculation dc = dmdm.GetDishCalculationByName(input);
                    if (dc != null)
                    {
                        foundDishCalculations = new List<DishCalculation>();
                        foundDishCalculations.Add(dc);
                    }
                    else
                    {
                        foundDishCalculations = dmdm.GetDishCalculationByNameStarting(input);

                        if (foundDishCalculations.Count == 0 && input.Trim() != input)
                        {
                            dc = dmdm.GetDishCalculationByName(input.Trim());
                            if (dc != null)
                            {
                                foundDishCalculations = new List<DishCalculation>();
                                foundDishCalculations.Add(dc);
                            }
                        }
                    }

                    if (foundDishCalculations != null && foundDishCalculations.Count > 0)
                    {
                        // A single hit is accepted at once. The text is replaced by the stored
                        // name, which fixes its case, the slot gets the dish and the list closes.
                        if (foundDishCalculations.Count == 1)
                        {
                            string name = foundDishCalculations.ToArray()[0].Name;
                            mealInputTextBox.Text = name;  //update case sensitivity

                            mealInputTextBox.CaretIndex = mealInputTextBox.Text.Length;
                            mealInputTextBox.SetCurrentValue(Control.BackgroundProperty, (Brush)new BrushConverter().ConvertFrom(whiteColor));

                            DishplanMealComponent dmc = null;

                            // Only a DataContext of exactly the type DishplanMealComponent
                            // receives the dish.
                            if (typeof(DishplanMealComponent) == mealInputTextBox.DataContext.GetType())
                            {
                                dmc = (DishplanMealComponent)mealInputTextBox.DataContext;

                                updateDishplanMealComponent(dmc, foundDishCalculations.ToArray()[0]);

                                hideDishCalculationSearchPopup();
                            }
                        }
                        else
                        {
                            // The text no longer names the slot's dish, so the slot is freed.
                            if (dishplanMealComponent.DishCalculationId > 0)
                            {
                                clearDishplanMealComponent(dishplanMealComponent);
                            }

                            // With several hits, the text is cut down to the longest prefix that
                            // all names share, compared without regard to case. For each name the
                            // loop takes the longest prefix of it that is no longer than the
                            // current result and starts that result. The empty prefix always
                            // matches, so the inner loop always ends with a hit. Example: "Tomato
                            // soup" and "Tomato salad" give "Tomato s".
                            string name = foundDishCalculations.ToArray()[0].Name;
                            int minLenth = name.Length;
                            string shortestName = name;

                            foreach (DishCalculation cur in foundDishCalculations)
                            {
                                string nameCur = cur.Name;

                                for (int x = nameCur.Length; x >= 0; x--)
                                {
                                    string curWord = nameCur.Substring(0, x);

                                    if (curWord.Length <= minLenth && shortestName.ToLower().StartsWith(curWord.ToLower()))
                                    {
                                        shortestName = curWord;
                                        minLenth = curWord.Length;
                                        break;
                                    }
                                }
                            }
                            mealInputTextBox.Text = shortestName;
                            mealInputTextBox.CaretIndex = mealInputTextBox.Text.Length;

                            // If the shared prefix is itself a dish name, the box turns whiteColor
                            // and no list opens. Otherwise it turns greenColor and the candidate
                            // list opens under the box. The slot is filled only once a unique name
                            // is typed or picked.
                            dc = dmdm.GetDishCalculationByName(shortestName);
                            if (dc != null)
                            {
                                mealInputTextBox.SetCurrentValue(Control.BackgroundProperty, (Brush)new BrushConverter().ConvertFrom(whiteColor));
                            }
                            else
                            {
                                mealInputTextBox.SetCurrentValue(Control.BackgroundProperty, (Brush)new BrushConverter().ConvertFrom(greenColor));
                                showDishCalculationSearchPopup(sender, foundDishCalculations);
                            }
                        }
                    }
                    else
                    {
                        // No hit at all clears the slot, turns the box redColor and closes the
                        // list.
                        DishplanMealComponent d = (DishplanMealComponent)mealInputTextBox.DataContext;
                        clearDishplanMealComponent(d);
                        mealInputTextBox.SetCurrentValue(Control.BackgroundProperty, (Brush)new BrushConverter().ConvertFrom(redColor));
                        hideDishCalculationSearchPopup();
                    }
                }
                else
                {
                    // An empty box is set back to whiteColor, the list is closed, and a slot that
                    // held a dish is cleared.
                    mealInputTextBox.SetCurrentValue(Control.BackgroundProperty, (Brush)new BrushConverter().ConvertFrom(whiteColor));
                    hideDishCalculationSearchPopup();

                    if (dishplanMealComponent.DishCalculationId > 0)
                    {
                        DishplanMealComponent d = (DishplanMealComponent)mealInputTextBox.DataContext;
                        clearDishplanMealComponent(d);
                    }
                }
            }
        }

        /// <summary>
        /// Anchors the list to the box that searched and preselects the first candidate, so Down
        /// and then Return picks it.
        /// </summary>
        private void showDishCalculationSearchPopup(Object sender, ICollection<DishCalculation> foundDishCalculations)
        {
            DishCalculationSearchPopup.PlacementTarget = (TextBox)sender;
            DishCalculationSearchPopupListBox.ItemsSource = foundDishCalculations;
            DishCalculationSearchPopupListBox.DisplayMemberPath = "Name";
            DishCalculationSearchPopupListBox.SelectedValuePath = "Id";

            if (foundDishCalculations.Count > 0)
            {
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
            // Down moves focus into the open candidate list, where Return or a double click picks
            // an entry.
            if (e.Key == Key.Down && DishCalculationSearchPopup.IsOpen)
            {
                DishCalculationSearchPopupListBox.Focus();
            }
        }

        private void DishCalculationSearchPopupListBoxItem_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Uses the list's selected item and the box the list is anchored to. Marking the event
            // handled stops it from going further.
            setDishCalculationSearchText((TextBox)DishCalculationSearchPopup.PlacementTarget, ((DishCalculation)DishCalculationSearchPopupListBox.SelectedItem).Name);
            e.Handled = true;
        }

        private void DishCalculationSearchPopupListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                setDishCalculationSearchText((TextBox)DishCalculationSearchPopup.PlacementTarget, ((DishCalculation)DishCalculationSearchPopupListBox.SelectedItem).Name);
            }
        }

        private void setDishCalculationSearchText(TextBox sender, string text)
        {
            // Focus returns to the box before its text is set, because the Search handler ignores
            // a non-empty box without focus.
            sender.Focus();
            sender.Text = text;
            hideDishCalculationSearchPopup();
        }

        /// <summary>
        /// Returns the Monday of the given week of a year. It starts from the first Monday on or
        /// after January 1, asks GetCalendarWeek2 for that Monday's week number, and moves by the
        /// difference in whole weeks. If that Monday is reported as week 2, week 1 is the Monday
        /// seven days earlier, in December. Week numbers such as 0 or 53 just move further by whole
        /// weeks, and week navigation relies on that.
        /// </summary>
        private DateTime getInitialDishplanDate(int week, int year)
        {
            DateTime result = new DateTime(year, 1, 1, new GregorianCalendar());

            System.Globalization.Calendar calendar = CultureInfo.InvariantCulture.Calendar;

            while (result.DayOfWeek != DayOfWeek.Monday)
            {
                result = calendar.AddDays(result, 1);
            }

            CalendarWeek weekNormalDateStart = CalendarWeek.GetCalendarWeek2(result);

            result = calendar.AddWeeks(result, week - weekNormalDateStart.Week);

            return result;
        }

        /// <summary>
        /// Swaps the main part for the loading panel; before setup this does nothing.
        /// hideLoadingPopup always restores the main part.
        /// </summary>
        private void showLoadingPopup()
        {
            if (layoutCompleted)
            {
                LoadingPanel.Visibility = Visibility.Visible;
                MainPart.Visibility = Visibility.Collapsed;
            }
        }

        private void hideLoadingPopup()
        {
            LoadingPanel.Visibility = Visibility.Collapsed;
            MainPart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each call builds a new window owned by the main window. Show returns at once, while the
        /// ShowDialog calls below block until their dialog closes.
        /// </summary>
        private void showDishLibraryPopup()
        {
            DishLibraryPopupWindow = new DishLibraryPopupWindow();
            DishLibraryPopupWindow.Owner = Application.Current.MainWindow;
            DishLibraryPopupWindow.Show();
        }

        private void showMealLibraryPopup()
        {
            MealLibraryPopupWindow = new MealLibraryPopupWindow();
            MealLibraryPopupWindow.Owner = Application.Current.MainWindow;
            MealLibraryPopupWindow.Show();
        }

        private void showDishplanCalendarWeekOverviewPopup()
        {
            DishplanCalendarWeekOverviewPopupWindow = new DishplanCalendarWeekOverviewPopupWindow();
            DishplanCalendarWeekOverviewPopupWindow.Owner = Application.Current.MainWindow;
            DishplanCalendarWeekOverviewPopupWindow.setCurrentCalendarWeek(CurrentWeek.Year, CurrentWeek.Week);
            DishplanCalendarWeekOverviewPopupWindow.setCurrentMealTypeId(CurrentMealTypeId);
            DishplanCalendarWeekOverviewPopupWindow.ShowDialog();
        }

        private void showDishplanPrintPopup()
        {
            DishplanPrintPopupWindow = new DishplanPrintPopupWindow();
            DishplanPrintPopupWindow.Owner = Application.Current.MainWindow;
            DishplanPrintPopupWindow.setCurrentCalendarWeek(CurrentWeek.Year, CurrentWeek.Week);
            DishplanPrintPopupWindow.setCurrentMealTypeId(CurrentMealTypeId);
            DishplanPrintPopupWindow.ShowDialog();
        }

        private void showLoadCalendarWeekPopup()
        {
            CalendarWeekLoadPopupWindow = new CalendarWeekLoadPopupWindow();
            CalendarWeekLoadPopupWindow.ParentControl = this;
            CalendarWeekLoadPopupWindow.Owner = Application.Current.MainWindow;
            CalendarWeekLoadPopupWindow.setCurrentCalendarWeek(CurrentWeek.Year, CurrentWeek.Week);
            CalendarWeekLoadPopupWindow.ShowDialog();
        }

        private void resizeDishplanGridView()
        {
            //resizes GridView columns => allows ListView to resize grid columns when changing window size
            foreach (GridViewColumn column in DishplanDaysListGridView.Columns)
            {
                // A column already at NaN is first set to its ActualWidth, so setting NaN
                // afterwards changes the value and the column sizes itself to its content again.
                // Columns that had a fixed width also end up sized to their content.
                if (Double.IsNaN(column.Width))
                {
                    column.Width = column.ActualWidth;
                }
                column.Width = Double.NaN;
            }
        }

        /// <summary>
        /// The copy button is usable unless the current week and meal type are exactly what was
        /// copied, and always when nothing is copied. Week 10 of meal type 3 copied while week 10
        /// of type 3 is shown gives false; week 11 gives true.
        /// </summary>
        private Boolean getCurrentCopyButtonEnableState()
        {
            if (CopiedCalendarWeek != null)
            {
                if (CurrentWeek.Year == CopiedCalendarWeek.Year && CurrentWeek.Week == CopiedCalendarWeek.Week && CurrentMealTypeId == CopiedMealTypeId)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pasting is allowed when something is copied and either the meal type is the same and the
        /// week differs, or the meal types differ but have the same label structure, in which case
        /// even the same week may be pasted. Week 10 of type 3 copied gives false while week 10 of
        /// type 3 is shown, and true for week 12 of type 3.
        /// </summary>
        private Boolean getCurrentPasteButtonEnableState()
        {
            Boolean result = false;
           
            if (CopiedCalendarWeek != null)
            {
                if (CurrentMealTypeId == CopiedMealTypeId)
                {
                    if (CurrentWeek.Year != CopiedCalendarWeek.Year || CurrentWeek.Week != CopiedCalendarWeek.Week)
                    {
                        result = true;
                    }
                }
                else if (hasSameDishplanStructure(CurrentMealTypeId, CopiedMealTypeId))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Two meal types share a structure when they have the same number of labels and the labels
        /// at each position have the same MealComponentsCount; names are not compared. Counts [3,
        /// 4] and [3, 4] match, while [3, 4] and [4, 3] do not. Two types without labels give
        /// false, because the loop that sets the result never runs.
        /// </summary>
        private Boolean hasSameDishplanStructure(int mealTypeId1, int mealTypeId2)
        {
            Boolean result = false;

            PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            MealMasterDataManager mmdm = pm.GetMealMasterDataManager();
            MealType mealType1 = (MealType)pm.Get(typeof(MealType), mealTypeId1);
            MealType mealType2 = (MealType)pm.Get(typeof(MealType), mealTypeId2);
            ICollection<MealLabel> mealLabels1 = mmdm.GetAllMealLabels(mealType1);
            ICollection<MealLabel> mealLabels2 = mmdm.GetAllMealLabels(mealType2);

            if (mealLabels1.Count == mealLabels2.Count)
            {
                for (int i = 0; i < mealLabels1.Count; i++)
                {
                    MealLabel mealLabels1AtI = mealLabels1.ElementAt(i);
                    MealLabel mealLabels2AtI = mealLabels2.ElementAt(i);
                    if (mealLabels1AtI.MealComponentsCount != mealLabels2AtI.MealComponentsCount)
                    {
                        break;
                    }

                    if (i == mealLabels1.Count - 1) //last mealLabel and no break => same structure
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the label's index in its own meal type's label list, or -1 if it is missing. It
        /// reads the whole list on every call, and createDishPlanDataContext calls it twice for
        /// each pair of label and stored meal.
        /// </summary>
        private int getMealLabelPositionInDishplan(MealLabel mealLabel)
        {
            int result = -1;

            MealMasterDataManager mmdm = ((DorraVexApplication)Application.Current).PersistenceManager.GetMealMasterDataManager();
            ICollection<MealLabel> mealLabels = mmdm.GetAllMealLabels(mealLabel.MealType);
            int count = 0;
            foreach (MealLabel mealLabelOfMealType in mealLabels)
            {
                if (mealLabelOfMealType.Id.Equals(mealLabel.Id))
                {
                    result = count;
                    break;
                }
                count++;
            }

            return result;
        }

        /// <summary>
        /// True when no slot in the displayed grid holds a dish, counting unsaved edits. An empty
        /// DishplanDays also counts as empty.
        /// </summary>
        private Boolean CurrentCalendarWeekIsEmpty()
        {
            foreach(DishplanDay day in DishplanDays)
            {
                foreach (DishplanMeal meal in day.DishplanMeals)
                {
                    foreach (DishplanMealComponent mealComponent in meal.DishplanMealComponents)
                    {
                        if (mealComponent.DishCalculationId != 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private void deactivateHeaderControls()
        {
            // Marks the control busy before disabling every header action and greying the check
            // box panels and the week text. Load, paste, delete and save go through here, and the
            // matching activateHeaderControls call runs on the UI thread when the work ends or
            // fails.
            databaseConnectionAvailable = false;

            MealTypeComboBox.IsEnabled = false;

            SaveButton.IsEnabled = false;
            WeekBackwardButton.IsEnabled = false;
            WeekForwardButton.IsEnabled = false;
            LoadCalendarWeekButton.IsEnabled = false;
            ShowDishLibraryButton.IsEnabled = false;
            ShowMealLibraryButton.IsEnabled = false;
            ShowCalendarWeekOverviewButton.IsEnabled = false;
            CopyCalendarWeekButton.IsEnabled = false;
            PasteCalendarWeekButton.IsEnabled = false;
            DeleteCalendarWeekButton.IsEnabled = false;
            RefreshCalendarWeekButton.IsEnabled = false;
            PrintCalendarWeekButton.IsEnabled = false;
            WordExportCalendarWeekButton.IsEnabled = false;
            ExcelExportCalendarWeekButton.IsEnabled = false;

            string disabledColor = "#19555555";
            ShowNutrientValuesCheckBox.IsEnabled = false;
            ShowNutrientValuesCheckBoxPanel.Background = (Brush)new BrushConverter().ConvertFrom(disabledColor);
            ShowMealCustomNamesCheckBox.IsEnabled = false;
            ShowMealCustomNamesCheckBoxPanel.Background = (Brush)new BrushConverter().ConvertFrom(disabledColor);
            ShowMealSalesPricesCheckBox.IsEnabled = false;
            ShowMealSalesPricesCheckBoxPanel.Background = (Brush)new BrushConverter().ConvertFrom(disabledColor);

            string disabledTextColor = "#FFCCCCCC";
            CurrentWeekFromDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(disabledTextColor);
            CurrentWeekUntilDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(disabledTextColor);
            CalendarWeekTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(disabledTextColor);
            CalendarYearTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(disabledTextColor);
        }

        private void activateHeaderControls()
        {
            // Re-enables the header from the current state, so callers set MustBeSaved and refill
            // DishplanDays first. SaveButton follows MustBeSaved, copy needs a non-empty week that
            // is not already copied, and delete needs a non-empty week. Paste follows
            // getCurrentPasteButtonEnableState, which queries the database when the meal types
            // differ.
            Boolean isCurrentCalendarWeekEmpty = CurrentCalendarWeekIsEmpty();

            databaseConnectionAvailable = true;

            MealTypeComboBox.IsEnabled = true;

            SaveButton.IsEnabled = MustBeSaved;
            WeekBackwardButton.IsEnabled = true;
            WeekForwardButton.IsEnabled = true;
            LoadCalendarWeekButton.IsEnabled = true;
            ShowDishLibraryButton.IsEnabled = true;
            ShowMealLibraryButton.IsEnabled = true;
            ShowCalendarWeekOverviewButton.IsEnabled = true;
            CopyCalendarWeekButton.IsEnabled = !isCurrentCalendarWeekEmpty && getCurrentCopyButtonEnableState();
            PasteCalendarWeekButton.IsEnabled = getCurrentPasteButtonEnableState();
            DeleteCalendarWeekButton.IsEnabled = !isCurrentCalendarWeekEmpty;
            RefreshCalendarWeekButton.IsEnabled = true;
            PrintCalendarWeekButton.IsEnabled = true;
            WordExportCalendarWeekButton.IsEnabled = true;
            ExcelExportCalendarWeekButton.IsEnabled = true;

            string enabledColor = "#FF555555";
            ShowNutrientValuesCheckBox.IsEnabled = true;
            ShowNutrientValuesCheckBoxPanel.Background = (Brush)new BrushConverter().ConvertFrom(enabledColor);
            ShowMealCustomNamesCheckBox.IsEnabled = true;
            ShowMealCustomNamesCheckBoxPanel.Background = (Brush)new BrushConverter().ConvertFrom(enabledColor);
            ShowMealSalesPricesCheckBox.IsEnabled = true;
            ShowMealSalesPricesCheckBoxPanel.Background = (Brush)new BrushConverter().ConvertFrom(enabledColor);

            string enabledTextColor = "#FF555555";
            CurrentWeekFromDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(enabledTextColor);
            CurrentWeekUntilDateTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(enabledTextColor);
            CalendarWeekTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(enabledTextColor);
            CalendarYearTextBox.Foreground = (Brush)new BrushConverter().ConvertFrom(enabledTextColor);   
        }
    }
}
