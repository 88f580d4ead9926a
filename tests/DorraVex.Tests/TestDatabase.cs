using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using DorraVexBusinessObjects.Persistence;
using Xunit;
using Xunit.Sdk;

// The PersistenceManager session is static: one database for the whole run, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: DorraVex.Tests.GermanCulture]

namespace DorraVex.Tests
{
    /// <summary>
    /// The installation database of the test run: a fresh installation, started once through the
    /// real PersistenceManager.
    /// </summary>
    public static class TestDatabase
    {
        private static PersistenceManager _persistenceManager;

        public static string InstallationDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PersistenceManager.DATABASE_DIRECTORYNAME); }
        }

        public static PersistenceManager Open()
        {
            if (_persistenceManager == null)
            {
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
                if (Directory.Exists(InstallationDirectory))
                {
                    Directory.Delete(InstallationDirectory, true);
                }
                // The program finds the shipped DorraVex_DB.sdf in its current directory.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                _persistenceManager = new PersistenceManager();
                // The test run ends by unloading its application domain: remove the installation again.
                AppDomain.CurrentDomain.DomainUnload += delegate
                {
                    _persistenceManager.Close();
                    if (Directory.Exists(InstallationDirectory))
                    {
                        Directory.Delete(InstallationDirectory, true);
                    }
                };
            }
            return _persistenceManager;
        }
    }

    /// <summary>
    /// Runs every test in de-DE, as on the program's users' machines.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public class GermanCultureAttribute : BeforeAfterTestAttribute
    {
        private CultureInfo _culture;

        public override void Before(MethodInfo methodUnderTest)
        {
            _culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        }

        public override void After(MethodInfo methodUnderTest)
        {
            Thread.CurrentThread.CurrentCulture = _culture;
        }
    }
}
