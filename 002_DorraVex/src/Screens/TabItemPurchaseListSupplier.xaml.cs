/*
 * Shows a printable purchase list for one supplier: a logo, the mandator's address beside the
 * supplier's address, today's order date, a blank box for the delivery date, and a table with one
 * row per article of that supplier. A supplier chosen in the combo box, a refresh, or the parent
 * screen's init call all go through loadViewAsync. That method disables the header controls, shows
 * the loading panel and starts a BackgroundWorker. The worker waits briefly, loads the supplier,
 * then hands the UI build to the dispatcher, which re-enables everything when done.
 * CurrentSupplierId is the shared state: 0 means "no supplier", and print, export and refresh
 * refuse to act on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using DorraVex.Utils;
using VisualPrint;

namespace DorraVex.Screens
{
    public partial class TabItemPurchaseListSupplier : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set once by the first Loaded event. Until then, selection changes and the loading panel
        /// are ignored, so filling the combo box during setup starts no load.
        /// </summary>
        private bool layoutCompleted = false;
		/// <summary>
		/// Set by the worker on the first load. From then on the parent's init call does nothing,
		/// and later loads wait 100 ms instead of 300 ms.
		/// </summary>
		private bool initializationLoadDone = false;
        /// <summary>
        /// Doubles as a busy guard. deactivateHeaderControls clears it while a load runs, so
        /// loadViewAsync starts no second worker until activateHeaderControls sets it again.
        /// </summary>
        private bool databaseConnectionAvailable = true;
		/// <summary>
		/// Id of the mandator whose logo and address fill the left side of the header; nothing in
		/// this class changes it.
		/// </summary>
		private int CurrentMandatorId = 1;
		/// <summary>
		/// Id of the selected supplier. 0 matches the placeholder entry and the initial state, and
		/// every action checks for it before loading, printing or exporting.
		/// </summary>
		private int CurrentSupplierId=0;
		/// <summary>
		/// True while refreshMasterData rebuilds the combo box, so the selection changes it causes
		/// do not start a load.
		/// </summary>
		private bool externalRefreshIsRunning = false;
        
		/// <summary>
		/// Die Bestellpositionen des Orrdner-Plans, also die Liste der Artikel
		/// </summary>
		private List<OrderItem> OrderItemList;
		
		/// <summary>
		/// Registers this control on the application object, so code holding the application can
		/// call refreshMasterData and loadDataBySuperordinateInitEvent on it.
		/// </summary>
		public TabItemPurchaseListSupplier()
        {
            InitializeComponent();

            ((DorraVexApplication)Application.Current).TabItemPurchaseListSupplier = this;
        }

        /**
        * Diese Methode wird von anderen Bereichen aufgerufen, um Stammdaten wie
        * die Lieferantenliste neu zu laden.
		* 
		* @param string part name der zu aktualisierenden Datenbloecke
        */
        public void refreshMasterData(string part)
        {
            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;

			// A null part means "refresh everything", and here that is only the supplier list.
			if (part == null || "Suppliers" == part)
			{
				// Must be set before initializeSuppliers replaces ItemsSource; otherwise the
				// resulting SelectionChanged would load a view for a transient selection.
				this.externalRefreshIsRunning = true;

				this.initializeSuppliers();
				
				// The previous supplier is selected again by its id if it is still there; otherwise
				// the first entry is taken, which is the placeholder when there is more than one
				// supplier.
				this.SuppliersComboBox.SelectedValue = this.CurrentSupplierId;
				// -1 means the old id is no longer in the list. Example: supplier 7 was deleted,
				// so index 0 (the placeholder when there are several suppliers) is chosen and
				// CurrentSupplierId becomes 0.
				if (this.SuppliersComboBox.SelectedIndex == -1)
				{
					this.SuppliersComboBox.SelectedIndex = 0;
					this.CurrentSupplierId = ((Supplier)this.SuppliersComboBox.SelectedItem).Id;
				}
				
				// Cleared only after the selection is settled, so the handler never sees the
				// intermediate states.
				this.externalRefreshIsRunning = false;
			}
        }

      
        /**
		 * Diese Methode wird aufgerufen, wenn das übergeordnete Screen initialisiert ist.
		 * Sie lädt die Darstellung, falls dies noch nicht geschehen ist.
         */ 
		public void loadDataBySuperordinateInitEvent()
		{
			// Once initializationLoadDone is true, later init events do nothing, so the parent
			// cannot trigger repeated reloads this way.
			if ( !initializationLoadDone )
			{
				initializeDishplan();
			}
		}


        private void RealizePermissionDependencies()
        {
            // Always makes the export button visible; no permission is checked here.
            this.ExcelExportButton.Visibility = Visibility.Visible;
        }

        private void initializeSuppliers()
        {
			// Read before ItemsSource is replaced, because the new source can change the combo
			// box's selection.
			int selectedIndex = this.SuppliersComboBox.SelectedIndex;
			
            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            ArticleMasterDataManager amdm = pm.GetArticleMasterDataManager();

            ICollection<Supplier> SuppliersList = amdm.GetAllSuppliers();

            // The combo box binds by Name for display and Id as the value, which is what
            // refreshMasterData uses via SelectedValue.
            this.SuppliersComboBox.ItemsSource = SuppliersList;
            this.SuppliersComboBox.DisplayMemberPath = "Name";
            this.SuppliersComboBox.SelectedValuePath = "Id";

			if ( SuppliersList.Count > 0 )
			{
                // With exactly one supplier no placeholder is added, so index 0 is that supplier
                // and its list can load without the user choosing.
                if (SuppliersList.Count > 1)
                {
                    // The placeholder has Id 0, the same value the buttons treat as "no supplier
                    // selected".
                    Supplier emptyToken = new Supplier();
                    emptyToken.Id = 0;
                    emptyToken.Name = "- Lieferant wählen -";

                    ((List<Supplier>)SuppliersList).Insert(0, emptyToken);
                }
				
				// Only when nothing or the first entry was selected is the first entry chosen
				// here; a later selection is left for the caller to restore. If the list is empty,
				// CurrentSupplierId keeps its previous value.
				if (selectedIndex <= 0)
				{
					this.SuppliersComboBox.SelectedIndex = 0;
					this.CurrentSupplierId = ((Supplier)this.SuppliersComboBox.SelectedItem).Id;
				}
			}
        }

		/// <summary>
		/// Startet die Initialisierung des UI.
		/// Diese Methode wird von dem MainScreen angestossen, wenn alle Daten initialisiert sind.
		/// </summary>
        private void initializeDishplan()
        {
			// Returns at once; the actual loading runs on a background worker.
			this.loadViewAsync();
        }

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the tab is shown again; the flag keeps the combo box from
            // being rebuilt each time.
            if (!this.layoutCompleted)
            {
                this.initializeSuppliers();
                this.RealizePermissionDependencies();
                this.layoutCompleted = true;
            }
        }

        private void SuppliersComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Skipped before the first Loaded, during refreshMasterData, and when the selection is
			// cleared. Picking the placeholder sets the id to 0, which loadViewAsync then ignores.
			if ( this.layoutCompleted && !this.externalRefreshIsRunning && this.SuppliersComboBox.SelectedIndex > -1 )
            {
				this.CurrentSupplierId = ((Supplier)this.SuppliersComboBox.SelectedItem).Id;
                this.loadViewAsync();
            }
        }

       
        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
			if (this.CurrentSupplierId == 0)
            {
                MessageBox.Show(
					"Bitte wählen Sie einen Lieferanten aus.",
                    "Warnung",
                    MessageBoxButton.OK, 
					MessageBoxImage.Warning
                );

                return;
            }
			
			  // Prints the MainPart panel, which holds the currently built purchase list.
			  VisualPrintDialog dlg = new VisualPrintDialog(this.MainPart);

		      dlg.ShowDialog();
			  
			  
			  // Changing the bottom margin after each print, by switching between 20 and 21, makes
			  // WPF measure and arrange MainPart again.
			  if ( this.MainPart.Margin.Bottom == 20 )
		      {
		          this.MainPart.Margin = new Thickness(20, 20, 20, 21);
		      }
		      else 
		      {
		          this.MainPart.Margin = new Thickness(20, 20, 20, 20);
		      }
        }

        private void ExcelExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks first that Excel can be used, then that a supplier is selected, so the user
            // sees the Excel message even without a selection.
            if ( !MSOfficeHelper.checkExcel() )
            {
                MessageBox.Show(
                    "Ihr System unterstützt diese Funktion nicht.\r\nMicrosoft Excel 2007 oder neuer muß installiert sein.",
                    "Microsoft Excel Fehler",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );

                return;
            }
           
			if (this.CurrentSupplierId == 0)
            {
                MessageBox.Show(
					"Bitte wählen Sie einen Lieferanten aus.",
                    "Warnung",
                    MessageBoxButton.OK, 
					MessageBoxImage.Warning
                );

                return;
            }
            
            // The export receives only the supplier id and the persistence manager; it does not
            // use the list shown on screen.
            ImportExport.PurchaseListExcelExport exporter = new ImportExport.PurchaseListExcelExport(((DorraVexApplication)Application.Current).PersistenceManager, this.CurrentSupplierId);

            exporter.exortPurchaseList();
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
			// Only ids above 0 are real suppliers; the placeholder and the initial state both give
			// 0.
			if (this.CurrentSupplierId > 0)
            {
				this.loadViewAsync();
            }
            else
            {
                MessageBox.Show(
					"Bitte wählen Sie einen Lieferanten aus.",
                    "Warnung",
                    MessageBoxButton.OK, 
					MessageBoxImage.Warning
                );
            }
        }
		
		/// <summary>
		/// Startet den Hintergrund Thread zum Laden der Daten und setzt den View.
		/// </summary>
		private void loadViewAsync()
        {
            // Does nothing while another load is running (the flag is false) or when no supplier
            // is selected.
            if (this.databaseConnectionAvailable && this.CurrentSupplierId > 0)
            {
                this.deactivateHeaderControls();
                this.showLoadingPopup();
				
				BackgroundWorker LoaderThreadPurchasingListByBackgroundWorker = new BackgroundWorker();
                LoaderThreadPurchasingListByBackgroundWorker.DoWork += new DoWorkEventHandler(SetViewByBackgroundWorker_DoWork);
                // Handles only exceptions thrown in DoWork itself, such as from loading the
                // supplier. On success the panel is hidden and the controls are re-enabled at the
                // end of the dispatched UI work instead.
                LoaderThreadPurchasingListByBackgroundWorker.RunWorkerCompleted += (s, args) =>
                {
                    if (args.Error != null)
                    {
                        this.hideLoadingPopup();
                        this.activateHeaderControls();
                    }
                };
                LoaderThreadPurchasingListByBackgroundWorker.RunWorkerAsync();
            }
        }
		
		/// <summary>
		/// Setzt den View
		/// </summary>
		private void SetViewByBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread. The short sleep gives the loading panel time to appear
			// before the UI thread gets busy, and the first load waits longer than later ones.
			if ( !this.initializationLoadDone )
			{
				Thread.Sleep(300);

				this.initializationLoadDone = true;
			}
			else 
			{
				Thread.Sleep(100);
			}

            // Only the supplier lookup runs on this thread; the article list and the mandator are
            // loaded inside the dispatched action on the UI thread.
            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            ArticleMasterDataManager amdm = pm.GetArticleMasterDataManager();
			
			 // load supplier
            Supplier currentSupplier = (Supplier)pm.Get(typeof(Supplier), this.CurrentSupplierId);
			
			// build the view on the UI thread
            this.Dispatcher.BeginInvoke(new Action(() =>
			{
				// remove previous purchase plan
                if (this.MainPart.Children.Count > 0)
					this.MainPart.Children.RemoveAt(0);
					
				
	            // Rebuilds OrderItemList for the supplier before getPurchaseTable reads it further
	            // down.
	            this.preparePurchasePlan(DateTime.Today, currentSupplier);
				
				StackPanel PurchasePlan = null;
				
				PurchasePlan = new StackPanel();
				
				// Mandator data fills the left header and the logo; an empty or missing logo file
				// name, or a missing file, leaves the logo out.
				Mandator currentMandator = (Mandator)pm.Get(typeof(Mandator), this.CurrentMandatorId);
				
				
                if (currentMandator.LogoFilename != null && currentMandator.LogoFilename != "")
                {
                    string imgPath = ((DorraVexApplication)(Application.Current)).WORK_DIRECTORY + "\\" + currentMandator.LogoFilename;
                    
                    if (File.Exists(imgPath))
                    {
                        System.Windows.Controls.Image originalImage = new System.Windows.Controls.Image();
                        BitmapImage myBitmapImage = new BitmapImage();

                        // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                        myBitmapImage.BeginInit();
                        // OnLoad reads the whole image at EndInit, so the file is not kept open
                        // after the bitmap is created.
                        myBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        myBitmapImage.UriSource = new Uri(imgPath);
                        myBitmapImage.EndInit();

                        originalImage.Source = myBitmapImage;
                        // Caps the logo at 150 by 100 while keeping its aspect ratio, the Image
                        // default.
                        originalImage.MaxHeight = 100;
                        originalImage.MaxWidth = 150;
                        originalImage.Margin = new Thickness(0, 0, 0, 10);
                        originalImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                        PurchasePlan.Children.Add(originalImage);
                    }
                }               
                
                DockPanel headerPanel = new DockPanel();
                // 678 matches the width of the date bar below it, so both addresses line up with
                // its edges.
                headerPanel.Width = 678;
                headerPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				

                //
                // Left part
                //
                StackPanel addressPanelLeft = new StackPanel();

                headerPanel.Children.Add(addressPanelLeft);
                DockPanel.SetDock(addressPanelLeft, Dock.Left);

                addressPanelLeft.Children.Add(this.getTextBlock(
                    currentMandator.Name, "PurchaseAddressHeadline"
                ));

                // Contact person and mail lines are left out when empty. Street, city, phone and
                // fax lines are always added, even if their values are empty.
                if (currentMandator.ContactPerson != null && currentMandator.ContactPerson != "")
                {
                    addressPanelLeft.Children.Add(this.getTextBlock(
                        "Ansprechpartner: " + currentMandator.ContactPerson, "PurchaseAddress"
                    ));
                }

                TextBlock textBlock = null;

                textBlock = this.getTextBlock(
                    currentMandator.Street, "PurchaseAddress"
                );
                // The 5-unit top margins split the address into name, postal lines and contact
                // lines.
                textBlock.Margin = new Thickness(0, 5, 0, 0);
                addressPanelLeft.Children.Add(textBlock);
                addressPanelLeft.Children.Add(this.getTextBlock(
                    currentMandator.Zipcode + " " + currentMandator.City, "PurchaseAddress"
                ));

                textBlock = this.getTextBlock(
                    "Fon " + currentMandator.Phone, "PurchaseAddress"
                );
                textBlock.Margin = new Thickness(0, 5, 0, 0);
                addressPanelLeft.Children.Add(textBlock);
                    
                addressPanelLeft.Children.Add(this.getTextBlock(
                    "Fax " + currentMandator.Fax, "PurchaseAddress"
                ));

                if (currentMandator.Email != null && currentMandator.Email != "")
                {
                    addressPanelLeft.Children.Add(this.getTextBlock(
                        "Mail " + currentMandator.Email, "PurchaseAddress"
                    ));
                }
				
				// right part
				StackPanel addressPanelRight = new StackPanel();
                // Docked right, this block sits against the right edge of the 678-wide header,
                // opposite the mandator block.
                addressPanelRight.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

                headerPanel.Children.Add(addressPanelRight);
                DockPanel.SetDock(addressPanelRight, Dock.Right);
                
					
                addressPanelRight.Children.Add(this.getTextBlock(
                    currentSupplier.CompanyName, "PurchaseAddressHeadline"
                ));
                // The supplier block uses CompanyName as its heading and "z.H." for the contact
                // person, with the same empty-value rules as the mandator block.
                if (currentSupplier.ContactPerson != null && currentSupplier.ContactPerson != "")
                {
                    addressPanelRight.Children.Add(this.getTextBlock(
                        "z.H.: " + currentSupplier.ContactPerson, "PurchaseAddress"
                    ));
                }

                textBlock = this.getTextBlock(
                    currentSupplier.Street, "PurchaseAddress"
                );
                textBlock.Margin = new Thickness(0, 5, 0, 0);
                addressPanelRight.Children.Add(textBlock);
                addressPanelRight.Children.Add(this.getTextBlock(
                    currentSupplier.Zipcode + " " + currentSupplier.City, "PurchaseAddress"
                ));

                textBlock = this.getTextBlock(
                    "Fon " + currentSupplier.Phone, "PurchaseAddress"
                );
                textBlock.Margin = new Thickness(0, 5, 0, 0);
                addressPanelRight.Children.Add(textBlock);
                    
                addressPanelRight.Children.Add(this.getTextBlock(
                    "Fax " + currentSupplier.Fax, "PurchaseAddress"
                ));
				
                if (currentSupplier.Email != null && currentSupplier.Email != "")
                {
                    addressPanelRight.Children.Add(this.getTextBlock(
                        "Mail " + currentSupplier.Email, "PurchaseAddress"
                    ));
                }

                PurchasePlan.Children.Add(headerPanel);
                

                //
                // Datum Bestellung / Datum Lieferung
                //
                DockPanel purchaseDatePanel = new DockPanel();
                Border purchaseDatePanelBorder = new Border();
                // A line above and below only, framing the date row as a band across the page.
                purchaseDatePanelBorder.BorderThickness = new Thickness(0, 1, 0, 1);
                purchaseDatePanelBorder.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF555555"));
                purchaseDatePanelBorder.Child = purchaseDatePanel;
                purchaseDatePanelBorder.Width = 678;
                purchaseDatePanelBorder.Height = 50;
                purchaseDatePanelBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                purchaseDatePanelBorder.Margin = new Thickness(0, 10, 0, 10);
                
                // Datum Bestellung
                StackPanel purchaseDatePanelLeft = new StackPanel();
                purchaseDatePanel.Children.Add(purchaseDatePanelLeft);
                DockPanel.SetDock(purchaseDatePanelLeft, Dock.Left);
                
                purchaseDatePanelLeft.Orientation = Orientation.Horizontal;
                purchaseDatePanelLeft.VerticalAlignment = VerticalAlignment.Center;

                purchaseDatePanelLeft.Children.Add(this.getTextBlock(
                    "Bestelldatum: ", "PurchaseDateText"
                ));

                // Formatted with the current culture, giving weekday name, day, month name and
                // year.
                purchaseDatePanelLeft.Children.Add(this.getTextBlock(
                    DateTime.Today.ToString("dddd, d. MMMM yyyy"), "PurchaseDate"
                ));
                
                // Datum Lieferung
                StackPanel purchaseDatePanelRight = new StackPanel();
                purchaseDatePanel.Children.Add(purchaseDatePanelRight);
                DockPanel.SetDock(purchaseDatePanelRight, Dock.Right);
                
                purchaseDatePanelRight.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                
                purchaseDatePanelRight.Orientation = Orientation.Horizontal;
                purchaseDatePanelRight.VerticalAlignment = VerticalAlignment.Center;

                TextBlock datumLieferungslabel = this.getTextBlock(
                    "Lieferdatum: ", "PurchaseDateText"
                );
                datumLieferungslabel.Margin = new Thickness(0, 3, 3, 0);
                purchaseDatePanelRight.Children.Add(datumLieferungslabel);
                
                // An empty 150 by 30 box next to "Lieferdatum" holds no data; it is left blank so
                // a delivery date can be written in on the printout.
                Border rightDeliveryRemark = new Border();
                rightDeliveryRemark.BorderThickness = new Thickness(1);
                rightDeliveryRemark.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF555555"));
                rightDeliveryRemark.Height = 30;
                rightDeliveryRemark.Width = 150;
                rightDeliveryRemark.Child = new TextBlock();

                purchaseDatePanelRight.Children.Add(rightDeliveryRemark);

                PurchasePlan.Children.Add(purchaseDatePanelBorder);
                
                // Reads the OrderItemList that preparePurchasePlan filled earlier in this same
                // action.
                PurchasePlan.Children.Add(this.getPurchaseTable());

                this.MainPart.Children.Add(PurchasePlan);
					
				// Re-enabling the controls also sets the busy flag back to true, so the next load
				// can start.
				this.hideLoadingPopup();
                this.activateHeaderControls();
			} ), null);
		}
        
        /// <summary>
        /// Builds the purchase table
        /// </summary>
        private UIElement getPurchaseTable()
        {
			
            Border tableBorder = new Border();
            tableBorder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Only the left and top borders are drawn, in the same colour as the background.
            tableBorder.BorderThickness = new Thickness(1, 1, 0, 0);
            tableBorder.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
            tableBorder.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFf5f5f5"));
            
            StackPanel purchaseTable = new StackPanel();

            tableBorder.Child = purchaseTable;

            // individual row
            StackPanel dataRow = new StackPanel();
            dataRow.Orientation = Orientation.Horizontal;
            
            /*
             * Header line
             */
            TextBlock textField = null;

            textField = this.getTextBlock(
                "Zielmenge", "TableHeader"
            );
            // Header widths 80 + 100 + 300 + 100 + 86 = 666, and every data row below uses the
            // same column widths so the columns line up.
            textField.Width = 80;
            textField.TextAlignment = System.Windows.TextAlignment.Right;
            dataRow.Children.Add(textField);

            textField = this.getTextBlock(
                "Best.Nr.", "TableHeader"
            );
            textField.Width = 100;
            dataRow.Children.Add(textField);

            textField = this.getTextBlock(
                "Lebensmittel", "TableHeader"
            );
            textField.Width = 300;
            dataRow.Children.Add(textField);
            
            textField = this.getTextBlock(
                "Bestellmenge", "TableHeader"
            );
            textField.Width = 100;
            textField.TextAlignment = System.Windows.TextAlignment.Right;
            dataRow.Children.Add(textField);
            
            textField = this.getTextBlock(
                "Einheit", "TableHeader"
            );
            textField.Width = 86;
            dataRow.Children.Add(textField);


            purchaseTable.Children.Add(dataRow);

            /*
             * Data lines
             */
            int i = 0;
            // Each data row is built in the same column order as the header: target quantity,
            // order number, name, a blank order-quantity box, and unit.
            foreach (OrderItem item in this.OrderItemList)
            {
                // individual row
                dataRow = new StackPanel();
                dataRow.Orientation = Orientation.Horizontal;
                
              
                textField = this.getTextBlock(
                    item.Article.TargetQuantityStored, "TableContentField"
                );
                textField.TextAlignment = TextAlignment.Right;
                textField.Width = 80;
                dataRow.Children.Add(textField);

                textField = this.getTextBlock(
                    item.Article.OrderId, "TableContentField"
                );
                textField.Width = 100;
                dataRow.Children.Add(textField);

                textField = this.getTextBlock(
                    item.Article.Name, "TableContentField"
                );
                textField.Width = 300;
                dataRow.Children.Add(textField);
                
                // empty space for handwriting on printed version
                textField = this.getTextBlock(
                    "", "TableContentField"
                );
                textField.TextAlignment = TextAlignment.Right;
                // 98 wide plus the 1-unit left and right border gives 100, the width of the
                // "Bestellmenge" header above it.
                textField.Width = 98;
                // Takes 2 off the height the TableContentField style yields, matching the 1-unit
                // top and bottom border, so the boxed cell keeps the row height.
                textField.Height = textField.Height - 2;
                Border arithmeticRowBorderLeft = new Border();
                // The style's margin moves to the border, and the text block's own margin is
                // cleared, so the outside spacing stays as in the other cells while the text sits
                // inside the frame.
                arithmeticRowBorderLeft.Margin = textField.Margin;
                arithmeticRowBorderLeft.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF555555"));
                arithmeticRowBorderLeft.BorderThickness = new Thickness(1);
                textField.Margin = new Thickness(0);
                arithmeticRowBorderLeft.Child = textField;
                dataRow.Children.Add(arithmeticRowBorderLeft);
                
                
               
                string orderUnitText = item.Article.OrderUnitText;

				// Falls back to the short name of the article's base unit when no order unit text
				// is set.
				if ( orderUnitText == null || "" == orderUnitText )
				{
					orderUnitText = item.Article.Unit.ShortName;
				}

                textField = this.getTextBlock(
                    orderUnitText, "TableContentField"
                );
                textField.Width = 86;  
                dataRow.Children.Add(textField);

                purchaseTable.Children.Add(dataRow);

                i++;
            }
            
            return tableBorder;
        }

        /// <summary>
        /// Returns a TextBlock. Can be used in print mode for UI like reports etc.
        /// </summary>
        /// <param name="style">Name a style. Pass null value for default</param>
        private TextBlock getTextBlock(string text, string style)
        {
            TextBlock textBlock = new TextBlock();

            if (style != null)
            {
                // FindResource throws when no resource has that key, so every style name passed in
                // must exist in the control's resources.
                textBlock.Style = (Style)this.FindResource(style);
            }
            
            textBlock.Text = text;

            return textBlock;
        }

        private TextBlock getTextBlock(string text, int fontSize, FontWeight fontWeight, string colorHex, int width)
        {
            TextBlock textBlock = new TextBlock();
			
			// A width of 0 or less leaves the width automatic.
			if (width > 0)
				textBlock.Width = width;
			
			textBlock.Margin = new Thickness(0, 2, 5, 2);
            textBlock.Text = text;
            textBlock.FontSize = fontSize;
            textBlock.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            // colorHex must be a string ColorConverter accepts, such as "#FF555555"; the cast from
            // its result assumes a colour.
            textBlock.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(colorHex));
            textBlock.FontWeight = fontWeight;
            textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            textBlock.TextWrapping = TextWrapping.Wrap;

            return textBlock;
        }

        /// <summary>
        /// Creates list with all articles of supplier x. 
		/// The amount of each article is zero, because zero articles are ordered in first place.
        /// </summary>
        private void preparePurchasePlan(DateTime startDate, Supplier supplier)
        {
            // Starts a fresh list on every load, so rows from a previously shown supplier never
            // carry over.
            this.OrderItemList = new List<OrderItem>();
            
            DorraVexBusinessObjects.Persistence.PersistenceManager pm = ((DorraVexApplication)Application.Current).PersistenceManager;
            ArticleMasterDataManager amdm = pm.GetArticleMasterDataManager();
            
			ICollection<Article> Articles = amdm.GetAllArticles(
				supplier, 
				1
			);
			
			// Each article becomes one order item with quantity 0. The printed "Bestellmenge"
			// column stays blank for handwriting.
			for (int k = 0; k < Articles.Count; k++)
			{
				Article article = Articles.ElementAt(k);

				OrderItem newOrderItem = new OrderItem();
                newOrderItem.Article = article;
                newOrderItem.Quantity = 0.0f;
                                                
                this.addOrderItemToInternalList(newOrderItem);
			}
        }

        /// <summary>
        /// Add an orderItem to the internal list. If this orderItem already exists,
        /// increment the added amount of the orderItem existing in the list.
        /// </summary>
        /// <param name="orderItem">Order</param>
        private void addOrderItemToInternalList(OrderItem orderItem) 
        {
            // Matches by Article.Id. Example: articles with ids 5, 7 and 5 give two rows, and the
            // second 5 adds its 0 to the first, so the shown values do not change.
            foreach(OrderItem existingOrderItem in this.OrderItemList)
            {
                if (existingOrderItem.Article.Id == orderItem.Article.Id)
                {
                    existingOrderItem.Quantity += orderItem.Quantity;
                    
                    return;
                }
            }
            
            // falls bisher nicht vorhanden, neu hinzufuegen
            this.OrderItemList.Add(orderItem);
        }

        //*************************************************************************
        // Controlling Block
        //*************************************************************************

        private void showLoadingPopup()
        {
            // Before the first Loaded, the loading panel stays hidden and MainPart stays visible.
            if (!this.layoutCompleted)
                return;

            this.LoadingPanel.Visibility = Visibility.Visible;
            this.MainPart.Visibility = Visibility.Hidden;
        }

        private void hideLoadingPopup()
        {
            // Hides with Hidden rather than Collapsed, so the loading panel keeps its place in the
            // layout.
            this.LoadingPanel.Visibility = Visibility.Hidden;
            this.MainPart.Visibility = Visibility.Visible;
        }

        private void deactivateHeaderControls()
        {
            // Clearing this flag is what keeps loadViewAsync from starting a second worker until
            // the current load finishes.
            this.databaseConnectionAvailable = false;
            // The export button is not disabled and stays usable while a load runs.
            this.SuppliersComboBox.IsEnabled = false;
            this.RefreshButton.IsEnabled = false;
            this.PrintButton.IsEnabled = false;
        }

        private void activateHeaderControls()
        {
            // Called when the UI build completes or when the worker fails; it restores the busy
            // flag and all three header controls.
            this.databaseConnectionAvailable = true;
            this.SuppliersComboBox.IsEnabled = true;
            this.RefreshButton.IsEnabled = true;
            this.PrintButton.IsEnabled = true;
        }

        
    }
}
