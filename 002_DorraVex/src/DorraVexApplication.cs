using System;
using System.Windows;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using System.Diagnostics;
using DorraVex.Screens;

namespace DorraVex
{
    public class DorraVexApplication : Application
    {    
        // Methoden für die Lizenzierung

        public static string VERSION_STANDARD = "1";
        public static string VERSION_PREMIUM = "2";
        public static string VERSION_PREMIUM_COMFORT = "3";

        public static string _VERSION = "3.7.0"; // Version ohne Lizenznummer (1, 2 oder 3)
        public static string _APPLICATION_BRAND = "DorraVex";
        public static string _APPLICATION_NAME = "Küchenadmin 2014";

        public static string _RELEASE_NUMBER = VERSION_PREMIUM;
        public static int _RELEASE_YEAR = 14;
        public static string _WORK_DIRECTORYNAME = "DorraVex";
        public static bool _IS_TEST_VERSION = false;
        public static int _MIN_MEAL_COMPONENTS_COUNT = 4;


        public string VERSION
        {
            get
            {
                if (!IS_TEST_VERSION)
                {
                    return _VERSION + "." + _RELEASE_NUMBER + "." + _RELEASE_YEAR;
                }
                else
                {
                    return _VERSION + " zum Test";
                }
            }
            private set { }
        }

        public string APPLICATION_BRAND
        {
            get{ return _APPLICATION_BRAND; }
            private set { }
        }

        public string PRODUCT_NAME
        {
            get
            {
                string result = "";
                string releaseNumber = GetRealVersionNumber();
                if (releaseNumber == DorraVexApplication.VERSION_STANDARD) { result = "Standard"; }
                else if (releaseNumber == DorraVexApplication.VERSION_PREMIUM) { result = "Premium"; }
                else if (releaseNumber == DorraVexApplication.VERSION_PREMIUM_COMFORT) { result = "Premium"; }
                return result;
            }
            
            private set {}
        }

        public string APPLICATION_NAME
        {
            get
            {
                string result = _APPLICATION_NAME;
                if (!IS_TEST_VERSION)
                {
                    result = result + " " + PRODUCT_NAME;
                }
                else
                {
                    result = result + " DEMO";
                }
                return result;
            }
            private set { }
        }

        public string RELEASE_NUMBER
        {
            get{return _RELEASE_NUMBER;}
            private set{}
        }

        public int RELEASE_YEAR
        {
            get { return _RELEASE_YEAR; }
            private set { }
        }

