using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DorraVexBusinessObjects.Domain;
using DorraVex.Screens.Popups;

namespace DorraVex.Screens
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            ((DorraVexApplication)Application.Current).MainWindow = this;

            DorraVexApplication application = (DorraVexApplication)Application.Current;
            this.ApplicationBrandText.Text = application.APPLICATION_BRAND;
            this.SetVisibleLicenseTitles(!application.IsEvaluationPhase());
            this.loadLogo();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (((DorraVexApplication)Application.Current).IsEvaluationPhase())
            {
                // The popup decides itself about the trial days and the key; closing it without
                // a licence shuts the application down.
                LicenseKeyPopupWindow licenseKeyPopupWindow = new LicenseKeyPopupWindow();
                licenseKeyPopupWindow.ParentControl = this;
                licenseKeyPopupWindow.Owner = this;
                licenseKeyPopupWindow.ShowDialog();
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the lists and combo boxes of the screens and from
            // the inner tab controls; only a tab control's own change counts here.
            if (e.OriginalSource != sender)
            {
                return;
            }

            // A group tab has no Tag; its inner tab control reports its own selection once shown.
            TabItem tabItem = ((TabControl)sender).SelectedItem as TabItem;
            if (tabItem == null || tabItem.Tag == null)
            {
                return;
            }

            string screenName = (string)tabItem.Tag;
            if (tabItem.Content == null)
            {
                // The screen is created only now, so it registers itself with the application
                // just before its first Loaded and no refreshMasterData can reach it earlier.
                tabItem.Content = this.createScreen(screenName);
            }

            // Deferred until the tab is laid out, so a screen can scroll its selection into view.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => ((DorraVexApplication)Application.Current).notifyTabItemClicked(screenName)));
        }

        private UserControl createScreen(string screenName)
        {
            switch (screenName)
            {
                case "TabItemCalculationArticles":
                    return new TabItemCalculationArticles();
                case "TabItemCalculationDishes":
                    return new TabItemCalculationDishes();
                case "TabItemCalculationMeals":
                    return new TabItemCalculationMeals();
                case "TabItemCalculationCriticalSubstances":
                    return new TabItemCalculationCriticalSubstances();
                case "TabItemCalculationDishRepetitionRules":
                    return new TabItemCalculationDishRepetitionRules();
                case "TabItemDishplanMain":
                    TabItemDishplanMain tabItemDishplanMain = new TabItemDishplanMain();
                    this.callAfterFirstLoaded(tabItemDishplanMain, tabItemDishplanMain.loadDataBySuperordinateInitEvent);
                    return tabItemDishplanMain;
                case "TabItemDishplanStatistics":
                    TabItemDishplanStatistics tabItemDishplanStatistics = new TabItemDishplanStatistics();
                    this.callAfterFirstLoaded(tabItemDishplanStatistics, tabItemDishplanStatistics.loadDataBySuperordinateInitEvent);
                    return tabItemDishplanStatistics;
                case "TabItemProductionMain":
                    TabItemProductionMain tabItemProductionMain = new TabItemProductionMain();
                    this.callAfterFirstLoaded(tabItemProductionMain, tabItemProductionMain.loadDataBySuperordinateInitEvent);
                    return tabItemProductionMain;
                case "TabItemPurchaseMain":
                    TabItemPurchaseMain tabItemPurchaseMain = new TabItemPurchaseMain();
                    this.callAfterFirstLoaded(tabItemPurchaseMain, tabItemPurchaseMain.loadDataBySuperordinateInitEvent);
                    return tabItemPurchaseMain;
                case "TabItemPurchaseListSupplier":
                    TabItemPurchaseListSupplier tabItemPurchaseListSupplier = new TabItemPurchaseListSupplier();
                    this.callAfterFirstLoaded(tabItemPurchaseListSupplier, tabItemPurchaseListSupplier.loadDataBySuperordinateInitEvent);
                    return tabItemPurchaseListSupplier;
                case "AccountingAnnualPlanning":
                    return new AccountingAnnualPlanning();
                case "AccountingCredits":
                    AccountingCredits accountingCredits = new AccountingCredits();
                    this.callAfterFirstLoaded(accountingCredits, accountingCredits.loadDataBySuperordinateInitEvent);
                    return accountingCredits;
                case "AccountingDebits":
                    AccountingDebits accountingDebits = new AccountingDebits();
                    this.callAfterFirstLoaded(accountingDebits, accountingDebits.loadDataBySuperordinateInitEvent);
                    return accountingDebits;
                case "AccountingStatistics":
                    AccountingStatistics accountingStatistics = new AccountingStatistics();
                    this.callAfterFirstLoaded(accountingStatistics, accountingStatistics.loadDataBySuperordinateInitEvent);
                    return accountingStatistics;
                case "AccountingOutputTypes":
                    return new AccountingOutputTypes();
                case "PropertiesArticleCategories":
                    return new PropertiesArticleCategories();
                case "PropertiesArticleUnits":
                    return new PropertiesArticleUnits();
                case "PropertiesCalculationUnits":
                    return new PropertiesCalculationUnits();
                case "PropertiesCriticalSubstances":
                    return new PropertiesCriticalSubstances();
                case "PropertiesDishCategories":
                    return new PropertiesDishCategories();
                case "PropertiesMealCategories":
                    return new PropertiesMealCategories();
                case "PropertiesMealTypeCategories":
                    return new PropertiesMealTypeCategories();
                case "PropertiesMealTypes":
                    return new PropertiesMealTypes();
                case "PropertiesMealLabels":
                    return new PropertiesMealLabels();
                case "PropertiesSuppliers":
                    return new PropertiesSuppliers();
                case "PropertiesMandator":
                    return new PropertiesMandator();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The screens fill their combo boxes in their own Loaded handler, which was attached
        /// first; their first data load starts right after it, once.
        /// </summary>
        private void callAfterFirstLoaded(UserControl screen, Action loadData)
        {
            RoutedEventHandler firstLoaded = null;
            firstLoaded = delegate(object sender, RoutedEventArgs e)
            {
                screen.Loaded -= firstLoaded;
                loadData();
            };
            screen.Loaded += firstLoaded;
        }

        public void loadLogo()
        {
            Mandator mandator = (Mandator)((DorraVexApplication)Application.Current).PersistenceManager.Get(typeof(Mandator), 1);

            string fullPath = ((DorraVexApplication)Application.Current).WORK_DIRECTORY + @"\" + ((mandator.LogoFilename != null && mandator.LogoFilename != "") ? mandator.LogoFilename : "filenotexist.filenotexist");

            if (File.Exists(fullPath))
            {
                BitmapImage logoBitmapImage = new BitmapImage();
                logoBitmapImage.BeginInit();
                // OnLoad closes the file after loading, so the logo can be replaced or deleted
                // while it is shown.
                logoBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                logoBitmapImage.UriSource = new Uri(fullPath);
                logoBitmapImage.EndInit();

                this.Logo.Source = logoBitmapImage;
            }
            else
            {
                this.Logo.Source = null;
            }
        }

        /// <summary>
        /// Shows the licensed product name, or the trial note while no key is stored. The title is
        /// built again because the product name follows the stored key.
        /// </summary>
        public void SetVisibleLicenseTitles(bool visible)
        {
            DorraVexApplication application = (DorraVexApplication)Application.Current;
            this.Title = application.APPLICATION_BRAND + " " + application.APPLICATION_NAME + " Version " + application.VERSION;
            this.LicenseTitleText.Text = application.APPLICATION_NAME + " Version " + application.VERSION;
            this.LicenseTitleText.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            this.EvaluationTitleText.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
