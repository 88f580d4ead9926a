/*
 * Builds a purchase list for the chosen date range and meal type and shows it as a tab control,
 * with one tab for the total need of all order articles and one tab per supplier. A load starts
 * from loadDataBySuperordinateInitEvent, a meal type change or the refresh button.
 * loadDishplanAsync then disables the header controls, shows the loading panel and runs a
 * BackgroundWorker, which only waits briefly and fetches the meal type before handing all other
 * work to the UI dispatcher. On the dispatcher, preparePurchasePlan sums article quantities into
 * OrderItemList, fillOrderLists groups those same items by supplier into OrderLists, and the
 * tables are built from both lists, so these steps must run in that order. CurrentDayFrom,
 * CurrentDayUntil and CurrentMealTypeId hold the current filter, which the event handlers and the
 * loader share.
 */
using DorraVex.Screens.Popups;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VisualPrint;

namespace DorraVex.Screens
{
    public partial class TabItemPurchaseMain : UserControl
    {
        /// <summary>
        /// Start of the date range; DayFromDatePicker's SelectedDateChanged handler keeps it in
        /// step with the picker, and it is read when a load runs, not when the date changes.
        /// </summary>
        DateTime CurrentDayFrom;
        /// <summary>
        /// End of the date range; it may equal CurrentDayFrom, which the refresh button accepts and
        /// the headline shows as a single day.
        /// </summary>
        DateTime CurrentDayUntil;
        /// <summary>
        /// Set once the first Loaded pass has filled the controls; until then meal type selection
        /// changes do not load and the loading panel is not shown.
        /// </summary>
        bool layoutCompleted = false;
        /// <summary>
        /// Set by the first background load; it stops loadDataBySuperordinateInitEvent from
        /// starting another initial load and selects the longer initial delay.
        /// </summary>
        bool initializationLoadDone = false;
        /// <summary>
        /// Id of the selected meal type; 0 is the id of the added entry for all meal types.
        /// </summary>
        int CurrentMealTypeId;
        /// <summary>
        /// Works as a busy flag despite its name: deactivateHeaderControls clears it when a load
        /// starts and activateHeaderControls sets it again, so loadDishplanAsync ignores calls
        /// while a load is running.
        /// </summary>
        bool databaseConnectionAvailable = true;

        /// <summary>
        /// Holds the last print popup opened by showDishplanPrintPopup.
        /// </summary>
        DishplanPrintPopupWindow DishplanPrintPopupWindow;
        /// <summary>
        /// Total need per article, merged by article id and sorted by CompareOrderItem; rebuilt
        /// from scratch on every load.
        /// </summary>
        List<OrderItem> OrderItemList;
        /// <summary>
        /// One entry per supplier, holding the same OrderItem objects as OrderItemList; items
        /// without a supplier appear only in the total list.
        /// </summary>
        List<OrderList> OrderLists;
      
        public TabItemPurchaseMain()
        {
            InitializeComponent();

            // Stores this instance on the application object; a later instance would replace it
            // there.
            DorraVexApplication.Current.TabItemPurchaseMain = this;
            CurrentDayFrom = DateTime.Today;
            CurrentDayUntil = DateTime.Today;
        }

        /* ----------------------------------------------------------
         * external events (triggered by superordinate instances)
         * ---------------------------------------------------------- */

        // neue Daten wurden (z. B. von der ControlWindow oder einem anderen Tabitem nach einem Löschvorgang) gespeichert und müssen neu geladen werden
        bool externalRefreshIsRunning = false;
        /// <summary>
        /// part selects what to reload; null or "MealTypes" reloads the meal types, and any other
        /// value does nothing.
        /// </summary>
        public void refreshMasterData(string part)
        {
            PersistenceManager PM = DorraVexApplication.Current.PersistenceManager;
            // Captured before initializeMealTypes runs, because that method overwrites
            // CurrentMealTypeId with the first entry.
            int OldMealTypeId = CurrentMealTypeId;

            if (part == null || part == "MealTypes")
            { 
                // Keeps MealTypeComboBox_SelectionChanged from loading the plan for the selection
                // changes made below; the plan itself is not reloaded here.
                externalRefreshIsRunning = true;
                this.initializeMealTypes();
                // The previous meal type is selected again by its id if it still exists; otherwise
                // the first entry is selected. The meal type id is set here, because the event
                // handler is suppressed.
                MealTypeComboBox.SelectedValue = OldMealTypeId;
                // Setting SelectedValue to an id that is no longer in the list leaves
                // SelectedIndex at -1, so a deleted meal type falls to the else branch.
                if (MealTypeComboBox.SelectedIndex > -1)
                    CurrentMealTypeId = OldMealTypeId;
                else
                {
                    MealTypeComboBox.SelectedIndex = 0;
                    CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;
                }
                externalRefreshIsRunning = false;
            }
           
        }


