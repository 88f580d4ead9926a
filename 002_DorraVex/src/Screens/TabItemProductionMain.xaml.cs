/*
 * Builds the production screen for one day. A meal type selection and a date drive a load that
 * renders a tab control with a meals overview, a component totals table, a production plan, a
 * picking list and, only for exactly one meal type, a delivery note. Every load goes through
 * loadDishplanAsync: it disables the header controls, shows the loading panel and starts a
 * BackgroundWorker, whose DoWork waits briefly and then queues the whole build on the dispatcher,
 * so data access and element creation both run on the UI thread. The flag
 * databaseConnectionAvailable serves as the busy guard between the start of a load and the end of
 * its build. layoutCompleted and externalRefreshIsRunning keep control events from starting loads
 * during setup and master data refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VisualPrint;
using DorraVex.Screens.Popups;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System.IO;

namespace DorraVex.Screens
{
   public partial class TabItemProductionMain : UserControl
   {
      /// <summary>
      /// The day whose plan is shown. The date picker and the day buttons change it, and the
      /// dispatcher build reads it when it runs, not when the load was requested.
      /// </summary>
      private DateTime CurrentDay = DateTime.Today;
      /// <summary>
      /// Set by the first Loaded event. Until then, the selection and date handlers start no load
      /// and showLoadingPopup leaves the panels as they are.
      /// </summary>
      private bool layoutCompleted = false;
      /// <summary>
      /// False until the first worker has run. It selects the longer first delay in DoWork, and
      /// loadDataBySuperordinateInitEvent starts a load only while it is still false. It is written
      /// on the worker thread.
      /// </summary>
      private bool initializationLoadDone = false;
      /// <summary>
      /// Id of the Mandator record whose name, address and logo head the delivery note.
      /// </summary>
      private int CurrentMandatorId = 1;
      /// <summary>
      /// Busy flag for loads. deactivateHeaderControls clears it and activateHeaderControls sets it
      /// again, so loadDishplanAsync starts no second worker while a build is pending.
      /// </summary>
      private bool databaseConnectionAvailable = true;
      /// <summary>
      /// Holds the window created by showDishplanPrintPopup.
      /// </summary>
      private DishplanPrintPopupWindow DishplanPrintPopupWindow;
      /// <summary>
      /// True while refreshMasterData replaces and reselects the combo box items, so the
      /// SelectionChanged events this causes start no load.
      /// </summary>
      private bool externalRefreshIsRunning = false;
      /// <summary>
      /// Tab control of the view currently shown. Its selected index is carried over to the next
      /// build, and its selected tab is what the print button prints.
      /// </summary>
      private TabControl GeneratedTabControl;


      public TabItemProductionMain ()
      {
         // The named XAML elements exist only after InitializeComponent. The next line makes this
         // instance reachable through the application object's TabItemProductionMain property,
         // which is how the public methods below can be called from elsewhere.
         this.InitializeComponent();
         ((DorraVexApplication) Application.Current).TabItemProductionMain = this;
      }


      /// <summary>
      /// Rebuilds the meal type list when part is null or names meal types or their categories; any
      /// other value does nothing. The selection changes made here start no load, because
      /// externalRefreshIsRunning is set around them. The reload of the view is left to the caller,
      /// for example through loadProductionDay.
      /// </summary>
      public void refreshMasterData (string part)
      {
         PersistenceManager pManager = ((DorraVexApplication) Application.Current).PersistenceManager;
         int index = this.MealTypeComboBox.SelectedIndex;

         if (part == null || part == "MealTypes" || part == "MealTypeCategories")
         {
            this.externalRefreshIsRunning = true;
            this.initializeMealTypes();

            // Restores the previous position when the new list still has that many entries,
            // otherwise falls back to the first one. For example, index 3 with five new items
            // stays 3, while index 3 with two items becomes 0.
            if (this.MealTypeComboBox.Items.Count > index)
            {
               this.MealTypeComboBox.SelectedIndex = index;
            }

            else
            {
               this.MealTypeComboBox.SelectedIndex = 0;
            }

            this.externalRefreshIsRunning = false;
         }
      }


      public void loadDataBySuperordinateInitEvent()
      {
         if (!this.initializationLoadDone)
         {
            this.initializeDishplan();
         }
      }


      /// <summary>
      /// Fills the combo box with every category first, then every single meal type, in one flat
      /// list grouped by the Category string, so the two kinds of entry appear in separate groups.
      /// Category also tells apart a category and a meal type that share the same Id.
      /// getMealTypesForViewByCurrentGroupBoxSelection relies on this, because it reads the
      /// selected item rather than only the selected value.
      /// </summary>
      private void initializeMealTypes ()
      {
         int index = this.MealTypeComboBox.SelectedIndex;
         MealMasterDataManager manager = ((DorraVexApplication) Application.Current).PersistenceManager.GetMealMasterDataManager();
         List<GroupedMealType> groupedMealTypeList = new List<GroupedMealType>();

         foreach (MealTypeCategory category in manager.GetAllMealTypeCategories())
         {
            GroupedMealType groupedMealType = new GroupedMealType();
            groupedMealType.Id = category.Id;
            groupedMealType.Name = category.Name;
            groupedMealType.Category = GroupedMealType.MEALTYPE_GROUP_HEADLINE;
            groupedMealTypeList.Add(groupedMealType);
         }
         
         foreach (MealType mealType in manager.GetAllMealTypes())
         {
            GroupedMealType groupedMealType = new GroupedMealType();
            groupedMealType.Id = mealType.Id;
            groupedMealType.Name = mealType.Name;
            groupedMealType.Category = GroupedMealType.MEALTYPE_SINGLE_HEADLINE;
            groupedMealTypeList.Add(groupedMealType);
         }

         // Without sort descriptions, the view orders groups by the first item carrying each
         // Category value, so the category group, added first, appears above the group of single
         // meal types.
         ListCollectionView collection = new ListCollectionView(groupedMealTypeList);
         collection.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
         this.MealTypeComboBox.ItemsSource = collection;
         this.MealTypeComboBox.DisplayMemberPath = "Name";
         this.MealTypeComboBox.SelectedValuePath = "Id";

         // The first entry is selected only when nothing or the first entry was selected before
         // the rebuild. Any other earlier index is left to the caller, as refreshMasterData
         // restores it afterwards.
         if (collection.Count > 0 && index <= 0)
         { 
            this.MealTypeComboBox.SelectedIndex = 0;
         }
      }


      private void initializeDishplan()
      {
         this.loadDishplanAsync();
      }


      /// <summary>
      /// Loaded can fire again whenever the control re-enters the visual tree, so this guard keeps
      /// setup to the first time. layoutCompleted is still false while the combo box and the date
      /// picker are filled, so their change handlers ignore these changes and no load starts here.
      /// The first load comes from loadDataBySuperordinateInitEvent instead.
      /// </summary>
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         if (!this.layoutCompleted)
         {
            this.initializeMealTypes();
            this.CurrentDayDatePicker.SelectedDate = this.CurrentDay;
            this.layoutCompleted = true;
         }
      }


      /// <summary>
      /// Starts a load for any real selection once setup is done. A SelectedIndex of -1, as while
      /// items are being replaced, is ignored.
      /// </summary>
      private void MealTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (this.layoutCompleted && !this.externalRefreshIsRunning && this.MealTypeComboBox.SelectedIndex > -1)
         {
            this.loadDishplanAsync();
         }
      }


      private void CurrentDayDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
      {
         // This handler also runs when the day buttons set SelectedDate. It then starts the load
         // itself, and the button's own later call finds the busy flag cleared and returns without
         // starting a second worker.
         if (this.layoutCompleted && this.CurrentDayDatePicker.SelectedDate.HasValue)
         {
            // The cast expects a date; a cleared picker is ignored and the current day is kept.
            this.CurrentDay = (DateTime)this.CurrentDayDatePicker.SelectedDate;
            this.loadDishplanAsync();
         }
      }


      /// <summary>
      /// Sets the picker before loading. Its SelectedDateChanged handler starts the load, so the
      /// call below returns early while that load is pending. The day buttons are not disabled
      /// during a load, so a click at that time only moves CurrentDay and the picker. The pending
      /// build then uses whatever CurrentDay holds when it runs.
      /// </summary>
      private void DayBackwardButton_Click(object sender, RoutedEventArgs e)
      {
         this.CurrentDay = this.CurrentDay.AddDays(-1.0);
         this.CurrentDayDatePicker.SelectedDate = this.CurrentDay;
         this.loadDishplanAsync();
      }


      /// <summary>
      /// Same sequence as the backward step with one day added, for example Friday becomes
      /// Saturday; the picker's change handler starts the load.
      /// </summary>
      private void DayForwardButton_Click(object sender, RoutedEventArgs e)
      {
         this.CurrentDay = this.CurrentDay.AddDays(1.0);
         this.CurrentDayDatePicker.SelectedDate = this.CurrentDay;
         this.loadDishplanAsync();
      }


      /// <summary>
      /// Prints the content of the selected tab, which createProductionVisual always builds as a
      /// StackPanel. Nothing happens before the first view exists, or once the stored tab control
      /// is no longer inside MainPart.
      /// </summary>
      private void PrintCalendarWeekButton_Click(object sender, RoutedEventArgs e)
      {
         if (this.GeneratedTabControl == null || !this.MainPart.IsAncestorOf(this.GeneratedTabControl))
         {
            return;
         }

         VisualPrintDialog Print = new VisualPrintDialog((StackPanel) this.GeneratedTabControl.SelectedContent);
         Print.ShowDialog();

         // After each print, MainPart's bottom margin alternates between 0 and 1
         // device-independent pixel; the top margin stays 17.
         if (this.MainPart.Margin.Bottom == 0)
         {
            this.MainPart.Margin = new Thickness(0.0, 17.0, 0.0, 1.0);
         }

         else
         {
            this.MainPart.Margin = new Thickness(0.0, 17.0, 0.0, 0.0);
         }
      }


      private void RefreshCalendarWeekButton_Click(object sender, RoutedEventArgs e)
      {
         this.loadDishplanAsync();
      }


      /// <summary>
      /// Single path for every load. While the busy flag is false, calls are dropped rather than
      /// queued. The worker has no completion handler; the end of the dispatcher callback in DoWork
      /// restores the controls and the flag.
      /// </summary>
      private void loadDishplanAsync()
      {
         if (this.databaseConnectionAvailable)
         {
            this.deactivateHeaderControls();
            this.showLoadingPopup();
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(this.SetDishplanByBackgroundWorker_DoWork);
            worker.RunWorkerAsync();
         }
      }


      /// <summary>
      /// Public way to reload the current day with the current meal type selection; it follows the
      /// same busy rules as every other load.
      /// </summary>
      public void loadProductionDay()
      {
         this.loadDishplanAsync();
      }


      /// <summary>
      /// Runs on a thread-pool thread. The sleep of 300 ms on the first load and 100 ms afterwards
      /// delays the build, so the loading panel switched on by showLoadingPopup can be rendered
      /// before the UI thread is occupied. Everything else is queued with BeginInvoke, because the
      /// combo box and all new elements belong to the dispatcher thread. As a consequence, the
      /// persistence calls inside the callback also run on the UI thread.
      /// </summary>
      private void SetDishplanByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         if (!this.initializationLoadDone)
         {
            System.Threading.Thread.Sleep(300);
            // Written on the worker thread. A call to loadDataBySuperordinateInitEvent that
            // arrives before this line runs still sees false.
            this.initializationLoadDone = true;
         }

         else
         {
            System.Threading.Thread.Sleep(100);
         }

         this.Dispatcher.BeginInvoke(
                           new Action(delegate ()
                           {
                              // Selection and CurrentDay are read when the callback runs, not when
                              // the load was started.
                              ICollection<MealType> mealTypesForView = this.getMealTypesForViewByCurrentGroupBoxSelection((GroupedMealType) this.MealTypeComboBox.SelectedItem);
                              StackPanel generatedProductionView = new StackPanel();
                              this.createProductionVisual(this.CurrentDay, mealTypesForView, generatedProductionView);

                              // Only the first child is replaced, so MainPart is expected to hold
                              // nothing but the generated view. When the selection yields no meal
                              // types, the new StackPanel stays empty and the old view is still
                              // removed.
                              if (this.MainPart.Children.Count > 0)
                              {
                                 this.MainPart.Children.RemoveAt(0);
                              }

                              this.MainPart.Children.Add(generatedProductionView);
                              // These two calls end the load. If they are not reached, the
                              // controls stay disabled and the busy flag stays cleared, so every
                              // later call to loadDishplanAsync returns without doing anything.
                              this.hideLoadingPopup();
                              this.activateHeaderControls(); 
                           }
                           )
         );
      }


      /// <summary>
      /// Builds the tab control for one day and hands each tab panel to its create method. An empty
      /// meal type list returns at once, leaving Visual empty and GeneratedTabControl unchanged.
      /// The previous selected index is copied onto the new control, so changing day or meal type
      /// keeps the same tab open. Tabs come in a fixed order: meals overview 0, component overview
      /// 1, production plan 2 and picking list 3.
      /// </summary>
      private void createProductionVisual (DateTime day, ICollection<MealType> mealTypes, StackPanel Visual)
      {
         if (mealTypes == null || mealTypes.Count == 0)
         {
            return;
         }

         int selectedTabIndex = 0;

         if(this.GeneratedTabControl != null)
         {
            selectedTabIndex = this.GeneratedTabControl.SelectedIndex;
         }

         TabControl TabControlProduction = new TabControl();
         this.GeneratedTabControl = TabControlProduction;
         TabControlProduction.SelectedIndex = selectedTabIndex;
         // FindResource throws when a key is missing, so the StandardTabControl and
         // StandardTabItem styles must be reachable from this control.
         TabControlProduction.Style = (Style) this.FindResource("StandardTabControl");

         //TabHeaders
         //Overview of Meals for current cafeteria period
         StackPanel ProductionViewOverviewMeals = new StackPanel();
         ProductionViewOverviewMeals.Margin = new Thickness(20.0, 0.0, 0.0, 0.0);
         TabItem TabProductionOverviewMeals = new TabItem();
         TabProductionOverviewMeals.Style = (Style) this.FindResource("StandardTabItem");
         TabProductionOverviewMeals.Header = "Überblick Menüs";
         TabProductionOverviewMeals.Content = ProductionViewOverviewMeals;
         TabControlProduction.Items.Add(TabProductionOverviewMeals);

         //Overview of needed quantities for current cafeteria period
         StackPanel ProductionViewOverviewDishCalculations = new StackPanel();
         ProductionViewOverviewDishCalculations.Margin = new Thickness(20.0, 0.0, 0.0, 0.0);
         TabItem TabProductionOverviewDishCalculations = new TabItem();
         TabProductionOverviewDishCalculations.Style = (Style) this.FindResource("StandardTabItem");
         TabProductionOverviewDishCalculations.Header = "Überblick Komponenten";
         TabProductionOverviewDishCalculations.Content = ProductionViewOverviewDishCalculations;
         TabControlProduction.Items.Add(TabProductionOverviewDishCalculations);

         //Production tab
         StackPanel ProductionViewProduction = new StackPanel();
         ProductionViewProduction.Margin = new Thickness(20.0, 0.0, 0.0, 0.0);
         TabItem TabProduction = new TabItem();
         TabProduction.Style = (Style) this.FindResource("StandardTabItem");
         TabProduction.Header = "Produktionsplan";
         TabProduction.Content = ProductionViewProduction;
         TabControlProduction.Items.Add(TabProduction);

         //Picking list tab
         StackPanel ProductionViewPickingList = new StackPanel();
         ProductionViewPickingList.Margin = new Thickness(20.0, 0.0, 0.0, 0.0);
         TabItem TabPickingLIst = new TabItem();
         TabPickingLIst.Style = (Style) this.FindResource("StandardTabItem");
         TabPickingLIst.Header = "Kommissionierliste";
         TabPickingLIst.Content = ProductionViewPickingList;
         TabControlProduction.Items.Add(TabPickingLIst);

         //Delivery Note tab
         StackPanel ProductionViewDeliveryNote = new StackPanel();
         ProductionViewDeliveryNote.Margin = new Thickness(20.0, 0.0, 0.0, 0.0);
         TabItem TabDeliveryNote = new TabItem();
         TabDeliveryNote.Style = (Style) this.FindResource("StandardTabItem");
         TabDeliveryNote.Header = "Lieferschein";
         TabDeliveryNote.Content = ProductionViewDeliveryNote;

         // The delivery note tab is always created but attached and filled only for a single meal
         // type, because the note takes its address and its meals from that one type. For a
         // category with several types, the index 4 does not exist.
         if (mealTypes.Count == 1)
         {
            TabControlProduction.Items.Add(TabDeliveryNote); 
         }

         // The tab control is attached first and the panels filled afterwards. Each create method
         // only appends children to the panel it is given.
         Visual.Children.Add(TabControlProduction);
         this.createMealsOverviewVisual(day, mealTypes, ProductionViewOverviewMeals);
         this.createProductionOverviewVisual(day, mealTypes, ProductionViewOverviewDishCalculations);
         this.createProductionPlanVisual(day, mealTypes, ProductionViewProduction);
         this.createPickingListVisual(day, mealTypes, ProductionViewPickingList, true);


         if (mealTypes.Count == 1)
         {
            this.createDeliveryNoteVisual(day, mealTypes, ProductionViewDeliveryNote);  
         }

      }


      /// <summary>
      /// Renders one horizontal row per meal type. The left cell holds the summed portion count and
      /// the type name. It is followed by one column per meal label of that type, showing the
      /// label, the portion count of that day's meal and the meal's export name.
      /// </summary>
      private void createMealsOverviewVisual(DateTime day, ICollection<MealType> mealTypes, StackPanel Visual)
      {
         PersistenceManager pManager = ((DorraVexApplication) Application.Current).PersistenceManager;
         MealMasterDataManager mealManager = pManager.GetMealMasterDataManager();

         Border borderProductionPlanHeader = new Border();
         borderProductionPlanHeader.Style = (Style) this.FindResource("ProductionHeaderBorder");
         StackPanel spProductionPlanHeader = new StackPanel();
         spProductionPlanHeader.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
         borderProductionPlanHeader.Child = spProductionPlanHeader;

         string daySelectionFormattedString = "Überblick: Menüs für " + day.ToString("dddd, dd. MMMM");
         TextBlock tbHeader = this.getTextBlock(daySelectionFormattedString, "TabContentHeadline");
         tbHeader.FontSize = 20.0;
         tbHeader.Margin = new Thickness(0.0, 8.0, 0.0, 0.0);
         tbHeader.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
         spProductionPlanHeader.Children.Add(tbHeader);
         Visual.Children.Add(borderProductionPlanHeader);

         Border borderMeal = new Border();
         borderMeal.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
         borderMeal.Margin = new Thickness(0.0, 0.0, 0.0, 20.0);
         borderMeal.BorderThickness = new Thickness(2.0, 1.0, 0.0, 0.0);
         borderMeal.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
         borderMeal.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
         StackPanel spMealOverall = new StackPanel();
         borderMeal.Child = spMealOverall;

         // Meals of the day are indexed by their label Id. If several meals share a label, the
         // last one enumerated replaces the earlier ones.
         ICollection<Meal> exisitingMeals = pManager.GetMealMasterDataManager().GetMealsByTimespan(day, day, null);
         Dictionary<int, Meal> mealsHashMap = new Dictionary<int, Meal>();
         foreach (Meal meal in exisitingMeals)
         {
            mealsHashMap[meal.MealLabel.Id] = meal;
         }

         foreach (MealType mealType in mealTypes)
         {
            StackPanel spMeal = new StackPanel();
            spMeal.HorizontalAlignment = HorizontalAlignment.Left;
            spMeal.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
            spMeal.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            spMeal.Orientation = Orientation.Horizontal;
            spMealOverall.Children.Add(spMeal);

            StackPanel spMealType = new StackPanel();
            spMealType.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            spMealType.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
            spMealType.Margin = new Thickness(0.0, 0.0, 2.0, 2.0);
            spMealType.Orientation = Orientation.Vertical;
            spMeal.Children.Add(spMealType);

            // Placeholder for the type total. Its text is set after the label loop, once the sums
            // are known.
            TextBlock tbMealCount = this.getTextBlock("", "TableHeaderFlexible");
            tbMealCount.Margin = new Thickness(0.0, 30.0, 0.0, 0.0);
            tbMealCount.TextWrapping = TextWrapping.Wrap;
            tbMealCount.TextAlignment = TextAlignment.Center;
            tbMealCount.Width = 100;
            spMealType.Children.Add(tbMealCount);

            TextBlock tbMealType = this.getTextBlock(mealType.Name, "TableHeaderFlexible");
            tbMealType.TextWrapping = TextWrapping.Wrap;
            tbMealType.Width = 100;
            spMealType.Children.Add(tbMealType);


            // Large and small portion sums for this meal type only, restarting at zero for each
            // type.
            ICollection<MealLabel> mealLabels = mealManager.GetAllMealLabels(mealType);
            int sumPS1 = 0;
            int sumPS2 = 0;

            foreach (MealLabel mealLabel in mealLabels)
            {
               StackPanel spMealLabel = new StackPanel();
               spMealLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
               spMealLabel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
               spMealLabel.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
               spMealLabel.Orientation = Orientation.Vertical;

               // Label names longer than 12 characters are cut to 12 plus "...".
               tbMealType = this.getTextBlock(this.cutString(mealLabel.Name, 12), "TableHeaderFlexible");
               tbMealType.TextWrapping = TextWrapping.Wrap;
               tbMealType.TextAlignment = TextAlignment.Center;
               tbMealType.Width = 140;
               spMealLabel.Children.Add(tbMealType);
               spMeal.Children.Add(spMealLabel);

               StackPanel spMealLabelContent = new StackPanel();
               spMealLabelContent.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
               spMealLabelContent.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
               spMealLabelContent.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
               spMealLabelContent.Orientation = Orientation.Vertical;
               spMealLabel.Children.Add(spMealLabelContent);

               string menuName = "";
               string currentMealFormattedString = "";
               if (mealsHashMap.ContainsKey(mealLabel.Id) == true)
               {
                  Meal currentMeal = mealsHashMap[mealLabel.Id];
                  menuName = currentMeal.ExportName;

                  // Only the first meal component is read for the counts. A meal without
                  // components shows an empty count and adds nothing to the sums.
                  if (currentMeal.MealComponentsList != null && currentMeal.MealComponentsList.Count > 0)
                  {
                     MealComponent mealComp = currentMeal.MealComponentsList.ElementAt(0);

                     // Shows just the large count when there are no small portions, for example
                     // "30", and both otherwise, for example "30 / 5".
                     if (mealComp.PortionSize2Count == 0)
                     {
                        currentMealFormattedString = mealComp.PortionSize1Count.ToString() ?? "";
                     }

                     else
                     {
                        currentMealFormattedString = mealComp.PortionSize1Count.ToString() + " / " + mealComp.PortionSize2Count.ToString();
                     }

                     // Only labels with IsActiveForTotalMealSum equal to 1 add to the type total.
                     // The others still show their count, but in light italic type.
                     if (mealLabel.IsActiveForTotalMealSum == 1)
                     {
                        sumPS1 += mealComp.PortionSize1Count;
                        sumPS2 += mealComp.PortionSize2Count;
                     }
                  }
               }

               tbMealType = this.getTextBlock(currentMealFormattedString, "TableContentFieldFlexible");

               if (mealLabel.IsActiveForTotalMealSum == 1)
               {
                  tbMealType.FontWeight = FontWeights.DemiBold;
               }

               else
               {
                  tbMealType.FontWeight= FontWeights.ExtraLight;
                  tbMealType.FontStyle = FontStyles.Italic;
               }

               tbMealType.TextAlignment = TextAlignment.Center;
               tbMealType.TextWrapping = TextWrapping.Wrap;
               tbMealType.Width = 140;
               spMealLabelContent.Children.Add(tbMealType);

               // Export names over 80 characters are cut. The fixed height of 100 gives every
               // label column in the row the same name cell height.
               tbMealType = this.getTextBlock(this.cutString(menuName, 80), "TableContentFieldFlexible");
               tbMealType.Height = 100;
               tbMealType.TextWrapping = TextWrapping.Wrap;
               tbMealType.Width = 140;
               spMealLabelContent.Children.Add(tbMealType);
            }

            // Worked example: two active labels with 30/0 and 20/5 give "50 / 5", while 30/0 and
            // 20/0 give "50". When both sums are zero, the cell stays empty.
            if (sumPS1 > 0 || sumPS2 > 0)
            {
               if (sumPS2 == 0)
               {
                  tbMealCount.Text = sumPS1.ToString() ?? "";
               }

               else
               {
                  tbMealCount.Text = sumPS1.ToString() + " / " + sumPS2.ToString();
               }
            }
         }

         Visual.Children.Add(borderMeal);
      }


      /// <summary>
      /// Renders a table with one row per dish calculation. Each row has a large and a small column
      /// per meal type and a final total pair. Components come from GetMealComponentsByDay, and
      /// only adjacent entries with the same DishCalculation.Id are merged, so the order that call
      /// returns decides the grouping. When there are no components, only the header is shown.
      /// </summary>
      private void createProductionOverviewVisual(DateTime day, ICollection<MealType> mealTypes, StackPanel Visual)
      {
         PersistenceManager pManager = ((DorraVexApplication) Application.Current).PersistenceManager;
         MealMasterDataManager dataManager = pManager.GetMealMasterDataManager();

         Border borderProductionPlanHeader = new Border();
         borderProductionPlanHeader.Style = (Style) this.FindResource("ProductionHeaderBorder");
         StackPanel spProductionPlanHeader = new StackPanel();
         spProductionPlanHeader.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
         borderProductionPlanHeader.Child = spProductionPlanHeader;
         string daySelectionFormattedString = "Überblick: Produktion für " + day.ToString("dddd, dd. MMMM");
         TextBlock tbHeader = this.getTextBlock(daySelectionFormattedString, "TabContentHeadline");
         tbHeader.FontSize = 20.0;
         tbHeader.Margin = new Thickness(0.0, 8.0, 0.0, 0.0);
         tbHeader.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
         spProductionPlanHeader.Children.Add(tbHeader);
         Visual.Children.Add(borderProductionPlanHeader);

         ICollection<MealComponent> mealComponents = dataManager.GetMealComponentsByDay(day, mealTypes);

         if (mealComponents.Count > 0)
         {
            Border borderMealDishCalculations = new Border();
            borderMealDishCalculations.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            borderMealDishCalculations.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            borderMealDishCalculations.BorderThickness = new Thickness(2.0, 1.0, 0.0, 0.0);
            borderMealDishCalculations.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
            borderMealDishCalculations.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
            StackPanel spMealDishCalculations = new StackPanel();
            borderMealDishCalculations.Child = spMealDishCalculations;

            StackPanel spMealHeader = new StackPanel();
            spMealHeader.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            spMealHeader.Orientation = Orientation.Horizontal;

            TextBlock tbDishCalculation = null;
            // Blank white cell above the 200 wide component name column, so the meal type headers
            // line up with their value columns.
            tbDishCalculation = this.getTextBlock("", "TableHeaderFlexible");
            tbDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            tbDishCalculation.Width = 200;
            spMealHeader.Children.Add(tbDishCalculation);

            foreach (MealType mealType in mealTypes)
            {
               tbDishCalculation = this.getTextBlock(mealType.Name, "TableHeaderFlexible");
               tbDishCalculation.TextAlignment = TextAlignment.Center;
               tbDishCalculation.Width = 152;
               tbDishCalculation.TextWrapping = TextWrapping.Wrap;
               spMealHeader.Children.Add(tbDishCalculation);
            }

            tbDishCalculation = this.getTextBlock("Gesamt", "TableHeaderFlexible");
            tbDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            tbDishCalculation.TextAlignment = TextAlignment.Center;
            tbDishCalculation.Width = 152;
            tbDishCalculation.TextWrapping = TextWrapping.Wrap;
            spMealHeader.Children.Add(tbDishCalculation);
            spMealDishCalculations.Children.Add(spMealHeader);

            StackPanel spMealPortionsLabel = new StackPanel();
            spMealPortionsLabel.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            spMealPortionsLabel.Orientation = Orientation.Horizontal;
            tbDishCalculation = this.getTextBlock("Komponente", "TableHeader");
            tbDishCalculation.TextWrapping = TextWrapping.Wrap;
            tbDishCalculation.Width = 200;
            spMealPortionsLabel.Children.Add(tbDishCalculation);

            // For each meal type, a "groß" and a "klein" cell of width 75 sit under that type's
            // 152 wide header, in the same order as the header loop above.
            foreach (MealType mealType in mealTypes)
            {
               tbDishCalculation = this.getTextBlock("groß", "TableHeader");
               tbDishCalculation.Width = 75;
               tbDishCalculation.TextAlignment = TextAlignment.Center;
               spMealPortionsLabel.Children.Add(tbDishCalculation);

               tbDishCalculation = this.getTextBlock("klein", "TableHeader");
               tbDishCalculation.Width = 75;
               tbDishCalculation.TextAlignment = TextAlignment.Center;
               spMealPortionsLabel.Children.Add(tbDishCalculation);
            }

            tbDishCalculation = this.getTextBlock("groß", "TableHeader");
            tbDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            tbDishCalculation.Width = 75;
            tbDishCalculation.TextAlignment = TextAlignment.Center;
            spMealPortionsLabel.Children.Add(tbDishCalculation);

            tbDishCalculation = this.getTextBlock("klein", "TableHeader");
            tbDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            tbDishCalculation.Width = 75;
            tbDishCalculation.TextAlignment = TextAlignment.Center;
            spMealPortionsLabel.Children.Add(tbDishCalculation);
            spMealDishCalculations.Children.Add(spMealPortionsLabel);

            float portionSize1Count = 0;
            float portionSize2Count = 0;

            // Per-row sums keyed by meal type name plus "_PS1" or "_PS2". Meal types with
            // identical names therefore share one column value.
            Dictionary<string, int> mealTypesSums = new Dictionary<string, int>();

            for (int i = 0; i < mealComponents.Count; i++)
            {
               MealComponent mealComponent = mealComponents.ElementAt(i);
               string portionSizeKey1 = mealComponent.Meal.MealLabel.MealType.Name + "_PS1";
               string portionSizeKey2 = mealComponent.Meal.MealLabel.MealType.Name + "_PS2";

               // The first component of a type in the row sets both keys; later ones of the same
               // type add to them.
               if (mealTypesSums.ContainsKey(portionSizeKey1) == false)
               {
                  mealTypesSums[portionSizeKey1] = mealComponent.PortionSize1Count;
                  mealTypesSums[portionSizeKey2] = mealComponent.PortionSize2Count;
               }

               else
               {
                  mealTypesSums[portionSizeKey1] += mealComponent.PortionSize1Count;
                  mealTypesSums[portionSizeKey2] += mealComponent.PortionSize2Count;
               }

               portionSize1Count += mealComponent.PortionSize1Count;
               portionSize2Count += mealComponent.PortionSize2Count;

               // Closes the current row at the last component, or when the next component belongs
               // to another dish calculation. Example: A for type X with 10/0, A for type Y with
               // 5/2, then B for X with 3/0. This gives row A with X 10/0, Y 5/2 and total 15/2,
               // and row B with X 3/0, Y 0/0 and total 3/0.
               if ((i + 1) >= mealComponents.Count || mealComponents.ElementAt(i + 1).DishCalculation.Id != mealComponents.ElementAt(i).DishCalculation.Id || (i + 1) == mealComponents.Count)
               {
                  StackPanel spDishCalculation = new StackPanel();
                  spDishCalculation.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                  spDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                  spDishCalculation.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                  spDishCalculation.Orientation = Orientation.Horizontal;

                  tbDishCalculation = this.getTextBlock(mealComponent.DishCalculation.Name, "TableContentFieldFlexible");
                  tbDishCalculation.TextWrapping = TextWrapping.Wrap;
                  tbDishCalculation.Width = 200;
                  spDishCalculation.Children.Add(tbDishCalculation);

                  foreach (MealType mealType in mealTypes)
                  {
                     string mealTypeKey1 = mealType.Name + "_PS1";
                     string mealTypeKey2 = mealType.Name + "_PS2";
                     string qtyPS1;
                     string qtyPS2;

                     // A meal type that had no component in this row shows "0" in both of its
                     // cells.
                     if (mealTypesSums.ContainsKey(mealTypeKey1) == false)
                     {
                        qtyPS1 = "0";
                     }

                     else
                     {
                        qtyPS1 = mealTypesSums[mealTypeKey1].ToString() ?? "";
                     }

                     tbDishCalculation = this.getTextBlock(qtyPS1, "TableContentFieldFlexible");
                     tbDishCalculation.Width = 75;
                     tbDishCalculation.TextAlignment = TextAlignment.Right;
                     spDishCalculation.Children.Add(tbDishCalculation);

                     if (mealTypesSums.ContainsKey(mealTypeKey2) == false)
                     {
                        qtyPS2 = "0";
                     }

                     else
                     {
                        qtyPS2 = mealTypesSums[mealTypeKey2].ToString() ?? "";
                     }

                     tbDishCalculation = this.getTextBlock(qtyPS2, "TableContentFieldFlexible");
                     tbDishCalculation.Width = 75;
                     tbDishCalculation.TextAlignment = TextAlignment.Right;
                     spDishCalculation.Children.Add(tbDishCalculation);
                  }

                  // The bold totals are float sums of the counts; a whole value such as 15 prints
                  // without decimals.
                  tbDishCalculation = this.getTextBlock(portionSize1Count.ToString() ?? "", "TableContentFieldFlexible");
                  tbDishCalculation.FontWeight = FontWeights.DemiBold;
                  tbDishCalculation.Width = 75;
                  tbDishCalculation.TextAlignment = TextAlignment.Right;
                  spDishCalculation.Children.Add(tbDishCalculation);

                  tbDishCalculation = this.getTextBlock(portionSize2Count.ToString() ?? "", "TableContentFieldFlexible");
                  tbDishCalculation.FontWeight = FontWeights.DemiBold;
                  tbDishCalculation.Width = 75;
                  tbDishCalculation.TextAlignment = TextAlignment.Right;
                  spDishCalculation.Children.Add(tbDishCalculation);
                  spMealDishCalculations.Children.Add(spDishCalculation);

                  // The sums start empty again, so the next row counts only its own components.
                  mealTypesSums = new Dictionary<string, int>();
                  portionSize1Count = 0;
                  portionSize2Count = 0;
               }
            }

            Visual.Children.Add(borderMealDishCalculations);
         }
      }


      /// <summary>
      /// Renders the production plan. A header holds the day and the selected meal type names.
      /// Then, for each dish calculation, a block shows its summed portions, the release quantity,
      /// an expander listing the needed article amounts and, when present, the preparation text.
      /// Category headlines and the merging of adjacent components both follow the order returned
      /// by GetMealComponentsByDay.
      /// </summary>
      private void createProductionPlanVisual(DateTime day, ICollection<MealType> mealTypes, StackPanel Visual)
      {
         PersistenceManager pManager = ((DorraVexApplication) Application.Current).PersistenceManager;
         MealMasterDataManager manager = pManager.GetMealMasterDataManager();
         DateTime currentDay = day;

         // This loop makes a single pass with i equal to 1, so exactly one day, starting at day,
         // is rendered.
         for (int i = 1; i < 2; i++)
         {
            Border borderProductionPlanHeader = new Border();
            borderProductionPlanHeader.Style = (Style) this.FindResource("ProductionHeaderBorder");
            StackPanel spProductionPlanHeader = new StackPanel();
            spProductionPlanHeader.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            borderProductionPlanHeader.Child = spProductionPlanHeader;
            string daySelectionFormattedString = "Produktionsplan für " + currentDay.ToString("dddd, dd. MMMM") + ":";
            TextBlock tbHeader = this.getTextBlock(daySelectionFormattedString, "TabContentHeadline");
            tbHeader.FontSize = 20.0;
            tbHeader.Margin = new Thickness(0.0, 8.0, 0.0, 0.0);
            tbHeader.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            spProductionPlanHeader.Children.Add(tbHeader);

            string mealTypesAsString = "";

            // Joins the names with ", " and adds nothing after the last one, for example "A, B,
            // C".
            for (int j = 0; j < mealTypes.Count; j++)
            {
               if (j != mealTypes.Count - 1)
               {
                  mealTypesAsString += mealTypes.ElementAt(j).Name + ", ";
               }

               else
               {
                  mealTypesAsString += mealTypes.ElementAt(j).Name;
               }
            }

            tbHeader = this.getTextBlock(mealTypesAsString, "TabContentHeadline");
            tbHeader.Margin = new Thickness(0.0, 8.0, 0.0, 0.0);
            tbHeader.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            spProductionPlanHeader.Children.Add(tbHeader);
            Visual.Children.Add(borderProductionPlanHeader);

            ICollection<MealComponent> mealComponents = manager.GetMealComponentsByDay(currentDay, mealTypes);
            float portionSize1Count = 0;
            float portionSize2Count = 0;

            Border borderMealDishCalculations = new Border();
            borderMealDishCalculations.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            borderMealDishCalculations.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
            StackPanel spMealDishCalculations = new StackPanel();
            borderMealDishCalculations.Child = spMealDishCalculations;

            // Starts at 0, so the first component gets a category headline unless its category Id
            // is 0. After that, a headline appears whenever a component's category Id differs from
            // the previous one's.
            int tmpDishCategoryId = 0;
            for (int j = 0; j < mealComponents.Count; j++)
            {
               MealComponent mealComponent = mealComponents.ElementAt(j);

               if (tmpDishCategoryId != mealComponent.DishCalculation.DishCategory.Id)
               {
                  tmpDishCategoryId = mealComponent.DishCalculation.DishCategory.Id;
                  TextBlock tbDishCategory = this.getTextBlock(mealComponent.DishCalculation.DishCategory.Name, "TabContentHeadline");
                  tbDishCategory.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                  spMealDishCalculations.Children.Add(tbDishCategory);
               }

               portionSize1Count += mealComponent.PortionSize1Count;
               portionSize2Count += mealComponent.PortionSize2Count;

               // Same row-closing rule as in the component overview: a block is drawn once the run
               // of one dish calculation ends.
               if ((j + 1) >= mealComponents.Count || mealComponents.ElementAt(j + 1).DishCalculation.Id != mealComponents.ElementAt(j).DishCalculation.Id || (j + 1) == mealComponents.Count)
               {
                  Border borderDishCalculation = new Border();
                  borderDishCalculation.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                  borderDishCalculation.CornerRadius = new CornerRadius(0.0);
                  borderDishCalculation.Margin = new Thickness(0.0, 12.0, 0.0, 15.0);
                  borderDishCalculation.BorderThickness = new Thickness(2.0, 2.0, 0.0, 0.0);
                  borderDishCalculation.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
                  borderDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
                  StackPanel spDishCalculationOverall = new StackPanel();
                  borderDishCalculation.Child = spDishCalculationOverall;

                  StackPanel spDishCalculationHead = new StackPanel();
                  spDishCalculationHead.Orientation = Orientation.Horizontal;
                  spDishCalculationOverall.Children.Add(spDishCalculationHead);

                  DockPanel dishCalculationPanel = new DockPanel();
                  dishCalculationPanel.Width = 515;
                  dishCalculationPanel.Margin = new Thickness(0.0, 0.0, 2.0, 2.0);
                  dishCalculationPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));

                  TextBlock tbDishCalculation = this.getTextBlock(mealComponent.DishCalculation.Name, "TableHeader");
                  tbDishCalculation.Margin = new Thickness(0.0);
                  DockPanel.SetDock(tbDishCalculation, Dock.Left);
                  dishCalculationPanel.Children.Add(tbDishCalculation);

                  StackPanel spDishCalculationIndicators = new StackPanel();
                  spDishCalculationIndicators.Margin = new Thickness(0.0);
                  spDishCalculationIndicators.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                  spDishCalculationIndicators.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                  spDishCalculationIndicators.Orientation = Orientation.Horizontal;
                  DockPanel.SetDock(spDishCalculationIndicators, Dock.Right);
                  dishCalculationPanel.Children.Add(spDishCalculationIndicators);

                  TextBlock tbSummaryHeader = this.getTextBlock("Portionen:  groß " + portionSize1Count.ToString(), "TableContentPlainSmall");
                  spDishCalculationIndicators.Children.Add(tbSummaryHeader);
                  TextBlock tbPartition = this.getTextBlock("-", "TableContentPlainSmall");
                  spDishCalculationIndicators.Children.Add(tbPartition);
                  TextBlock tbSummaryTotal = this.getTextBlock("klein " + portionSize2Count.ToString(), "TableContentPlainSmall");
                  spDishCalculationIndicators.Children.Add(tbSummaryTotal);

                  // Release quantity is portions divided by the releasing unit's calculation
                  // factor, times the portion size. Example: 40 large portions with PortionSize1
                  // 150 and factor 1000 give 40 / 1000 * 150 = 6. Adding 10 small portions with
                  // PortionSize2 100 adds 1, for a total of 7.
                  float packageSize1 = portionSize1Count / mealComponent.DishCalculation.ReleasingUnit.CalculationFactor * mealComponent.DishCalculation.PortionSize1;
                  float packageSize2 = portionSize2Count / mealComponent.DishCalculation.ReleasingUnit.CalculationFactor * mealComponent.DishCalculation.PortionSize2;
                  float packageSizeTotal = packageSize1 + packageSize2;
                  // Formatted with German number conventions, so the decimal separator is a comma,
                  // followed by the releasing unit's short name.
                  string sumFormattedForVisual = packageSizeTotal.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " " + mealComponent.DishCalculation.ReleasingUnit.ShortNameForCalculation;

                  StackPanel spProductionPlanOverall = new StackPanel();
                  Expander expanderDishCalculationInformation = new Expander();
                  // Starts expanded, so the article list is part of what is shown and printed.
                  expanderDishCalculationInformation.IsExpanded = true;
                  expanderDishCalculationInformation.Padding = new Thickness(0.0);
                  expanderDishCalculationInformation.Margin = new Thickness(0.0);

                  StackPanel spDishCalculationInformationHeader = new StackPanel();
                  spDishCalculationInformationHeader.Margin = new Thickness(0.0, -1.0, 0.0, -1.0);
                  spDishCalculationInformationHeader.Orientation = Orientation.Horizontal;
                  spDishCalculationInformationHeader.Children.Add(dishCalculationPanel);

                  TextBlock tbTempProdPlan = this.getTextBlock(sumFormattedForVisual, "TableHeader");
                  tbTempProdPlan.TextAlignment = TextAlignment.Right;
                  tbTempProdPlan.Margin = new Thickness(0.0, 0.0, 0.0, 2.0);
                  tbTempProdPlan.Width = 130;
                  spDishCalculationInformationHeader.Children.Add(tbTempProdPlan);
                  expanderDishCalculationInformation.Header = spDishCalculationInformationHeader;

                  StackPanel spDishCalculationInformationContent = new StackPanel();
                  spDishCalculationInformationContent.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                  expanderDishCalculationInformation.Content = spDishCalculationInformationContent;
                  spProductionPlanOverall.Children.Add(expanderDishCalculationInformation);

                  foreach (DishCalculationArticle dishcalcArticles in mealComponent.DishCalculation.DishCalculationArticlesList)
                  {
                     StackPanel spDishCalculationInformationHeaderContent = new StackPanel();
                     spDishCalculationInformationHeaderContent.Orientation = Orientation.Horizontal;
                     spDishCalculationInformationHeaderContent.Margin = new Thickness(-1.0, 0.0, -1.0, 0.0);
                     // Article amounts are divided by the article unit's factor, except for the
                     // dynamic unit type, which uses a factor of 1.
                     float articleCalcFcator = dishcalcArticles.Article.Unit.CalculationFactor;

                     if (dishcalcArticles.Article.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
                     {
                        articleCalcFcator = 1.0f;
                     }

                     // Scales each recipe quantity to the portions needed: quantity divided by
                     // unit factor, divided by the recipe's portion count, times the portions.
                     // Example: 2000 for 10 portions with factor 1000 and 40 large portions give
                     // 2000 / 1000 / 10 * 40 = 8.
                     float sumPS1 = (dishcalcArticles.ReleaseUnitQuantity1 / articleCalcFcator) / dishcalcArticles.DishCalculation.PortionCount * portionSize1Count;
                     float sumPS2 = (dishcalcArticles.ReleaseUnitQuantity2 / articleCalcFcator) / dishcalcArticles.DishCalculation.PortionCount * portionSize2Count;
                     float sumTotal = sumPS1 + sumPS2;
                     string articleIndentFormatted = dishcalcArticles.Article.Name;

                     TextBlock tbDishArticle = this.getTextBlock(articleIndentFormatted, "TableContentField");
                     tbDishArticle.Width = 540;
                     TextBlock tbDishArticleAmount = this.getTextBlock(sumTotal.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " " + dishcalcArticles.Article.Unit.ShortName, "TableContentField");
                     tbDishArticleAmount.Width = 130;
                     tbDishArticleAmount.TextAlignment = TextAlignment.Right;
                     spDishCalculationInformationHeaderContent.Children.Add(tbDishArticle);
                     spDishCalculationInformationHeaderContent.Children.Add(tbDishArticleAmount);
                     spDishCalculationInformationContent.Children.Add(spDishCalculationInformationHeaderContent);
                  }

                  // The preparation hint appears only for non-null, non-empty text, again expanded
                  // by default.
                  if (mealComponent.DishCalculation.PreparationText != null && mealComponent.DishCalculation.PreparationText != "")
                  {
                     Expander expanderPreperationHints = new Expander();
                     spProductionPlanOverall.Children.Add(expanderPreperationHints);
                     expanderPreperationHints.Padding = new Thickness(0.0);
                     expanderPreperationHints.Margin = new Thickness(0.0, -3.0, 0.0, 0.0);
                     expanderPreperationHints.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                     expanderPreperationHints.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                     expanderPreperationHints.IsExpanded = true;

                     TextBlock tbPreperationTextHeadline = this.getTextBlock("Zubereitungshinweis" , "ProductionPreperationTextHeadline");
                     tbPreperationTextHeadline.Width = 647;
                     tbPreperationTextHeadline.Margin = new Thickness(0.0, 0.0, 0.0, 2.0);
                     expanderPreperationHints.Header = tbPreperationTextHeadline;
            
                     TextBlock tbPreperationText = this.getTextBlock(mealComponent.DishCalculation.PreparationText, "ProductionPreperationText");
            
                     tbPreperationText.Width = 672;
                     tbPreperationText.TextWrapping = TextWrapping.Wrap;

                     expanderPreperationHints.Content = tbPreperationText;
                  }

                  spDishCalculationOverall.Children.Add(spProductionPlanOverall);
                  spMealDishCalculations.Children.Add(borderDishCalculation);

                  // Resetting here makes each block count only its own run of components.
                  portionSize1Count = 0;
                  portionSize2Count = 0;
               }
            }

            // The block list is added only when there is at least one component; the header above
            // is always shown.
            if (mealComponents.Count > 0)
            {
               Visual.Children.Add(borderMealDishCalculations);
            }

            // Advancing currentDay matters only for further passes of the outer loop.
            if (i < 7)
            {
               currentDay = currentDay.AddDays(1.0);
            }
         }
      }


      /// <summary>
      /// Builds the picking list. For each dish calculation with any portions, it adds a small
      /// table with the dish name, the large and small counts and the delivery quantity, followed
      /// by a spacer. includeHeader adds the day and meal type header; this file always passes
      /// true.
      /// </summary>
      private void createPickingListVisual(DateTime day, ICollection<MealType> mealTypes, StackPanel Visual, bool includeHeader)
      {
         PersistenceManager pManager = ((DorraVexApplication) Application.Current).PersistenceManager;
         MealMasterDataManager manager = pManager.GetMealMasterDataManager();

         if (includeHeader)
         {
            Border borderPickinglistHeader = new Border();
            borderPickinglistHeader.Style = (Style) this.FindResource("ProductionHeaderBorder");
            StackPanel spPickinglistHeader = new StackPanel();
            spPickinglistHeader.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            borderPickinglistHeader.Child = spPickinglistHeader;
            string daySelectionFormattedString = "Kommissionierliste für " + day.ToString("dddd, dd. MMMM") + ":";
            TextBlock tbHeader = this.getTextBlock(daySelectionFormattedString, "TabContentHeadline");
            tbHeader.FontSize = 20.0;
            tbHeader.Margin = new Thickness(0.0, 8.0, 0.0, 0.0);
            tbHeader.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            spPickinglistHeader.Children.Add(tbHeader);

            string mealTypesAsString = "";

            for (int j = 0; j < mealTypes.Count; j++)
            {
               if (j != mealTypes.Count - 1)
               {
                  mealTypesAsString += mealTypes.ElementAt(j).Name + ", ";
               }

               else
               {
                  mealTypesAsString += mealTypes.ElementAt(j).Name;
               }
            }

            tbHeader = this.getTextBlock(mealTypesAsString, "TabContentHeadline");
            tbHeader.Margin = new Thickness(0.0, 8.0, 0.0, 0.0);
            tbHeader.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            spPickinglistHeader.Children.Add(tbHeader);

            Visual.Children.Add(borderPickinglistHeader);

            // An empty grey panel is placed between the header and the first dish table.
            StackPanel spDishCalculations = new StackPanel();
            spDishCalculations.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
            spDishCalculations.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            spDishCalculations.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
            Visual.Children.Add(spDishCalculations);
         }

         ICollection<MealComponent> mealComponents = manager.GetMealComponentsByDay(day, mealTypes);
         float portionSize1Count = 0;
         float portionSize2Count = 0;

         for (int i = 0; i < mealComponents.Count; i++)
         {
            MealComponent mealComponent = mealComponents.ElementAt(i);
            portionSize1Count += mealComponent.PortionSize1Count;
            portionSize2Count += mealComponent.PortionSize2Count;

            // Same grouping as the other views. A run whose merged portions sum to zero gets no
            // table; its sums are already zero, so skipping the reset inside that branch changes
            // nothing.
            if ((i + 1) >= mealComponents.Count || mealComponents.ElementAt(i + 1).DishCalculation.Id != mealComponents.ElementAt(i).DishCalculation.Id || (i + 1) == mealComponents.Count)
            {
               if (portionSize1Count + portionSize2Count > 0)
               {
                  Border borderDishCalculation = new Border();
                  borderDishCalculation.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                  borderDishCalculation.BorderThickness = new Thickness(1.0, 1.0, 0.0, 0.0);
                  borderDishCalculation.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                  borderDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                  StackPanel spPickinglistDishCalculationHead = new StackPanel();
                  borderDishCalculation.Child = spPickinglistDishCalculationHead;

                  TextBlock tbPickinglistDishCalculationHead = null;

                  StackPanel spPickinglistMealHeader = new StackPanel();
                  spPickinglistMealHeader.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                  spPickinglistMealHeader.Orientation = Orientation.Horizontal;
                  tbPickinglistDishCalculationHead = this.getTextBlock("", "TableHeader");
                  tbPickinglistDishCalculationHead.Width = 386;
                  spPickinglistMealHeader.Children.Add(tbPickinglistDishCalculationHead);

                  tbPickinglistDishCalculationHead = this.getTextBlock("Anzahl (groß/klein)", "TableHeader");
                  tbPickinglistDishCalculationHead.Width = 150;
                  tbPickinglistDishCalculationHead.TextAlignment = TextAlignment.Center;
                  spPickinglistMealHeader.Children.Add(tbPickinglistDishCalculationHead);

                  tbPickinglistDishCalculationHead = this.getTextBlock("Liefermenge", "TableHeader");
                  tbPickinglistDishCalculationHead.Width = 130;
                  tbPickinglistDishCalculationHead.TextAlignment = TextAlignment.Center;
                  spPickinglistMealHeader.Children.Add(tbPickinglistDishCalculationHead);
                  spPickinglistDishCalculationHead.Children.Add(spPickinglistMealHeader);

                  StackPanel spDishCalculation = new StackPanel();
                  spDishCalculation.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                  spDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                  spDishCalculation.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                  spDishCalculation.Orientation = Orientation.Horizontal;
                  tbPickinglistDishCalculationHead = this.getTextBlock(mealComponent.DishCalculation.Name, "TableContentFieldFlexible");
                  tbPickinglistDishCalculationHead.FontWeight = FontWeights.DemiBold;
                  tbPickinglistDishCalculationHead.TextWrapping = TextWrapping.Wrap;
                  tbPickinglistDishCalculationHead.Width = 386;
                  spDishCalculation.Children.Add(tbPickinglistDishCalculationHead);
                  // Counts shown as large then small, for example "40 / 10".
                  tbPickinglistDishCalculationHead = this.getTextBlock(portionSize1Count.ToString() + " / " + portionSize2Count.ToString(), "TableContentFieldFlexible");
                  tbPickinglistDishCalculationHead.Width = 150;
                  tbPickinglistDishCalculationHead.TextAlignment = TextAlignment.Right;
                  spDishCalculation.Children.Add(tbPickinglistDishCalculationHead);

                  // Same release quantity formula as the production plan, applied to the merged
                  // counts.
                  float packageSize1 = portionSize1Count / mealComponent.DishCalculation.ReleasingUnit.CalculationFactor * mealComponent.DishCalculation.PortionSize1;
                  float packageSize2 = portionSize2Count / mealComponent.DishCalculation.ReleasingUnit.CalculationFactor * mealComponent.DishCalculation.PortionSize2;
                  float packageSizeTotal = packageSize1 + packageSize2;
                  string sumFormattedForVisual = packageSizeTotal.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " " + mealComponent.DishCalculation.ReleasingUnit.ShortNameForCalculation;
                  tbPickinglistDishCalculationHead = this.getTextBlock(sumFormattedForVisual, "TableContentFieldFlexible");
                  tbPickinglistDishCalculationHead.Width = 130;
                  tbPickinglistDishCalculationHead.TextAlignment = TextAlignment.Right;
                  spDishCalculation.Children.Add(tbPickinglistDishCalculationHead);
                  spPickinglistDishCalculationHead.Children.Add(spDishCalculation);
                  Visual.Children.Add(borderDishCalculation);

                  // Spacer with a top margin of 20 that separates this dish table from the next
                  // one.
                  StackPanel spDishCalculation2 = new StackPanel();
                  spDishCalculation2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                  spDishCalculation2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                  spDishCalculation2.Margin = new Thickness(0.0, 20.0, 0.0, 0.0);
                  Visual.Children.Add(spDishCalculation2);
                  portionSize1Count = 0;
                  portionSize2Count = 0;
               }
            }
         }
      }


      /// <summary>
      /// Builds the delivery note for the single selected meal type. It contains the mandator's
      /// logo and sender address, the type's delivery address, a date bar, and one table per meal
      /// label that has a meal that day. The component rows are not merged across meals. It ends
      /// with a signature line and the legend for the three temperature columns.
      /// </summary>
      private void createDeliveryNoteVisual(DateTime day, ICollection<MealType> mealTypes, StackPanel Visual)
      {
         PersistenceManager pManager = ((DorraVexApplication) Application.Current).PersistenceManager;
         MealMasterDataManager manager = pManager.GetMealMasterDataManager();

         StackPanel orderMeal = new StackPanel();
         orderMeal.Margin = new Thickness(0.0, 20.0, 0.0, 0.0);
         // The mandator is loaded by CurrentMandatorId, and its fields are read below without a
         // null check, so that record must exist.
         Mandator ownMandator = (Mandator) pManager.Get(typeof(Mandator), this.CurrentMandatorId);

         if (ownMandator.LogoFilename != null && ownMandator.LogoFilename != "")
         {
            // new Uri below needs an absolute path, so WORK_DIRECTORY must be absolute for the
            // logo to load.
            string imagePath = ((DorraVexApplication) Application.Current).WORK_DIRECTORY + "\\" + ownMandator.LogoFilename;

            if (File.Exists(imagePath))
            {
               Image img = new Image();
               BitmapImage src = new BitmapImage();
               src.BeginInit();
               // With OnLoad, the image is read completely at EndInit, so the file is not kept
               // open afterwards.
               src.CacheOption = BitmapCacheOption.OnLoad;
               src.UriSource = new Uri(imagePath);
               src.EndInit();
               img.Source = src;
               img.MaxHeight = 100;
               img.MaxWidth = 150;
               img.Margin = new Thickness(0.0, 0.0, 0.0, 10.0);
               img.HorizontalAlignment = HorizontalAlignment.Left;
               orderMeal.Children.Add(img);
            }
         }

         DockPanel dOrderMealMandator = new DockPanel();
         dOrderMealMandator.Width = 670;
         dOrderMealMandator.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

         StackPanel spOrderMealMandatorLeft = new StackPanel();
         dOrderMealMandator.Children.Add(spOrderMealMandatorLeft);
         DockPanel.SetDock(spOrderMealMandatorLeft, Dock.Left);
         spOrderMealMandatorLeft.Children.Add(this.getTextBlock(ownMandator.Name, "PurchaseAddressHeadline"));

         if (ownMandator.ContactPerson != null && ownMandator.ContactPerson != "")
         {
            spOrderMealMandatorLeft.Children.Add(this.getTextBlock("Ansprechpartner: " + ownMandator.ContactPerson, "PurchaseAddress"));
         }

         TextBlock mandatorStreet = this.getTextBlock(ownMandator.Street, "PurchaseAddress");
         mandatorStreet.Margin = new Thickness(0.0, 5.0, 0.0, 0.0);
         spOrderMealMandatorLeft.Children.Add(mandatorStreet);
         spOrderMealMandatorLeft.Children.Add(this.getTextBlock(ownMandator.Zipcode + " " + ownMandator.City, "PurchaseAddress"));
         TextBlock mandatorPhone = this.getTextBlock("Fon " + ownMandator.Phone, "PurchaseAddress");
         mandatorPhone.Margin = new Thickness(0.0, 5.0, 0.0, 0.0);
         spOrderMealMandatorLeft.Children.Add(mandatorPhone);
         spOrderMealMandatorLeft.Children.Add(this.getTextBlock("Fax " + ownMandator.Fax, "PurchaseAddress"));

         if (ownMandator.Email != null && ownMandator.Email != "")
         {
            spOrderMealMandatorLeft.Children.Add(this.getTextBlock("Mail " + ownMandator.Email, "PurchaseAddress"));
         }

         StackPanel spOrderMealMandatorRight = new StackPanel();
         spOrderMealMandatorRight.HorizontalAlignment = HorizontalAlignment.Right;
         dOrderMealMandator.Children.Add(spOrderMealMandatorRight);
         DockPanel.SetDock(spOrderMealMandatorRight, Dock.Right);
         // The right block shows the delivery address text of the first meal type, which here is
         // the only one.
         TextBlock tbAdress = this.getTextBlock(mealTypes.ElementAt(0).DeliveryAddressText, "PurchaseAddress");
         tbAdress.TextWrapping = TextWrapping.Wrap;
         spOrderMealMandatorRight.Children.Add(tbAdress);


         orderMeal.Children.Add(dOrderMealMandator);

         DockPanel dPurchaseDate = new DockPanel();
         Border borderDeliveryDate = new Border();
         borderDeliveryDate.BorderThickness = new Thickness(0.0, 1.0, 0.0, 1.0);
         borderDeliveryDate.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF555555"));
         borderDeliveryDate.Child = dPurchaseDate;
         borderDeliveryDate.Width = 670;
         borderDeliveryDate.Height = 50;
         borderDeliveryDate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
         borderDeliveryDate.Margin = new Thickness(0.0, 10.0, 0.0, 10.0);

         StackPanel spPurchaseDate = new StackPanel();
         dPurchaseDate.Children.Add(spPurchaseDate);
         DockPanel.SetDock(spPurchaseDate, Dock.Left);
         spPurchaseDate.Orientation = Orientation.Horizontal;
         spPurchaseDate.VerticalAlignment = System.Windows.VerticalAlignment.Center;
         spPurchaseDate.Children.Add(this.getTextBlock("Speisenlieferung und Übergabeprotokoll: ", "PurchaseDate"));
         // Unlike the other headers, this date includes the year; day and month names follow the
         // current culture.
         spPurchaseDate.Children.Add(this.getTextBlock(day.ToString("dddd, d. MMMM yyyy"), "PurchaseDateText"));

         orderMeal.Children.Add(borderDeliveryDate);
         Visual.Children.Add(orderMeal);

         MealType mealType = mealTypes.ElementAt(0);
         ICollection<Meal> meals = pManager.GetMealMasterDataManager().GetMealsByTimespan(day, day, mealType);

         // Labels are walked in the order GetAllMealLabels returns. Meals are matched by label
         // position within their meal type rather than by Id. Each matched meal is removed from
         // the list, so it fills at most one label.
         foreach (MealLabel mealLabel in pManager.GetMealMasterDataManager().GetAllMealLabels(mealType))
         {
            Meal currentMeal = null;

            foreach (Meal meal in meals)
            {
               // getMealLabelPositionInDishplan queries the labels again on every call, so each
               // comparison costs two lookups.
               if (this.getMealLabelPositionInDishplan(meal.MealLabel) == this.getMealLabelPositionInDishplan(mealLabel))
               {
                  currentMeal = meal;
                  break;
               }
            }

            // A label without a meal that day produces no table.
            if (currentMeal != null)
            {
               meals.Remove(currentMeal);

               Border borderMeal = new Border();
               borderMeal.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
               borderMeal.BorderThickness = new Thickness(1.0, 1.0, 0.0, 0.0);
               borderMeal.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
               borderMeal.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
               StackPanel spMeal = new StackPanel();
               borderMeal.Child = spMeal;

               TextBlock tbMeal = null;

               StackPanel spMealHeader = new StackPanel();
               spMealHeader.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
               spMealHeader.Orientation = Orientation.Horizontal;
               tbMeal = this.getTextBlock(mealLabel.Name, "TableHeader");
               tbMeal.Width = 362;
               spMealHeader.Children.Add(tbMeal);
               tbMeal = this.getTextBlock("Anzahl", "TableHeader");
               tbMeal.Width = 90;
               tbMeal.TextAlignment = TextAlignment.Center;
               spMealHeader.Children.Add(tbMeal);
               tbMeal = this.getTextBlock("Liefermenge", "TableHeader");
               tbMeal.Width = 85;
               tbMeal.TextAlignment = TextAlignment.Center;
               spMealHeader.Children.Add(tbMeal);

               // Three blank bordered cells of width 38 per component line up under these headers;
               // the legend at the end explains them.
               tbMeal = this.getTextBlock("1|°C", "TableHeader");
               tbMeal.Width = 40;
               tbMeal.TextAlignment = TextAlignment.Center;
               spMealHeader.Children.Add(tbMeal);

               tbMeal = this.getTextBlock("2|°C", "TableHeader");
               tbMeal.Width = 40;
               tbMeal.TextAlignment = TextAlignment.Center;
               spMealHeader.Children.Add(tbMeal);

               tbMeal = this.getTextBlock("3|°C", "TableHeader");
               tbMeal.Width = 40;
               tbMeal.TextAlignment = TextAlignment.Center;
               spMealHeader.Children.Add(tbMeal);
               spMeal.Children.Add(spMealHeader);

               // A meal without components gets no table. A meal whose components all have zero
               // portions still gets its header row.
               if (currentMeal.MealComponentsList != null && currentMeal.MealComponentsList.Count > 0)
               {
                  foreach (MealComponent mealComponent in currentMeal.MealComponentsList)
                  {
                     // Components with zero large and zero small portions are left out.
                     if (mealComponent.PortionSize1Count + mealComponent.PortionSize2Count > 0)
                     {
                        StackPanel spDishCalculation = new StackPanel();
                        spDishCalculation.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        spDishCalculation.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                        spDishCalculation.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                        spDishCalculation.Orientation = Orientation.Horizontal;
                        tbMeal = this.getTextBlock(mealComponent.DishCalculation.Name, "TableContentFieldFlexible");
                        tbMeal.FontWeight = FontWeights.DemiBold;
                        tbMeal.TextWrapping = TextWrapping.Wrap;
                        tbMeal.Width = 362;
                        spDishCalculation.Children.Add(tbMeal);
                        tbMeal = this.getTextBlock(mealComponent.PortionSize1Count.ToString() + " / " + mealComponent.PortionSize2Count.ToString(), "TableContentFieldFlexible");
                        tbMeal.Width = 90;
                        tbMeal.TextAlignment = TextAlignment.Right;
                        spDishCalculation.Children.Add(tbMeal);

                        // Uses the counts of this single component, not sums over several meals.
                        float packageSize1 = mealComponent.PortionSize1Count / mealComponent.DishCalculation.ReleasingUnit.CalculationFactor * mealComponent.DishCalculation.PortionSize1;
                        float packageSize2 = mealComponent.PortionSize2Count / mealComponent.DishCalculation.ReleasingUnit.CalculationFactor * mealComponent.DishCalculation.PortionSize2;
                        float packageSizeTotal = packageSize1 + packageSize2;
                        string sumFormattedForVisual = packageSizeTotal.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat) + " " + mealComponent.DishCalculation.ReleasingUnit.ShortNameForCalculation;
                        tbMeal = this.getTextBlock(sumFormattedForVisual, "TableContentFieldFlexible");
                        tbMeal.Width = 85;
                        tbMeal.TextAlignment = TextAlignment.Right;
                        spDishCalculation.Children.Add(tbMeal);

                        Border Borda = new Border();
                        Borda.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                        Borda.Margin = new Thickness(0.0, 0.0, 2.0, 2.0);
                        Borda.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF555555"));
                        tbMeal = this.getTextBlock("", "ContentField");
                        tbMeal.Width = 38;
                        tbMeal.TextAlignment = TextAlignment.Right;
                        Borda.Child = tbMeal;
                        spDishCalculation.Children.Add(Borda);

                        Borda = new Border();
                        Borda.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                        Borda.Margin = new Thickness(0.0, 0.0, 2.0, 2.0);
                        Borda.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF555555"));
                        tbMeal = this.getTextBlock("", "ContentField");
                        tbMeal.Width = 38;
                        tbMeal.TextAlignment = TextAlignment.Right;
                        Borda.Child = tbMeal;
                        spDishCalculation.Children.Add(Borda);

                        Borda = new Border();
                        Borda.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
                        Borda.Margin = new Thickness(0.0, 0.0, 2.0, 2.0);
                        Borda.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF555555"));
                        tbMeal = this.getTextBlock("", "ContentField");
                        tbMeal.Width = 38;
                        tbMeal.TextAlignment = TextAlignment.Right;
                        Borda.Child = tbMeal;
                        spDishCalculation.Children.Add(Borda);

                        spMeal.Children.Add(spDishCalculation);
                        StackPanel spDishCalculation2 = new StackPanel();
                        spDishCalculation2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDDDDDD"));
                        spDishCalculation2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        spDishCalculation2.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                        // The regeneration text of each component appears as a full-width row
                        // under it.
                        tbMeal = this.getTextBlock(mealComponent.DishCalculation.RegenerationText, "TableContentFieldFlexible");
                        tbMeal.TextWrapping = TextWrapping.Wrap;
                        tbMeal.Width = 667;
                        spDishCalculation2.Children.Add(tbMeal);
                        spMeal.Children.Add(spDishCalculation2);
                     }
                  }

                  Visual.Children.Add(borderMeal);
               }
            }
         }

         // Signature line: a top border of width 200, placed 80 below the last table.
         Border borderSignature = new Border();
         borderSignature.BorderThickness = new Thickness(0.0, 1.0, 0.0, 0.0);
         borderSignature.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF555555"));
         borderSignature.Width = 200;
         borderSignature.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
         borderSignature.Margin = new Thickness(0.0, 80.0, 0.0, 10.0);

         StackPanel spSignature = new StackPanel();
         spSignature.Margin = new Thickness(0.0, 10.0, 0.0, 0.0);
         spSignature.Children.Add(this.getTextBlock("Unterschrift (erhalten)", "PurchaseDateText"));
         borderSignature.Child = spSignature;
         Visual.Children.Add(borderSignature);

         StackPanel spTemperatureNote = new StackPanel();
         spTemperatureNote.HorizontalAlignment = HorizontalAlignment.Left;
         spTemperatureNote.Orientation = Orientation.Vertical;
         spTemperatureNote.Margin = new Thickness(0.0, 10.0, 0.0, 10.0);
         TextBlock tbTemperatureNote;
         tbTemperatureNote = this.getTextBlock("1|°C: Ausgangstemperatur nach der Produktion", "ContentField");
         tbTemperatureNote.Margin = new Thickness(0.0, 0.0, 0.0, 5.0);
         spTemperatureNote.Children.Add(tbTemperatureNote);
         tbTemperatureNote = this.getTextBlock("2|°C: Warenempfangstemperatur bei der Übergabe", "ContentField");
         tbTemperatureNote.Margin = new Thickness(0.0, 0.0, 0.0, 5.0);
         spTemperatureNote.Children.Add(tbTemperatureNote);
         tbTemperatureNote = this.getTextBlock("3|°C: Ausgangstemperatur bei der Ausgabe", "ContentField");
         tbTemperatureNote.Margin = new Thickness(0.0, 0.0, 0.0, 5.0);
         spTemperatureNote.Children.Add(tbTemperatureNote);
         Visual.Children.Add(spTemperatureNote);
      }


      /// <summary>
      /// Creates a TextBlock with a style from resources. A null style keeps the default style, and
      /// a missing key throws from FindResource.
      /// </summary>
      private TextBlock getTextBlock(string text, string style)
      {
         TextBlock textBlock = new TextBlock();

         if (style != null)
         {
            textBlock.Style = (Style) this.FindResource(style);
         }

         textBlock.Text = text;
         return textBlock;
      }


      /// <summary>
      /// Overload that needs no resources. A width of 0 or less keeps automatic width, and colorHex
      /// must be a string ColorConverter can parse, such as "#FF555555", or the conversion throws.
      /// </summary>
      private TextBlock getTextBlock(string text, int fontSize, FontWeight fontWeight, string colorHex, int width)
      {
         TextBlock textBlock = new TextBlock();

         if (width > 0)
         {
            textBlock.Width = width;
         }

         textBlock.Margin = new Thickness(5.0, 2.0, 5.0, 2.0);
         textBlock.Text = text;
         textBlock.FontSize = fontSize;
         textBlock.FontFamily = new FontFamily("Segoe UI");
         textBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
         textBlock.FontWeight = fontWeight;
         textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
         textBlock.TextWrapping = TextWrapping.Wrap;
 
         return textBlock;
      }


      /// <summary>
      /// Text up to maxLength characters is returned unchanged. Longer text keeps its first
      /// maxLength characters plus "...", so 17 characters with maxLength 12 become 15. text must
      /// not be null, since its Length is read first.
      /// </summary>
      private string cutString(string text, int maxLength)
      {
         string tmpText = text;

         if (text.Length > maxLength)
         {
            tmpText = text.Substring(0, maxLength) + "...";
         }

         return tmpText;
      }


      /// <summary>
      /// Maps the combo box selection to meal types. A single meal type loads one MealType by Id,
      /// and a category loads all meal types of that category. A null selection, an Id of 0 or
      /// less, or an empty or unknown category string gives an empty list, which
      /// createProductionVisual renders as nothing.
      /// </summary>
      private ICollection<MealType> getMealTypesForViewByCurrentGroupBoxSelection(GroupedMealType currentSelection)
      {
         ICollection<MealType> mealTypesForView = new List<MealType>();

         if (currentSelection != null)
         {
            int currentSelectedId = currentSelection.Id;
            string currentSelectedType = currentSelection.Category;

            PersistenceManager pManager = ((DorraVexApplication) Application.Current).PersistenceManager;

            if (currentSelectedId > 0 && currentSelectedType != null && currentSelectedType != "")
            {
               //Single performance type is selected
               if (currentSelectedType == GroupedMealType.MEALTYPE_SINGLE_HEADLINE)
               {
                  MealType selectedMealType = (MealType) pManager.Get(typeof(MealType), currentSelectedId);
                  mealTypesForView.Add(selectedMealType);
               }

               //Performance category is selected
               else if (currentSelectedType == GroupedMealType.MEALTYPE_GROUP_HEADLINE)
               {
                  MealMasterDataManager mManage = pManager.GetMealMasterDataManager();
                  MealTypeCategory currentMealTypeCategory = (MealTypeCategory) pManager.Get(typeof(MealTypeCategory), currentSelectedId);
                  mealTypesForView = mManage.GetAllMealTypes(currentMealTypeCategory);
               }
            }
         }

         return mealTypesForView;
      }


      /// <summary>
      /// Returns the zero-based index of the label among the labels of its own meal type, for
      /// example 2 for the third one, or -1 when it is not listed.
      /// </summary>
      private int getMealLabelPositionInDishplan(MealLabel mealLabel)
      {
         int position = -1;
         MealMasterDataManager mManage = ((DorraVexApplication) Application.Current).PersistenceManager.GetMealMasterDataManager();
         ICollection<MealLabel> mealLabelsOfMealType = mManage.GetAllMealLabels(mealLabel.MealType);

         int tmpPosition = 0;
         foreach (MealLabel currentMealLabel in mealLabelsOfMealType)
         {
            if (currentMealLabel.Id == mealLabel.Id)
            {
               position = tmpPosition;
               break;
            }

            tmpPosition += 1;
         }

         return position;
      }


      /// <summary>
      /// Does nothing before the first Loaded event, while hideLoadingPopup always switches the
      /// panels back.
      /// </summary>
      private void showLoadingPopup()
      {
         if (this.layoutCompleted)
         {
            this.LoadingPanel.Visibility = Visibility.Visible;
            this.MainPart.Visibility = Visibility.Collapsed;
         }
      }


      private void hideLoadingPopup()
      {
         this.LoadingPanel.Visibility = Visibility.Collapsed;
         this.MainPart.Visibility = Visibility.Visible;
      }


      /// <summary>
      /// Opens the print popup as a modal window owned by the main window; ShowDialog blocks until
      /// it closes.
      /// </summary>
      private void showDishplanPrintPopup()
      {
         this.DishplanPrintPopupWindow = new DishplanPrintPopupWindow();
         this.DishplanPrintPopupWindow.Owner = Application.Current.MainWindow;
         this.DishplanPrintPopupWindow.ShowDialog();
      }


      /// <summary>
      /// Clears the busy flag and disables the meal type, date, refresh and print controls. The day
      /// step buttons stay enabled.
      /// </summary>
      private void deactivateHeaderControls()
      {
         this.databaseConnectionAvailable = false;
         this.MealTypeComboBox.IsEnabled = false;
         this.CurrentDayDatePicker.IsEnabled = false;
         this.RefreshCalendarWeekButton.IsEnabled = false;
         this.PrintCalendarWeekButton.IsEnabled = false;
      }


      private void activateHeaderControls()
      {
         this.databaseConnectionAvailable = true;
         this.MealTypeComboBox.IsEnabled = true;
         this.CurrentDayDatePicker.IsEnabled = true;
         this.RefreshCalendarWeekButton.IsEnabled = true;
         this.PrintCalendarWeekButton.IsEnabled = true;
      }
   }
}
