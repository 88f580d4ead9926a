using System;
using System.Windows;

namespace DrareNo
{
    public class DrareNoApplication : Application
    {
        public static string _VERSION = "3.7.0";
        public static string _APPLICATION_BRAND = "DorraVex";
        public static string _APPLICATION_NAME = "Datensicherung";

        public string VERSION
        {
            get { return _VERSION; }
            private set { }
        }

        public string APPLICATION_BRAND
        {
            get { return _APPLICATION_BRAND; }
            private set { }
        }

        public string APPLICATION_NAME
        {
            get { return _APPLICATION_NAME; }
            private set { }
        }

        [System.STAThreadAttribute()]
        public static void Main()
        {
            // log4net reads its settings (log file in the log folder of the work directory) from DrareNo.exe.config
            log4net.Config.XmlConfigurator.Configure();

            // MainWindow reads its title from Application.Current, so the application is created first
            DrareNoApplication app = new DrareNoApplication();
            app.Run(new MainWindow());
        }
    }
}