        // Laden Start-Daten wird durch Dialog (LoginWindow) gesteuert
        public void loadDataBySuperordinateInitEvent()
        {
            // Only the first call loads. Once the background worker has run, even for a load
            // started by the user, later calls do nothing.
            if (!initializationLoadDone)
                this.initializeDishplan();
        }


        /* ----------------------------------------------------------
         * local intitialization methods
         * ---------------------------------------------------------- */
        private void initializeMealTypes()
        {
            // The result is cast to List<MealType> below to insert the placeholder, so the manager
            // must return a List<MealType> whenever more than one type exists.
            ICollection<MealType> MealTypeList = DorraVexApplication.Current.PersistenceManager.GetMealMasterDataManager().GetAllMealTypes();
            MealTypeComboBox.ItemsSource = MealTypeList;
            MealTypeComboBox.DisplayMemberPath = "Name";
            MealTypeComboBox.SelectedValuePath = "Id";
            // The first entry is selected; refreshMasterData then selects the previous one again.
            if (MealTypeList.Count > 0)
            {
                if (MealTypeList.Count > 1)
                {
                    // The placeholder for no filter is added only when there are at least two real
                    // meal types; a single type is shown alone and selected.
                    MealType notSetMealType = new MealType() { Id = 0, Name = "- Alle Mahlzeiten -" };
                    ((List<MealType>)MealTypeList).Insert(0, notSetMealType);
                }

                // Raises SelectionChanged, but the handler skips loading during the first Loaded
                // pass and during refreshMasterData. With an empty list CurrentMealTypeId keeps
                // its previous value.
                MealTypeComboBox.SelectedIndex = 0;
                CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;
            }
        }

        private void initializeDishplan()
        {
            // Returns as soon as the worker has started; the plan appears later through the
            // dispatcher.
            loadDishplanAsync();
        }


        /* ----------------------------------------------------------
         * event handling
         * ---------------------------------------------------------- */
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the control re-enters the visual tree, for example on
            // tab switches; the flag applies the defaults and loads the meal types only once.
            if (!layoutCompleted)
            {
                // defaults
                DayFromDatePicker.SelectedDate = CurrentDayFrom;
                // Setting the pickers raises their SelectedDateChanged handlers, which write the
                // same dates back into the fields.
                DayUntilDatePicker.SelectedDate = CurrentDayUntil;
                CurrentDayUntil = DateTime.Today;
                initializeMealTypes();

                layoutCompleted = true; // kommt vor loadDish... wg. Verhinderung von einmaligem Ladevorgang im Kochplan bei layoutCompleted = false (MealTypeComboBox_SelectionChanged-Event bereits im Initse-initializeMealTypes())
            }
        }


