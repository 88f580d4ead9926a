/*
 * Shows a statistics tab that counts the portions served per meal label over a chosen date range,
 * for one meal type or for every meal type in a category. The combo box holds category headlines
 * and single meal types as one grouped list. Each choice in it, or a click on the refresh button,
 * starts a BackgroundWorker. The worker posts back to the UI thread, which reads the selection and
 * dates, queries the portion sums and rebuilds the table. Three flags keep control state:
 * layoutCompleted, externalRefreshIsRunning and databaseConnectionAvailable, the last of which
 * also acts as a busy flag so that loads cannot overlap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

using DorraVex.Screens.Popups;

using DorraVexBusinessObjects;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System.Threading;
using System.Windows.Media;


namespace DorraVex.Screens {
    /// <summary>
    /// Interaction logic for TabItemDishplanStatistics.xaml.
    /// </summary>
    public partial class TabItemDishplanStatistics : System.Windows.Controls.UserControl {

        #region Attributes
            /// <summary>
            /// Bounds of the evaluated period, written by the date pickers and read when the table
            /// is built; both start at today.
            /// </summary>
            private DateTime CurrentDayFrom;
            private DateTime CurrentDayUntil;
        
            /// <summary>
            /// Set once the first Loaded event has filled the pickers and combo box; until then
            /// selection changes start no load and the loading panel is not shown.
            /// </summary>
            private bool layoutCompleted = false;
            /// <summary>
            /// Set by the worker thread on its first run, which also makes that run wait longer;
            /// loadDataBySuperordinateInitEvent reads it to start at most one initial load.
            /// </summary>
            private bool initializationLoadDone = false;
            /// <summary>
            /// Cleared while a load is running and set again when the headers are re-enabled, so
            /// loadDishplanAsync ignores calls made during a running load.
            /// </summary>
            private bool databaseConnectionAvailable = true;
        
            /// <summary>The database key of the current selection in the first combo box (attention! data set group or single meal)</summary>  
            private int CurrentMealTypeId = 0;
        
            /// <summary>The popup for printing the dishplan</summary>  
            private DishplanPrintPopupWindow DishplanPrintPopupWindow;
        
            /// <summary>
            /// While true, selection changes caused by rebuilding the combo box in
            /// refreshMasterData start no load.
            /// </summary>
            private bool externalRefreshIsRunning = false;
        #endregion
        
        #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="TabItemDishplanStatistics"/> class.
            /// </summary>
            public TabItemDishplanStatistics() {
                // Named controls such as MealTypeComboBox and MainPart exist only after
                // InitializeComponent, so it must run before anything touches them.
                this.InitializeComponent();
                ((DorraVexApplication)System.Windows.Application.Current).TabItemDishplanStatistics = this;
                // Both pickers are seeded from these values in the first Loaded event, so the
                // default period is the single day of today.
                this.CurrentDayFrom = DateTime.Today;
                this.CurrentDayUntil = DateTime.Today;
            }
        #endregion
        
        #region Refresh events
            /// <summary>
            /// refresh the master data
            /// </summary>
            /// <param name="part">the code for the master data: MealTypes</param>
            public void refreshMasterData(String part)
            {
                // Only a null part or "MealTypes" rebuilds anything; any other code leaves the
                // control untouched.
                PersistenceManager manager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager;
                // Index read before the rebuild, because initializeMealTypes replaces the
                // ItemsSource and the old selection would be lost.
                int selectedIndex = this.MealTypeComboBox.SelectedIndex;
                
                if (
                    part == null ||
                    part == "MealTypes"
                ) {
                    // Raised before the rebuild so that the SelectionChanged events caused by
                    // swapping the source and restoring the index start no load.
                    this.externalRefreshIsRunning = true;
                    this.initializeMealTypes();
                    // The old index is kept while the new list still has that position; for
                    // example index 3 survives when the list now holds 5 items. It falls back to 0
                    // when the list shrank to 3 or fewer items.
                    if (this.MealTypeComboBox.Items.Count > selectedIndex) {
                        this.MealTypeComboBox.SelectedIndex = selectedIndex;
                    } else {
                        this.MealTypeComboBox.SelectedIndex = 0;
                        // Only on the fallback path is CurrentMealTypeId updated, from the Id of
                        // the first entry; as holds null if the list is empty.
                        GroupedMealType selectedMealType = this.MealTypeComboBox.SelectedItem as GroupedMealType;
                        if (selectedMealType != null) {
                            this.CurrentMealTypeId = selectedMealType.Id;
                        }
                    }
                    // Cleared last, so later user selections start loads again.
                    this.externalRefreshIsRunning = false;
            
                }
            
            }
            
            /// <summary>Gets called at the initial start - after all other initializations are done.</summary>
            public void loadDataBySuperordinateInitEvent()
            {
                // The flag is set inside the worker, so a call made after any load has run does
                // nothing.
                if (!initializationLoadDone) {
                    initializeDishplan();
                }
            }
        #endregion
        #region Initializations
            /// <summary>
            /// Builds the combo box source with all category headlines first, then all single meal
            /// types. Both kinds share the Id property and differ only by Category.
            /// </summary>
            private void initializeMealTypes() {
                // The previous index decides below whether the first entry is preselected.
                int selectedIndex = this.MealTypeComboBox.SelectedIndex;
                MealMasterDataManager mealManager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager.GetMealMasterDataManager();
                System.Collections.Generic.List<GroupedMealType> groupedList = new System.Collections.Generic.List<GroupedMealType>();
                // Each category becomes a headline entry whose Id is the category key, later
                // resolved to all its meal types.
                foreach (MealTypeCategory mealTypeCategory in mealManager.GetAllMealTypeCategories()) {
                    GroupedMealType newGroupedMealTypeHeadline = new GroupedMealType();
                    newGroupedMealTypeHeadline.Id = mealTypeCategory.Id;
                    newGroupedMealTypeHeadline.Name = mealTypeCategory.Name;
                    newGroupedMealTypeHeadline.Category = GroupedMealType.MEALTYPE_GROUP_HEADLINE;
                    groupedList.Add(newGroupedMealTypeHeadline);
                }
                // Each meal type becomes a single entry whose Id is the meal type key.
                foreach (MealType mealType in mealManager.GetAllMealTypes()) {
                    GroupedMealType newGroupedMealType = new GroupedMealType();
                    newGroupedMealType.Id = mealType.Id;
                    newGroupedMealType.Name = mealType.Name;
                    newGroupedMealType.Category = GroupedMealType.MEALTYPE_SINGLE_HEADLINE;
                    groupedList.Add(newGroupedMealType);
                }
                // Grouping the view on Category makes the combo box show headlines and single
                // types as two groups, in insertion order.
                ListCollectionView view = new ListCollectionView(groupedList);
                view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
                this.MealTypeComboBox.ItemsSource = view;
                // The combo box shows Name, and SelectedValue yields Id.
                this.MealTypeComboBox.DisplayMemberPath = "Name";
                this.MealTypeComboBox.SelectedValuePath = "Id";
                
                // Selects the first entry only when nothing or the first entry was selected before
                // (index -1 or 0); larger indexes are left for the caller to restore.
                if (view.Count > 0 && selectedIndex <= 0) {
                    this.MealTypeComboBox.SelectedIndex = 0;
                }
            }
            
            /// <summary>
            /// The initial load uses the same asynchronous path as every later refresh.
            /// </summary>
            private void initializeDishplan() {
                this.loadDishplanAsync();
            }
        #endregion
        #region WPF Events
            // Window loaded event
            private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
                // Loaded can fire again, for example when the tab is re-shown, so the pickers and
                // combo box are only set up on the first call.
                if (!this.layoutCompleted) {
                    this.DayFromDatePicker.SelectedDate = this.CurrentDayFrom;
                    this.DayUntilDatePicker.SelectedDate = this.CurrentDayUntil;
                    this.CurrentDayUntil = DateTime.Today;
                    // layoutCompleted is still false here, so the SelectionChanged events raised
                    // while the list is filled start no load.
                    this.initializeMealTypes();
                    this.layoutCompleted = true;
                }
            }
            
            /// <summary>
            /// MealTypeComboBox_SelectionChanged
            /// </summary>
            private void MealTypeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
                // restrict initialization
                if (
                    this.layoutCompleted &&
                    !this.externalRefreshIsRunning &&
                    this.MealTypeComboBox.SelectedIndex > -1
                ) {
                    // Each valid selection change after setup reloads the table at once; changing
                    // the dates waits for the refresh button.
                    this.loadDishplanAsync();
                }
            }
            
            /// <summary>
            /// A cleared picker leaves the stored date as it was; the new date is only used on the
            /// next load.
            /// </summary>
            private void DayFromDatePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
                if (this.DayFromDatePicker.SelectedDate.HasValue) {
                    this.CurrentDayFrom = (DateTime) this.DayFromDatePicker.SelectedDate;
                }
           }
            
            /// <summary>
            /// Same as the start date: only a set value is stored, and nothing reloads until a
            /// refresh.
            /// </summary>
            private void DayUntilDatePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
                if (this.DayUntilDatePicker.SelectedDate.HasValue) {
                    this.CurrentDayUntil = (DateTime) this.DayUntilDatePicker.SelectedDate;
                }
           }
            
            /// <summary>
            /// PrintCalendarWeekButton_Click
            /// </summary>
            private void PrintCalendarWeekButton_Click(object sender, RoutedEventArgs e) {
                // The print dialog gets the MainPart panel that holds the generated table and is
                // shown modally.
                VisualPrint.VisualPrintDialog visualPrint = new VisualPrint.VisualPrintDialog(this.MainPart);
                visualPrint.ShowDialog();
            
                // After each print the bottom margin of MainPart flips between 0 and 1, e.g. 0
                // becomes 1 and on the next print 1 becomes 0; the other sides stay at 0, 16, 0.
                if (MainPart.Margin.Bottom == 0) {
                    MainPart.Margin = new Thickness(0, 16, 0, 1);
                } else {
                    MainPart.Margin = new Thickness(0, 16, 0, 0);
                }
            }
            
            /// <summary>
            /// RefreshCalendarWeekButton_Click
            /// </summary>
            private void RefreshCalendarWeekButton_Click(object sender, RoutedEventArgs e) {
                // Equal dates are allowed and cover one day; a start after the end shows a warning
                // box and loads nothing.
                if (this.CurrentDayFrom <= this.CurrentDayUntil) {
                    this.loadDishplanAsync();
                } else {
                    // Modal warning with an OK button; the dates stay as entered.
                    MessageBox.Show("Der ausgewählte Zeitraum (Von/Bis) ist unplausibel. Bitte ändern Sie die Angaben.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            
        #endregion
        #region Data loading, connection check and load visuals
            /// <summary>
            /// Executes the loading of data and visual representation in a BackgroundWorker
            /// </summary>
            private void loadDishplanAsync() {
                // A false flag means a load is already running, and the call is dropped rather
                // than queued.
                if (this.databaseConnectionAvailable) {
                    // Disabling the headers also clears databaseConnectionAvailable, which blocks
                    // more loads until activateHeaderControls runs.
                    this.deactivateHeaderControls();
                    this.showLoadingPopup();
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(this.SetDishplanByBackgroundWorker_DoWork);
                    // On success the dispatched delegate hides the panel and re-enables the
                    // headers. This handler only does that when DoWork threw, so the control does
                    // not stay locked.
                    worker.RunWorkerCompleted += delegate(object completedSender, RunWorkerCompletedEventArgs completedArgs) {
                        if (completedArgs.Error != null) {
                            this.hideLoadingPopup();
                            this.activateHeaderControls();
                        }
                    };
                    // DoWork runs on a thread-pool thread and must not touch WPF controls
                    // directly.
                    worker.RunWorkerAsync();
                }
            }
            
            /// <summary>
            /// SetDishplanByBackgroundWorker
            /// 
            /// The worker thread gets the objects and updates the UI when the data has been loaded
            /// </summary>
            private void SetDishplanByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
                // The first run waits 300 ms and later runs wait 100 ms before querying.
                if (!this.initializationLoadDone) {
                    Thread.Sleep(300);
                    // Set off the UI thread; loadDataBySuperordinateInitEvent reads it on the UI
                    // thread.
                    this.initializationLoadDone = true;
                } else {
                    Thread.Sleep(100);
                }
                // Load data and rearrange it
                PersistenceManager manager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager;
                MealMasterDataManager mealManager = manager.GetMealMasterDataManager();
                // The meal type is fetched by the stored id on the worker thread, but the table is
                // built from the combo box selection read in the dispatched delegate.
                MealType selectedMealType = (MealType)manager.Get(typeof(MealType), this.CurrentMealTypeId);
            
                // Save the new values into the UI elements - with Dispatcher
                this.Dispatcher.BeginInvoke(
                    new Action(
                        delegate
                        {
                            // WPF controls may only be read and built on the UI thread, so the
                            // selection is read and all elements are created inside this delegate.
                            // The database queries made while building also run on the UI thread.
                            ICollection<MealType> mealTypesForView = this.getMealTypesForViewByCurrentGroupBoxSelection((GroupedMealType)this.MealTypeComboBox.SelectedItem);
                
                            StackPanel spdish = new StackPanel();
                            spdish.Margin = new Thickness(20,0,0,0);
                            // The whole table is built into a new panel before it is shown, so the
                            // old table stays visible in the hierarchy until the swap.
                            this.createMealsOverviewVisual(this.CurrentDayFrom, this.CurrentDayUntil, mealTypesForView, spdish);
                
                            // MainPart holds at most one generated panel: the previous one is
                            // removed before the new one is added, and the removal is skipped on
                            // the first load.
                            if (this.MainPart.Children.Count > 0) {
                                this.MainPart.Children.RemoveAt(0);
                            }
                            this.MainPart.Children.Add(spdish);
                
                            // Success path: restores visibility and re-enables the headers, which
                            // also sets databaseConnectionAvailable again.
                            this.hideLoadingPopup();
                            this.activateHeaderControls();
                        }
                    )
                );
            }
            
            /// <summary>
            /// createMealsOverviewVisual method
            /// </summary>
            private void createMealsOverviewVisual(DateTime startDay, DateTime endDay, ICollection<MealType> mealTypes, StackPanel Visual) {
                // Adds a headline with the period and then one block per meal type that has
                // labels. Each block has a sum column and one column per label, each showing a
                // label name over its portion count.
                MealMasterDataManager mealManager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager.GetMealMasterDataManager();
            
                // Add the periode headline
                Border headline = new Border();
                // FindResource throws if the style key is not found among the reachable resources.
                headline.Style = (Style)this.FindResource("ProductionHeaderBorder");
                StackPanel weekColumns = new StackPanel();
                weekColumns.Margin = new Thickness(0, 0, 0, 0);
                headline.Child = weekColumns;
            
                // Dates use the current culture's month names, e.g. "05. März 2024 - 11. März
                // 2024" under German settings.
                string txtString = "Menüauswertung: " + startDay.ToString("dd. MMMM yyyy") + " - " + endDay.ToString("dd. MMMM yyyy");
                TextBlock txt = this.getTextBlock(txtString, "TabContentHeadline");
                txt.FontSize = 16;
                txt.Margin = new Thickness(0, 0, 0, 0);
                txt.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
                weekColumns.Children.Add(txt);
            
                Visual.Children.Add(headline);
            
                // Every meal-type block is stacked inside this border, which is appended after the
                // loop.
                Border columnBorder = new Border();
                columnBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                columnBorder.Margin = new Thickness(0, 0, 0, 20);
                columnBorder.BorderThickness = new Thickness(2, 1, 0, 0);
                columnBorder.BorderBrush = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
                columnBorder.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
            
                StackPanel mealWeekColumns = new StackPanel();
                columnBorder.Child = mealWeekColumns;
            
                foreach (MealType mealType in mealTypes) {
                    // Meal types without labels get no block at all, not even their name.
                    if (mealType.MealLabelsList.Count > 0) {
                        StackPanel mealWeekRow = new StackPanel();
                        mealWeekRow.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        mealWeekRow.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFf5f5f5"));
                        mealWeekRow.Margin = new Thickness(0, 0, 0, 15);
                        mealWeekRow.Orientation = System.Windows.Controls.Orientation.Vertical;
                        mealWeekColumns.Children.Add(mealWeekRow);
            
                        TextBlock headlineame = this.getTextBlock(mealType.Name, "TableContentFieldFlexible");
                        headlineame.TextWrapping = TextWrapping.Wrap;
                        headlineame.Margin = new Thickness(0, 0, 0, 0);
                        headlineame.FontWeight = FontWeights.DemiBold;
                        mealWeekRow.Children.Add(headlineame);
            
                        StackPanel mealWeekMealPartNamesRow = new StackPanel();
                        mealWeekMealPartNamesRow.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        mealWeekMealPartNamesRow.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFf5f5f5"));
                        mealWeekMealPartNamesRow.Margin = new Thickness(0, 0, 0, 0);
                        mealWeekMealPartNamesRow.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        mealWeekRow.Children.Add(mealWeekMealPartNamesRow);
            
                        // Leftmost column: a "∑" header, then a cell first set to empty and filled
                        // with the total after the label loop.
                        StackPanel mealPartNamesColumn = new StackPanel();
                        mealPartNamesColumn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        mealPartNamesColumn.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFDDDDDD"));
                        mealPartNamesColumn.Margin = new Thickness(0, 0, 2, 2);
                        mealPartNamesColumn.Orientation = System.Windows.Controls.Orientation.Vertical;
                        mealWeekMealPartNamesRow.Children.Add(mealPartNamesColumn);
                        TextBlock mealPartName = this.getTextBlock("∑", "TableHeaderFlexible");
                        mealPartName.Margin = new Thickness(0, 0, 0, 0);
                        mealPartName.TextWrapping = TextWrapping.Wrap;
                        mealPartName.TextAlignment = TextAlignment.Center;
                        mealPartName.Width = 120;
                        mealPartNamesColumn.Children.Add(mealPartName);
                        TextBlock mealPartNameEmpty = this.getTextBlock("", "TableHeaderFlexible");
                        mealPartNameEmpty.Margin = new Thickness(0, 0, 0, 0);
                        mealPartNameEmpty.TextWrapping = TextWrapping.Wrap;
                        mealPartNameEmpty.TextAlignment = TextAlignment.Center;
                        mealPartNameEmpty.Width = 120;
                        mealPartNamesColumn.Children.Add(mealPartNameEmpty);
            
                        // Labels are queried again from the manager for this meal type, one column
                        // each.
                        ICollection<MealLabel> partList = mealManager.GetAllMealLabels(mealType);
            
                        // Running totals for the two portion sizes, summed only over labels marked
                        // for the total.
                        int partTotalCount1 = 0;
                        int partTotalCount2 = 0;
            
                        foreach (MealLabel part in partList) {
                            StackPanel mealWeekMealNameRow = new StackPanel();
                            mealWeekMealNameRow.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            mealWeekMealNameRow.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
                            mealWeekMealNameRow.Margin = new Thickness(0, 0, 0, 0);
                            mealWeekMealNameRow.Orientation = System.Windows.Controls.Orientation.Vertical;
                            // Names over 12 characters are cut so that the 140-wide columns stay
                            // aligned.
                            TextBlock txtMealPartName = this.getTextBlock(this.cutString(part.Name, 12), "TableHeaderFlexible");
                            txtMealPartName.TextWrapping = TextWrapping.Wrap;
                            txtMealPartName.TextAlignment = TextAlignment.Center;
                            txtMealPartName.Width = 140;
                            mealWeekMealNameRow.Children.Add(txtMealPartName);
                            mealWeekMealPartNamesRow.Children.Add(mealWeekMealNameRow);
            
                            StackPanel mealWeekMealCountRow = new StackPanel();
                            mealWeekMealCountRow.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            mealWeekMealCountRow.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFf5f5f5"));
                            mealWeekMealCountRow.Margin = new Thickness(0, 0, 0, 0);
                            mealWeekMealCountRow.Orientation = System.Windows.Controls.Orientation.Vertical;
                            mealWeekMealNameRow.Children.Add(mealWeekMealCountRow);
            
                            string partCount = "";
                            // Each label costs two sum queries over the whole period, one per
                            // portion-size column name.
                            int partCount1 = mealManager.GetTotalSumOfPortionsByTimespan("PortionSize1Count", startDay, endDay, part);
                            int partCount2 = mealManager.GetTotalSumOfPortionsByTimespan("PortionSize2Count", startDay, endDay, part);
                            // The second size is shown only when non-zero: 1234 and 0 gives
                            // "1.234", while 1234 and 56 gives "1.234 / 56" in German number
                            // format.
                            if (partCount2 == 0) {
                                partCount = partCount1.ToString("N0", CultureInfo.CreateSpecificCulture("de-DE"));
                            }
                            else {
                                partCount = partCount1.ToString("N0", CultureInfo.CreateSpecificCulture("de-DE")) + " / " + partCount2.ToString("N0", CultureInfo.CreateSpecificCulture("de-DE"));
                            }
                            // Only labels with IsActiveForTotalMealSum equal to 1 add to the
                            // totals; any other value is shown but not summed.
                            if (part.IsActiveForTotalMealSum == 1) {
                                partTotalCount1 += partCount1;
                                partTotalCount2 += partCount2;
                            }
                            // The variable is reused for the count cell; the name cell added above
                            // keeps its own reference.
                            txtMealPartName = this.getTextBlock(partCount, "TableContentFieldFlexible");
                            // Counted labels appear bold, uncounted ones light and italic, so the
                            // reader can see which ones make up the sum.
                            if (part.IsActiveForTotalMealSum == 1) {
                                txtMealPartName.FontWeight = FontWeights.DemiBold;
                            } else {
                                txtMealPartName.FontWeight = FontWeights.ExtraLight;
                                txtMealPartName.FontStyle = FontStyles.Italic;
                            }
                            txtMealPartName.TextAlignment = TextAlignment.Center;
                            txtMealPartName.TextWrapping = TextWrapping.Wrap;
                            txtMealPartName.Width = 140;
                            mealWeekMealCountRow.Children.Add(txtMealPartName);
            
                        }
                        // When both totals are zero the sum cell stays empty instead of showing 0.
                        // Otherwise the same "a" or "a / b" format is used; e.g. labels with 10/0
                        // and 5/3 give "15 / 3".
                        if (partTotalCount1 > 0 || partTotalCount2 > 0) {
                            if (partTotalCount2 == 0) {
                                mealPartNameEmpty.Text = partTotalCount1.ToString("N0", CultureInfo.CreateSpecificCulture("de-DE"));
                            }
                            else {
                                mealPartNameEmpty.Text = partTotalCount1.ToString("N0", CultureInfo.CreateSpecificCulture("de-DE")) + " / " + partTotalCount2.ToString("N0", CultureInfo.CreateSpecificCulture("de-DE"));
                            }
                        }
                    }
                }
            
                // Added after the loop, so an empty meal-type list still yields the headline plus
                // an empty border.
                Visual.Children.Add(columnBorder);
            }
            
            /// <summary>
            /// Creates a TextBlock styled from a resource key; a null key leaves the default style,
            /// and an unknown key throws in FindResource.
            /// </summary>
            private TextBlock getTextBlock(string text, string style) {
                TextBlock texBlock =  new TextBlock();
                if (style != null) {
                    texBlock.Style = (Style)this.FindResource(style);
                }
                texBlock.Text = text;
                return texBlock;
            }
            
            /// <summary>
            /// Creates a TextBlock without a resource style: fixed Segoe UI font, 5/2 margins,
            /// wrapping, left alignment. The foreground is parsed from a hex string such as
            /// "#FF000000". A width of 0 or less leaves the width automatic.
            /// </summary>
            private TextBlock getTextBlock(string text, int fontSize, FontWeight fontWeight, string colorHex, int width) {
                TextBlock textBlock = new TextBlock();
                if (width > 0) {
                    textBlock.Width = width;
                }
                textBlock.Margin = new Thickness(5, 2, 5, 2);
                textBlock.Text = text;
                textBlock.FontSize = fontSize;
                textBlock.FontFamily = new FontFamily("Segoe UI");
                textBlock.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(colorHex));
                textBlock.FontWeight = fontWeight;
                textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                textBlock.TextWrapping = TextWrapping.Wrap;
                return textBlock;
            }
            
            /// <summary>
            /// Text of at most maxLength characters is returned unchanged; longer text keeps the
            /// first maxLength characters plus "...", so "ABCDEFGHIJKLMNO" with 12 becomes
            /// "ABCDEFGHIJKL...". A null text throws.
            /// </summary>
            private String cutString(String text, int maxLength) {
                String newString = text;
                if (text.Length > maxLength) {
                    newString = text.Substring(0, maxLength) + "...";
                }  
                return newString;
            }
            
            /// <summary>
            /// getMealTypesForViewByCurrentGroupBoxSelection
            /// </summary>
            /// <returns></returns>
            private ICollection<MealType> getMealTypesForViewByCurrentGroupBoxSelection(GroupedMealType currentSelection) {
                // Starts empty, so any unmatched case yields no blocks instead of null.
                ICollection<MealType> mealTypesForView = new System.Collections.Generic.List<MealType>();
                if (currentSelection != null) {
                    int selectedId = currentSelection.Id;
                    string selectedHeadline = currentSelection.Category;
                    if (selectedId > 0 && selectedHeadline != null && selectedHeadline != "") {
                        PersistenceManager manager = ((DorraVexApplication)System.Windows.Application.Current).PersistenceManager;
                        // Category tells which table the Id refers to, because headline and single
                        // entries can carry the same number.
                        if (selectedHeadline == GroupedMealType.MEALTYPE_SINGLE_HEADLINE) {
                            MealType singleMealType = (MealType)manager.Get(typeof(MealType), selectedId);
                            mealTypesForView.Add(singleMealType);
                        } else if (selectedHeadline == GroupedMealType.MEALTYPE_GROUP_HEADLINE) {
                            MealMasterDataManager mealManager = manager.GetMealMasterDataManager();
                            MealTypeCategory mealTypeCategory = (MealTypeCategory)manager.Get(typeof(MealTypeCategory), selectedId);
                            // Replaces the empty list with the manager's collection for this
                            // category.
                            mealTypesForView = mealManager.GetAllMealTypes(mealTypeCategory);
                        }
                    }
                }
                return mealTypesForView;
            }
        #endregion
        #region Loading, Connection Checks
        
            /// <summary>
            /// Show the loading popup
            /// </summary>
            private void showLoadingPopup() {
                // Before the first Loaded event is done nothing is hidden; afterwards the loading
                // panel replaces the table area while a load runs.
                if (this.layoutCompleted) {
                    this.LoadingPanel.Visibility = System.Windows.Visibility.Visible;
                    this.MainPart.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            
            /// <summary>
            /// Hide the loading popup
            /// </summary>
            private void hideLoadingPopup() {
                // Runs unconditionally, so the table area is always visible again when a load
                // ends, whether it succeeded or failed.
                this.LoadingPanel.Visibility = System.Windows.Visibility.Hidden;
                this.MainPart.Visibility = System.Windows.Visibility.Visible;
            }
        #endregion
     
        #region Show Popups
            /// <summary>
            /// Shows the print popup showing the dishplan computed for printing. 
            /// </summary>
            private void showDishplanPrintPopup() {
                // A new window is made on each call; it is owned by the main window and gets the
                // stored meal type id before it is shown modally.
                this.DishplanPrintPopupWindow = new DishplanPrintPopupWindow();
                this.DishplanPrintPopupWindow.Owner = System.Windows.Application.Current.MainWindow;
                this.DishplanPrintPopupWindow.setCurrentMealTypeId(this.CurrentMealTypeId);
                this.DishplanPrintPopupWindow.ShowDialog();
            }
        #endregion
        
        #region Database connection
            /// <summary>
            /// Deactivates the header container
            /// </summary>
            private void deactivateHeaderControls() {
                // Clearing the flag here ties the busy state to the disabled headers, so no new
                // load starts while the user cannot change input.
                this.databaseConnectionAvailable = false;
                this.MealTypeComboBox.IsEnabled = false;
                this.DayFromDatePicker.IsEnabled = false;
                this.DayUntilDatePicker.IsEnabled = false;
                this.RefreshCalendarWeekButton.IsEnabled = false;
                this.PrintCalendarWeekButton.IsEnabled = false;
            }
            
            /// <summary>
            /// Activates the header container
            /// </summary>
            private void activateHeaderControls() {
                // Re-enabling the headers allows loads again; this runs on success and on worker
                // failure.
                this.databaseConnectionAvailable = true;
                this.MealTypeComboBox.IsEnabled = true;
                this.DayFromDatePicker.IsEnabled = true;
                this.DayUntilDatePicker.IsEnabled = true;
                this.RefreshCalendarWeekButton.IsEnabled = true;
                this.PrintCalendarWeekButton.IsEnabled = true;
            }
        #endregion
    }
}