        public string WORK_DIRECTORY
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + _WORK_DIRECTORYNAME;
            }
            private set {}
        }

        public bool IS_TEST_VERSION
        {
            get{ return _IS_TEST_VERSION; }
            private set { }
        }

        public int MIN_MEAL_COMPONENTS_COUNT
        {
            get { return _MIN_MEAL_COMPONENTS_COUNT; }
            private set { }
        }

        private PersistenceManager _PersistenceManager;
        private MainWindow _MainWindow;

        private TabItemCalculationArticles _TabItemCalculationArticles;
        private TabItemCalculationDishes _TabItemCalculationDishes;
        private TabItemCalculationMeals _TabItemCalculationMeals;
        private TabItemCalculationCriticalSubstances _TabItemCalculationCriticalSubstances;
        private PropertiesMealLabels _PropertiesMealLabels;
        private PropertiesMealTypes _PropertiesMealTypes;
        private TabItemCalculationDishRepetitionRules _TabItemCalculationDishRepetitionRules;
        private TabItemDishplanMain _TabItemDishplanMain;
        private TabItemProductionMain _TabItemProductionMain;
        private TabItemPurchaseMain _TabItemPurchaseMain;
        private TabItemPurchaseListSupplier _TabItemPurchaseListSupplier;
        private AccountingAnnualPlanning _AccountingAnnualPlanning;
        private AccountingCredits _AccountingCredits;
        private AccountingDebits _AccountingDebits;
        private AccountingStatistics _AccountingStatistics;
        private TabItemDishplanStatistics _TabItemDishplanStatistics;

        private bool _contentLoaded;


        public static new DorraVexApplication Current
        {
            get { return (DorraVexApplication)Application.Current; }
        }

        public PersistenceManager PersistenceManager
        {
            get { return _PersistenceManager; }
            set { this._PersistenceManager = value; }
        }

        public MainWindow MainWindow
        {
            get { return _MainWindow; }
            set { this._MainWindow = value; }
        }
        
        public TabItemCalculationArticles TabItemCalculationArticles 
        { 
            get { return _TabItemCalculationArticles; }
            set { this._TabItemCalculationArticles = value; }
        }
        public TabItemCalculationDishes TabItemCalculationDishes
        {
            get { return _TabItemCalculationDishes; }
            set { this._TabItemCalculationDishes = value; }
        }
        public TabItemCalculationMeals TabItemCalculationMeals
        {
            get { return _TabItemCalculationMeals; }
            set { this._TabItemCalculationMeals = value; }
        }

        public TabItemCalculationDishRepetitionRules TabItemCalculationDishRepetitionRules
        {
            get { return _TabItemCalculationDishRepetitionRules; }
            set { this._TabItemCalculationDishRepetitionRules = value; }
        }
        public TabItemCalculationCriticalSubstances TabItemCalculationCriticalSubstances
        {
            get { return _TabItemCalculationCriticalSubstances; }
            set { this._TabItemCalculationCriticalSubstances = value; }
        }
        
        public PropertiesMealLabels PropertiesMealLabels
        {
            get { return _PropertiesMealLabels; }
            set { this._PropertiesMealLabels = value; }
        }
        public PropertiesMealTypes PropertiesMealTypes
        {
            get { return _PropertiesMealTypes; }
            set { this._PropertiesMealTypes = value; }
        }
        public TabItemDishplanMain TabItemDishplanMain
        {
            get { return _TabItemDishplanMain; }
            set{ this._TabItemDishplanMain = value;}
        }

        public TabItemProductionMain TabItemProductionMain
        {
            get { return _TabItemProductionMain; }
            set { this._TabItemProductionMain = value; }
        }

        public TabItemPurchaseMain TabItemPurchaseMain
        {
            get { return _TabItemPurchaseMain; }
            set { this._TabItemPurchaseMain = value; }
        }
        public TabItemPurchaseListSupplier TabItemPurchaseListSupplier
        {
            get { return _TabItemPurchaseListSupplier; }
            set { this._TabItemPurchaseListSupplier = value; }
        }

        public AccountingAnnualPlanning AccountingAnnualPlanning
        {
            get { return _AccountingAnnualPlanning; }
            set { this._AccountingAnnualPlanning = value; }
        }
        public AccountingCredits AccountingCredits
        {
            get { return _AccountingCredits; }
            set { this._AccountingCredits = value; }
        }
        public AccountingDebits AccountingDebits
        {
            get { return _AccountingDebits; }
            set { this._AccountingDebits = value; }
        }
        public AccountingStatistics AccountingStatistics
        {
            get { return _AccountingStatistics; }
            set { this._AccountingStatistics = value; }
        }
        public TabItemDishplanStatistics TabItemDishplanStatistics
        {
            get { return _TabItemDishplanStatistics; }
            set { this._TabItemDishplanStatistics = value; }
        }

        public void notifyArticleMasterDataChanged(string part)
        {
            if (TabItemCalculationArticles != null) { TabItemCalculationArticles.refreshMasterData(part); }
            if (TabItemCalculationDishes != null) { TabItemCalculationDishes.refreshMasterData(part); }
            if (TabItemCalculationMeals != null) { TabItemCalculationMeals.refreshMasterData(part); }
            if (TabItemCalculationDishRepetitionRules != null) { TabItemCalculationDishRepetitionRules.refreshMasterData(part); }
            if (TabItemCalculationCriticalSubstances != null) { TabItemCalculationCriticalSubstances.refreshMasterData(part); }
            if (PropertiesMealLabels != null) { PropertiesMealLabels.refreshMasterData(part); }
            if (PropertiesMealTypes != null) { PropertiesMealTypes.refreshMasterData(part); }
            if (TabItemDishplanMain != null) { TabItemDishplanMain.refreshMasterData(part); }
            if (TabItemDishplanStatistics != null) { TabItemDishplanStatistics.refreshMasterData(part); }
            if (TabItemProductionMain != null) { TabItemProductionMain.refreshMasterData(part); }
            if (TabItemPurchaseMain != null) { TabItemPurchaseMain.refreshMasterData(part); }
            if (TabItemPurchaseListSupplier != null) { TabItemPurchaseListSupplier.refreshMasterData(part); }
            if (AccountingAnnualPlanning != null) { AccountingAnnualPlanning.refreshMasterData(part); }
            if (AccountingCredits != null) { AccountingCredits.refreshMasterData(part); }
            if (AccountingDebits != null) { AccountingDebits.refreshMasterData(part); }
            if (AccountingStatistics != null) { AccountingStatistics.refreshMasterData(part); }
        }

        public void notifyNewArticleCreated(int newEntityId)
        {
            if (TabItemCalculationCriticalSubstances != null) { TabItemCalculationCriticalSubstances.considerNewArticleCreated(newEntityId); }
        }

        public void notifyTabItemClicked(string tabItemName)
        {
            if (tabItemName == "TabItemCalculationCriticalSubstances")
            {
                TabItemCalculationCriticalSubstances.considerVisiblityToTheUser();
            }
            
        }

        protected override void OnStartup(StartupEventArgs e)
        {

            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler( AppUnhandledException );
            Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(AppDispatcherUnhandledException);

            // Verhalten von .NET 4: ein an eine Zahl gebundenes Textfeld (UpdateSourceTrigger=PropertyChanged) behält beim Tippen das Komma ("3," vor "3,50")
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;

            try
            {
                PersistenceManager = new PersistenceManager();
                base.OnStartup(e); 
            }
            catch (Exception error)
            {
                String errorMessage = @"Es konnte keine Verbindung zur Datenbank aufgebaut werden. DorraVex kann nicht gestartet werden.";
                errorMessage = errorMessage + Environment.NewLine + Environment.NewLine + error.Message;
                CloseDorraVex(errorMessage);   
            }
            
            if (IS_TEST_VERSION != PersistenceManager.IS_TEST_VERSION)
            {
                String errorMessage = @"DorraVex kann nicht gestartet werden. Das aktuelle Programm ist nicht mit den beiligenden Programmbibliotheken kompatibel.";
                CloseDorraVex(errorMessage);   
            }
        }

        void AppUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.ToString());
            MessageBox.Show(String.Format(@"Entschuldigung, das hätte nicht passieren dürfen. Es ist ein unerwarteter Fehler aufgetreten. Das Programm wird geschlossen."),
                        @"Fehler: Application",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
            CloseDorraVex(null);
        }
        void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.ToString());
            MessageBox.Show(String.Format(@"Entschuldigung, das hätte nicht passieren dürfen. Es ist ein unerwarteter Fehler aufgetreten. Das Programm wird geschlossen."),
                        @"Fehler: Dispatcher",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
            e.Handled = false;
            CloseDorraVex(null);
        }

        public void CloseDorraVex(String errorMessage)
        {
            if (errorMessage != null)
            {
                Window window = new Window()
                {
                    AllowsTransparency = true,
                    Background = System.Windows.Media.Brushes.Transparent,
                    WindowStyle = WindowStyle.None,
                    Top = 0,
                    Left = 0,
                    Width = 1,
                    Height = 1,
                    ShowInTaskbar = false
                };
                window.Show();
                MessageBox.Show(window, errorMessage, "DorraVex-Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
                window.Close();
            }

            Environment.Exit(0);
        }

        public String GetRealVersionNumber()
        {
            String resultVersionNumber = _RELEASE_NUMBER;
            PersistenceManager anPersistenceManager = PersistenceManager;
            if (anPersistenceManager != null)
            {
                Mandator aMandator = (Mandator)anPersistenceManager.Get(typeof(Mandator), 1);
                if ((aMandator != null)&&(aMandator.ProductKey != null))
                {
                    resultVersionNumber = DorraVex.Licensing.CLLicense.GetReleaseNumberFromProductKey(aMandator.ProductKey);
                }
            }
            return resultVersionNumber;
        }

        public bool IsEvaluationPhase()
        {
            Mandator aMandator = (Mandator)PersistenceManager.Get(typeof(Mandator), 1);
            if (aMandator.ProductKey == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            
            System.Uri resourceLocater = new System.Uri("/DorraVex-WPFApplication;component/app.xaml", System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {

            SplashScreen splashScreen = new SplashScreen("images/cena-log-splashscreen.png");
            splashScreen.Show(true);
            DorraVexApplication app = new DorraVexApplication();
            app.InitializeComponent();
            app.Run();
        }
    }
}