        private void MealTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection changes raised while the list is filled before layout is done, those
            // raised during refreshMasterData, and a cleared selection (index -1).
            if (layoutCompleted && !externalRefreshIsRunning && MealTypeComboBox.SelectedIndex > -1)
            {
                CurrentMealTypeId = ((MealType)MealTypeComboBox.SelectedItem).Id;
                loadDishplanAsync();
            }
        }


        /* ----------------------------------
         * DatePicker Event Handling
         * ---------------------------------- */
        private void DayFromDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared picker leaves the previous date in the field. A date change alone does not
            // reload; the refresh button does.
            if (DayFromDatePicker.SelectedDate.HasValue)
            {
                CurrentDayFrom = (DateTime)DayFromDatePicker.SelectedDate;
            }
        }


        /* ----------------------------------
         * Date Event Handling
         * ---------------------------------- */
        private void DayUntilDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the start date, a cleared picker keeps the previous value.
            if (DayUntilDatePicker.SelectedDate.HasValue)
            {
                CurrentDayUntil = (DateTime)DayUntilDatePicker.SelectedDate;
            }

        }


        /* -------------------------------------------------------------
         * prepare loading
         * ------------------------------------------------------------- */
        #region header buttons
        // Dishplan print button
        private void PrintCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            // VisualPrint
            VisualPrintDialog vpdialog = new VisualPrintDialog(this.MainPart);
            // The dialog is modal, so the margin change below runs only after it is closed.
            vpdialog.ShowDialog();

            // Alternates the bottom margin of MainPart between 1 and 0 on every print.
            if (MainPart.Margin.Bottom == 0)
                MainPart.Margin = new Thickness(0, 16, 0, 1);
            else
                MainPart.Margin = new Thickness(0, 16, 0, 0);
        }

        // refresh button
        private void RefreshCalendarWeekButton_Click(object sender, RoutedEventArgs e)
        {
            // Equal dates are valid and load a single day; a start after the end shows a warning
            // and loads nothing.
            if (CurrentDayFrom <= CurrentDayUntil)
                this.loadDishplanAsync();
            else
                MessageBox.Show("Der ausgewählte Zeitraum (Von/Bis) ist unplausibel. Bitte ändern Sie die Angaben.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        #endregion


        /* -------------------------------------------------------------
         * asynchronous loading
         * ------------------------------------------------------------- */
        private void loadDishplanAsync()
        {
            // Returns while an earlier load is still running, because deactivateHeaderControls has
            // cleared this flag.
            if (!databaseConnectionAvailable)
                return;

            deactivateHeaderControls();
            // Has no effect before the first Loaded pass completes.
            showLoadingPopup();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(SetDishplanByBackgroundWorker_DoWork);
            // Runs after DoWork returns. Only the error case restores the UI here; on success, the
            // end of the dispatched delegate restores it.
            worker.RunWorkerCompleted += (s, args) =>
            {
                if (args.Error != null)
                {
                    hideLoadingPopup();
                    activateHeaderControls();
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread and only does the delay and the meal type lookup. All WPF
        /// elements are built inside the dispatched delegate, because they may only be created and
        /// attached on the UI thread that owns MainPart.
        /// </summary>
        private void SetDishplanByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!initializationLoadDone)
            {
                // The first load waits 300 ms and later loads wait 100 ms before querying.
                Thread.Sleep(300);
                initializationLoadDone = true;
            }
            else
            {
                Thread.Sleep(100);
            }

            PersistenceManager PM = DorraVexApplication.Current.PersistenceManager;
            MealMasterDataManager MMDM = PM.GetMealMasterDataManager();
            // With the placeholder selected, this asks for the meal type with id 0; the result is
            // passed unchanged to preparePurchasePlan.
            MealType _mealType = ((MealType)PM.Get(typeof(MealType), CurrentMealTypeId));

            // BeginInvoke queues the delegate without waiting, so DoWork ends and
            // RunWorkerCompleted may fire before the plan is built. The Current fields are read
            // again when the delegate runs.
            this.Dispatcher.BeginInvoke(new Action(delegate { 
                // Must run before fillOrderLists and the table building, which read OrderItemList
                // and OrderLists.
                this.preparePurchasePlan(CurrentDayFrom, CurrentDayUntil, _mealType);
                this.fillOrderLists();

                #region header
                // Day and month names follow the current culture; the year is not shown.
                string headline = "Bedarfsliste für " + CurrentDayFrom.ToString("dddd, dd. MMMM") + " bis " + CurrentDayUntil.ToString("dddd, dd. MMMM");
                // A single day gets the shorter headline without the end date.
                if (CurrentDayFrom == CurrentDayUntil)
                    headline = "Bedarfsliste für " + CurrentDayFrom.ToString("dddd, dd. MMMM");
                #endregion

                StackPanel s_OrderListTotal = new StackPanel();
                s_OrderListTotal.Margin = new Thickness(20, 0, 0, 0);
                TextBlock headlineLabel = this.getTextBlock(headline, "TabContentHeadline");
                s_OrderListTotal.Children.Add(headlineLabel);
                // The total table lists every order item, including those without a supplier.
                s_OrderListTotal.Children.Add(this.getPurchaseTable());


                TabControl PurchaseTabControl = new TabControl();
                PurchaseTabControl.Style = (Style)this.FindResource("StandardTabControl");

                TabItem TabItem_OrderListTotal = new TabItem();
                TabItem_OrderListTotal.Style = (Style)this.FindResource("StandardTabItem");
                TabItem_OrderListTotal.Header = "Gesamtbedarf";
                TabItem_OrderListTotal.Content = s_OrderListTotal;
                PurchaseTabControl.Items.Add(TabItem_OrderListTotal);

                // Adds one tab per supplier, in the order in which suppliers first appear in the
                // sorted OrderItemList; each tab repeats the headline.
                foreach (OrderList _orderList in OrderLists)
                {
                    StackPanel s_OrderList = new StackPanel();
                    s_OrderList.Margin = new Thickness(20, 0, 0, 0);
                    headlineLabel = this.getTextBlock(headline, "TabContentHeadline");
                    s_OrderList.Children.Add(headlineLabel);
                    // The supplier is never null here, because fillOrderLists only creates lists
                    // for items that have a supplier.
                    s_OrderList.Children.Add(this.getPurchaseTable(_orderList.Supplier));
                    TabItem TabItem_OrderList = new TabItem();
                    TabItem_OrderList.Style = (Style)this.FindResource("StandardTabItem");
                    TabItem_OrderList.Header = _orderList.Supplier.Name;
                    TabItem_OrderList.Content = s_OrderList;
                    PurchaseTabControl.Items.Add(TabItem_OrderList);
                }


                // Removes the tab control of the previous load so that only the new one is shown.
                if (MainPart.Children.Count > 0)
                    MainPart.Children.RemoveAt(0);

                MainPart.Children.Add(PurchaseTabControl);
                hideLoadingPopup();
                activateHeaderControls();
            }));
        }

        /// <summary>
        /// Builds the total table from OrderItemList with columns for article, supplier, quantity
        /// and unit; the header and the rows use the same fixed widths so that they line up.
        /// </summary>
        UIElement getPurchaseTable()
        {
            Border tableBorder = new Border();
            tableBorder.HorizontalAlignment = HorizontalAlignment.Left;
            tableBorder.BorderThickness = new Thickness(1, 1, 0, 0);
            tableBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
            tableBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));

            StackPanel tablePanel = new StackPanel();
            tableBorder.Child = tablePanel;

            #region table header
            StackPanel topicStackPanel = new StackPanel();
            topicStackPanel.Orientation = Orientation.Horizontal;

            TextBlock topicLabel = null;
            topicLabel = this.getTextBlock("Lebensmittel", "TableHeader");
            topicLabel.Width = 300;
            topicStackPanel.Children.Add(topicLabel);
            topicLabel = this.getTextBlock("Lieferant", "TableHeader");
            topicLabel.Width = 150;
            topicStackPanel.Children.Add(topicLabel);
            topicLabel = this.getTextBlock("Menge", "TableHeader");
            topicLabel.Width = 100;
            topicLabel.TextAlignment = TextAlignment.Right;
            topicStackPanel.Children.Add(topicLabel);
            topicLabel = this.getTextBlock("Einheit", "TableHeader");
            topicLabel.Width = 119;
            topicStackPanel.Children.Add(topicLabel);
            tablePanel.Children.Add(topicStackPanel);
            #endregion

            foreach (OrderItem _orderItem in OrderItemList)
            {
                StackPanel tableDataEntry = new StackPanel();
                tableDataEntry.Orientation = Orientation.Horizontal;

                TextBlock label = null;
                label = this.getTextBlock(_orderItem.Article.Name, "TableContentField");
                label.Width = 300;
                tableDataEntry.Children.Add(label);

                // Articles without a supplier get an empty cell so that the following columns stay
                // aligned.
                if (_orderItem.Article.Supplier != null)
                    label = this.getTextBlock(_orderItem.Article.Supplier.Name, "TableContentField");
                else
                    label = this.getTextBlock("", "TableContentField");
                label.Width = 150;
                tableDataEntry.Children.Add(label);

                // The quantity uses German separators whatever the current culture is.
                label = this.getTextBlock(_orderItem.Quantity.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat), "TableContentField");
                label.Width = 100;
                label.TextAlignment = TextAlignment.Right;
                tableDataEntry.Children.Add(label);

                label = this.getTextBlock(_orderItem.Article.Unit.ShortName, "TableContentField");
                label.Width = 119;
                tableDataEntry.Children.Add(label);

                tablePanel.Children.Add(tableDataEntry);
            }

            return tableBorder;
        }

        /// <summary>
        /// Builds the table for one supplier with the same layout minus the supplier column, whose
        /// width goes to the article column. Returns null for a null supplier, and a table with
        /// only the header when no list matches the supplier id.
        /// </summary>
        UIElement getPurchaseTable(Supplier supplier)
        {
            if (supplier == null)
                return null;

            Border tableBorder = new Border();
            tableBorder.HorizontalAlignment = HorizontalAlignment.Left;
            tableBorder.BorderThickness = new Thickness(1, 1, 0, 0);
            tableBorder.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
            tableBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFf5f5f5"));

            StackPanel tablePanel = new StackPanel();
            tableBorder.Child = tablePanel;

            #region table header
            StackPanel topicStackPanel = new StackPanel();
            topicStackPanel.Orientation = Orientation.Horizontal;

            TextBlock topicLabel = null;
            topicLabel = this.getTextBlock("Lebensmittel", "TableHeader");
            topicLabel.Width = 452;
            topicStackPanel.Children.Add(topicLabel);
            topicLabel = this.getTextBlock("Menge", "TableHeader");
            topicLabel.Width = 100;
            topicLabel.TextAlignment = TextAlignment.Right;
            topicStackPanel.Children.Add(topicLabel);
            topicLabel = this.getTextBlock("Einheit", "TableHeader");
            topicLabel.Width = 119;
            topicStackPanel.Children.Add(topicLabel);
            tablePanel.Children.Add(topicStackPanel);
            #endregion

            List<OrderItem> lo = null;
            foreach (OrderList _orderList in OrderLists)
            {
                // Lists are matched by Id, not by reference, so a supplier object loaded
                // separately still finds its list; the first match wins.
                if(_orderList.Supplier != null && _orderList.Supplier.Id == supplier.Id)
                {
                    lo = _orderList.OrderItemList;
                    break;
                }
            }
            if (lo != null)
            {
                foreach (OrderItem _orderItem in lo)
                {
                    StackPanel tableDataEntry = new StackPanel();
                    tableDataEntry.Orientation = Orientation.Horizontal;

                    TextBlock label = null;
                    label = this.getTextBlock(_orderItem.Article.Name, "TableContentField");
                    label.Width = 452;
                    tableDataEntry.Children.Add(label);

                    label = this.getTextBlock(_orderItem.Quantity.ToString("0.0,0", CultureInfo.GetCultureInfo("de-DE").NumberFormat), "TableContentField");
                    label.Width = 100;
                    label.TextAlignment = TextAlignment.Right;
                    tableDataEntry.Children.Add(label);

                    label = this.getTextBlock(_orderItem.Article.Unit.ShortName, "TableContentField");
                    label.Width = 119;
                    tableDataEntry.Children.Add(label);

                    tablePanel.Children.Add(tableDataEntry);
                }
            }

            return tableBorder;
        }

        /// <summary>
        /// Looks the style up by key with FindResource, which throws if the key is not found; a
        /// null style keeps the default TextBlock style.
        /// </summary>
        TextBlock getTextBlock(string text, string style)
        {
            TextBlock label = new TextBlock();
            if (style != null)
                label.Style = (Style)this.FindResource(style);
            label.Text = text;
            return label;
        }

        /// <summary>
        /// Styles a TextBlock in code rather than from a resource. Width is set only when positive,
        /// so 0 leaves it to layout; colorHex must be a string that ColorConverter can parse, such
        /// as "#FFf5f5f5".
        /// </summary>
        TextBlock getTextBlock(string text, int fontSize, FontWeight fontWeight, string colorHex, int width)
        {
            TextBlock label = new TextBlock();
            if (width > 0)
                label.Width = width;
            label.Margin = new Thickness(5, 2, 5, 2);
            label.Text = text;
            label.FontSize = fontSize;
            label.FontFamily = new FontFamily("Segoe UI");
            label.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(colorHex));
            label.FontWeight = fontWeight;
            label.HorizontalAlignment = HorizontalAlignment.Left;
            label.TextWrapping = TextWrapping.Wrap;
            return label;
        }
                
        /// <summary>
        /// Rebuilds OrderItemList and OrderLists from scratch; OrderLists stays empty until
        /// fillOrderLists runs.
        /// </summary>
        private void preparePurchasePlan(DateTime startDate, DateTime endDate, MealType mealType)
        {
            OrderItemList = new List<OrderItem>();
            OrderLists = new List<OrderList>();
            ICollection<MealComponent> mealComponents = DorraVexApplication.Current.PersistenceManager.GetMealMasterDataManager().GetMealComponentsByTimespan(startDate, endDate, mealType);
            for (int i = 0; i < mealComponents.Count; i++)
            {
                MealComponent mealComponent = mealComponents.ElementAt(i);
                float portionSize1Count = mealComponent.PortionSize1Count;
                float portionSize2Count = mealComponent.PortionSize2Count;

                foreach (DishCalculationArticle dishCalculationArticle in mealComponent.DishCalculation.DishCalculationArticlesList)
                {
                    // Only articles of the order article class become purchase items; other
                    // articles in the calculation are ignored.
                    if (dishCalculationArticle.Article.ArticleClass.Id == ArticleMasterDataManager.ORDER_ARTICLE_CLASS)
                    {
                        OrderItem orderItem = new OrderItem();
                        orderItem.Article = dishCalculationArticle.Article;

                        float factor = dishCalculationArticle.Article.Unit.CalculationFactor;
                        // For the dynamic unit type the quantity is not scaled by the unit factor.
                        if (dishCalculationArticle.Article.Unit.UnitType == ArticleMasterDataManager.DYNAMIC_UNIT_TYPE)
                            factor = 1;

                        // Recipe quantity per calculated portion times the portion count, divided
                        // by the unit factor. Example: 50 portions of size 1, factor 1000,
                        // ReleaseUnitQuantity1 200 and PortionCount 10 give 50/1000*200/10 = 1.0;
                        // 20 portions of size 2 with ReleaseUnitQuantity2 300 give 20/1000*300/10
                        // = 0.6, so Quantity is 1.6. The arithmetic is float, so a factor or
                        // PortionCount of zero gives Infinity or NaN instead of throwing.
                        float portionSize1VolumeNeeded = (portionSize1Count / factor) * dishCalculationArticle.ReleaseUnitQuantity1 / mealComponent.DishCalculation.PortionCount;
                        float portionSize2VolumeNeeded = (portionSize2Count / factor) * dishCalculationArticle.ReleaseUnitQuantity2 / mealComponent.DishCalculation.PortionCount;
                        orderItem.Quantity = (portionSize1VolumeNeeded + portionSize2VolumeNeeded);

                        // Merges into an existing item for the same article, so an article used on
                        // several days or in several meals is summed.
                        this.addOrderItemToInternalList(orderItem);
                    }
                }
            }
            // Sorted once after all merging; fillOrderLists relies on this order when it fills the
            // supplier lists.
            OrderItemList.Sort(CompareOrderItem);
        }

        /// <summary>
        /// Linear search by article id. The first item for an article keeps its Article object and
        /// gains the later quantities, and the incoming item is dropped; for example, 1.6 and then
        /// 0.4 for the same article leave one item with 2.0.
        /// </summary>
        private void addOrderItemToInternalList(OrderItem orderItem)
        {
            foreach (OrderItem _orderItem in OrderItemList)
            {
                if (_orderItem.Article.Id == orderItem.Article.Id)
                {
                    _orderItem.Quantity += orderItem.Quantity;
                    return;
                }
            }
            OrderItemList.Add(orderItem);
        }

        private void fillOrderLists()
        {
            // Walks the sorted total list, so each supplier list gets its items in sort order and
            // suppliers are added in the order of their first item.
            foreach (OrderItem _orderItem in OrderItemList)
            {
                if (_orderItem.Article.Supplier != null)
                {
                    bool founded = false;
                    foreach (OrderList _orderList in OrderLists)
                    {
                        if (_orderList.Supplier.Id == _orderItem.Article.Supplier.Id)
                        {
                            // Adds the same OrderItem object, not a copy, so the total table and
                            // the supplier table show one shared quantity.
                            _orderList.OrderItemList.Add(_orderItem);
                            founded = true;
                            break;
                        }
                    }
                    if (!founded)
                    {
                        OrderList _newOrderList = new OrderList();
                        _newOrderList.Supplier = _orderItem.Article.Supplier;
                        _newOrderList.OrderItemList.Add(_orderItem);
                        OrderLists.Add(_newOrderList);
                    }
                }
            }

            foreach (OrderList _orderList in OrderLists)
            {
                // Re-sorts each supplier list with the same comparer as the total list.
                _orderList.OrderItemList.Sort(CompareOrderItem);
            }
        }

        /// <summary>
        /// Orders by PurchaseListPosition, then by article name using string.CompareTo, which is
        /// culture-sensitive; a null item compares equal to anything.
        /// </summary>
        private static int CompareOrderItem(OrderItem x, OrderItem y)
        {
            if (x == null || y == null)
                return 0;

            if (x.Article.PurchaseListPosition != y.Article.PurchaseListPosition)
                return x.Article.PurchaseListPosition.CompareTo(y.Article.PurchaseListPosition);
            else
                return x.Article.Name.CompareTo(y.Article.Name);
        }


        /* -------------------------------------------------------------------------
         * ui changes
         * ------------------------------------------------------------------------- */
        private void showLoadingPopup()
        {
            // Before the first Loaded pass the loading panel is not shown, but hideLoadingPopup
            // still makes MainPart visible afterwards.
            if (layoutCompleted)
            {
                LoadingPanel.Visibility = Visibility.Visible;
                MainPart.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Called after a successful build and after a worker error; it shows MainPart again.
        /// </summary>
        private void hideLoadingPopup()
        {
            LoadingPanel.Visibility = Visibility.Hidden;
            MainPart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the print popup modally over the main window and passes the current meal type id.
        /// </summary>
        private void showDishplanPrintPopup()
        {
            DishplanPrintPopupWindow = new DishplanPrintPopupWindow();
            DishplanPrintPopupWindow.Owner = Application.Current.MainWindow;
            DishplanPrintPopupWindow.setCurrentMealTypeId(CurrentMealTypeId);
            DishplanPrintPopupWindow.ShowDialog();
        }

        /// <summary>
        /// Locks the filter controls while a load runs and marks the control busy;
        /// activateHeaderControls undoes both.
        /// </summary>
        private void deactivateHeaderControls()
        {
            databaseConnectionAvailable = false;
            MealTypeComboBox.IsEnabled = false;
            DayFromDatePicker.IsEnabled = false;
            DayUntilDatePicker.IsEnabled = false;
            RefreshCalendarWeekButton.IsEnabled = false;
            PrintCalendarWeekButton.IsEnabled = false;
        }

        private void activateHeaderControls()
        {
            databaseConnectionAvailable = true;
            MealTypeComboBox.IsEnabled = true;
            DayFromDatePicker.IsEnabled = true;
            DayUntilDatePicker.IsEnabled = true;
            RefreshCalendarWeekButton.IsEnabled = true;
            PrintCalendarWeekButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// One purchase line: an article and its summed quantity, shown with the article's unit short
    /// name. It is mutable so that addOrderItemToInternalList can add to Quantity in place.
    /// </summary>
    public class OrderItem
    {
        private Article _Article;
        public Article Article
        {
            get { return _Article; }
            set { _Article = value; }
        }

        private float _Quantity;
        public float Quantity
        {
            get { return _Quantity; }
            set { _Quantity = value; }
        }
    }

    /// <summary>
    /// Order items of one supplier, grouped by fillOrderLists.
    /// </summary>
    public class OrderList
    {
        private Supplier _Supplier;
        public Supplier Supplier
        {
            get { return _Supplier; }
            set { _Supplier = value; }
        }

        /// <summary>
        /// Created together with the object, so fillOrderLists can add to a new OrderList right
        /// away.
        /// </summary>
        private List<OrderItem> _OrderItemList = new List<OrderItem>();
        public List<OrderItem> OrderItemList
        {
            get { return _OrderItemList; }
            set { _OrderItemList = value; }
        }
    }

}
