using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using DrareNo.Licensing;
using DrareNo.Utils;
using Ionic.Zip;
using NHibernate.Criterion;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// DrareNo's jobs through its own classes, called as its MainWindow calls them (the window itself
    /// needs WPF). The restore runs in an application domain of its own, as DrareNo runs in a process
    /// of its own: it opens and closes its own NHibernate session on the installed database.
    /// </summary>
    public class DrareNoTests
    {
        /// <summary>
        /// The tests work on the installed DorraVex data, so each one undoes its changes in finally
        /// or CleanUp.
        /// </summary>
        private static string WorkDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "DorraVex";
        private static string ActualDbFilename = WorkDirectory + @"\DorraVex_DB.sdf";
        private static string RecoveryFolder = WorkDirectory + @"\recovery\current";
        private static string RollbackFolder = WorkDirectory + @"\recovery\rollback";
        private static string RecoveryDbFilename = RecoveryFolder + @"\backupfiles\DorraVex_DB.sdf";
        private static string RecoveryMetaInfFile = RecoveryFolder + @"\backupfiles\META_INF.xml";
        /// <summary>
        /// A .png, so restore treats it as a custom file.
        /// </summary>
        private static string LogoFilename = WorkDirectory + @"\logo.png";

        private class VersionData
        {
            public int TablesCount, ArticleCount, CalculationsCount, RecordsCount;
            public string License, Time, Comment, Version;
        }

        [Fact]
        public void CurrentInstallationShowsCountsAndLicenseAttributes()
        {
            PersistenceManager pm = TestDatabase.Open();
            Mandator mandator = (Mandator)pm.Get(typeof(Mandator), 1);

            VersionData before = ReadVersionData(ActualDbFilename);

            // "Aktualisieren" after DorraVex stored another article category
            ArticleCategory category = new ArticleCategory() { Name = "Sicherungstest" };
            // One saved row raises RecordsCount by exactly one. The row is deleted again after the
            // second read, so the installed database ends as it was.
            pm.BeginTransaction();
            pm.Save(category);
            pm.CommitTransaction();
            VersionData after = ReadVersionData(ActualDbFilename);
            pm.BeginTransaction();
            pm.Delete(category);
            pm.CommitTransaction();

            // the shipped schema: 23 entity tables and two many-to-many tables
            Assert.Equal(25, before.TablesCount);
            Assert.Equal(pm.GetSession().CreateCriteria(typeof(Article)).SetProjection(Projections.RowCount()).UniqueResult<int>(), before.ArticleCount);
            Assert.Equal(pm.GetSession().CreateCriteria(typeof(DishCalculation)).SetProjection(Projections.RowCount()).UniqueResult<int>(), before.CalculationsCount);
            Assert.Equal(before.RecordsCount + 1, after.RecordsCount);
            Assert.Equal(before.TablesCount, after.TablesCount);
            Assert.Equal("2", mandator.ProductNumber);
            // The name follows from ProductNumber "2" asserted above.
            Assert.Equal(DorraVexVersionManager.CENA_PRODUCT_NAME_2, before.License);

            // the license attributes the restore keeps, NULL (the trial's ProductKey) read as null
            DorraVexSQLCEManager sqlceManager = new DorraVexSQLCEManager(ActualDbFilename);
            sqlceManager.Connect();
            Assert.Equal(mandator.ProductKey, sqlceManager.GetDbMetaAttribute("ProductKey"));
            Assert.Equal(mandator.DateOfInstallation, sqlceManager.GetDbMetaAttribute("DateOfInstallation"));
            Assert.NotNull(mandator.DateOfInstallation);
            Assert.Equal(mandator.ProductNumber, sqlceManager.GetDbMetaAttribute("ProductNumber"));
            Assert.Equal(mandator.ReleaseYear, sqlceManager.GetDbMetaAttribute("ReleaseYear"));
            sqlceManager.Close();

            // a missing database file is an error, not a new empty database
            string missingDbFilename = WorkDirectory + @"\missing.sdf";
            // Connect on a missing file must throw and create nothing. Otherwise a restore would
            // copy a new empty database.
            Assert.ThrowsAny<Exception>(() => new DorraVexSQLCEManager(missingDbFilename).Connect());
            Assert.False(File.Exists(missingDbFilename));
        }

        [Fact]
        public void BackupArchiveHoldsTheWorkDirectoryFilesAndTheMetaFile()
        {
            TestDatabase.Open();
            File.WriteAllText(LogoFilename, "Logo");
            Directory.CreateDirectory(WorkDirectory + @"\log");
            File.WriteAllText(WorkDirectory + @"\log\DrareNo.log", "Protokoll");
            // XML specials and an umlaut check that writer and reader round-trip the text
            // unchanged.
            string comment = "Stand vor der Inventur <Küche> & \"Lager\"";
            try
            {
                // Taken before the backup. The stored date is cut to the minute, so it may lie up
                // to a minute before start.
                DateTime start = DateTime.Now;
                string backupFilename = CreateBackupFile(comment);

                using (ZipFile zip = ZipFile.Read(backupFilename))
                {
                    // CreateZipFile puts everything under backupfiles, which is where the restore
                    // reads RecoveryFolder\backupfiles.
                    Assert.All(zip.EntryFileNames, entry => Assert.StartsWith("backupfiles/", entry));
                    Assert.Contains("backupfiles/DorraVex_DB.sdf", zip.EntryFileNames);
                    Assert.Contains("backupfiles/logo.png", zip.EntryFileNames);
                    // The log folder is not copied as a folder, since DirectoryCopy skips
                    // subfolders, and arrives as log.zip instead.
                    Assert.Contains("backupfiles/log.zip", zip.EntryFileNames);
                    // The archive is saved inside the folder it zips but must not contain itself.
                    Assert.DoesNotContain(zip.EntryFileNames, entry => entry.EndsWith(".cena"));

                    MemoryStream metaInf = new MemoryStream();
                    zip["backupfiles/META_INF.xml"].Extract(metaInf);
                    metaInf.Position = 0;
                    XElement root = XDocument.Load(metaInf).Root;
                    Assert.Equal("DorraVexBackup", root.Name.LocalName);
                    DateTime date = DateTime.ParseExact(root.Element("Date").Value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    Assert.InRange(date, start.AddMinutes(-1), DateTime.Now);
                    Assert.Equal(comment, root.Element("Comment").Value);
                    Assert.Equal(typeof(PersistenceManager).Assembly.GetName().Version.ToString(), root.Element("BusinessObjectsVersion").Value);
                }
                // the staging folder is gone
                Assert.Empty(Directory.GetDirectories(WorkDirectory + @"\backups"));
            }
            finally
            {
                File.Delete(LogoFilename);
                Directory.Delete(WorkDirectory + @"\log", true);
                CleanUp();
            }
        }

        [Fact]
        public void LoadingShowsTheBackupAndANewerBackupIsRefused()
        {
            TestDatabase.Open();
            try
            {
                string backupFilename = CreateBackupFile("Sicherung zum Laden");
                VersionData backup = LoadBackupFile(backupFilename);
                VersionData actual = ReadVersionData(ActualDbFilename);

                Assert.Equal(actual.TablesCount, backup.TablesCount);
                Assert.Equal(actual.ArticleCount, backup.ArticleCount);
                Assert.Equal(actual.CalculationsCount, backup.CalculationsCount);
                Assert.Equal(actual.RecordsCount, backup.RecordsCount);
                Assert.Equal(actual.License, backup.License);
                Assert.Equal("Sicherung zum Laden", backup.Comment);
                Assert.Equal(DorraVexVersionManager.GetCurrentBusinessObjectsVersion(), backup.Version);
                Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d$", backup.Time);

                // a backup made by a newer DorraVex
                Version current = new Version(DorraVexVersionManager.GetCurrentBusinessObjectsVersion());
                // CompareVersions counts missing parts as zero, so "N+1.0" is newer than every
                // N.x.y.z.
                DorraVexFileSystemManager.WriteBackupMetaFile(RecoveryMetaInfFile, "neuer", (current.Major + 1) + ".0");
                byte[] installedDb = File.ReadAllBytes(ActualDbFilename);

                string errorMessage;
                Assert.False(RestoreCurrentBackup(out errorMessage));
                Assert.Contains("neuer ist, als die der aktuellen Installation", errorMessage);
                // The version check throws before the rollback copy and before the database is
                // overwritten, so nothing changes.
                Assert.Equal(installedDb, File.ReadAllBytes(ActualDbFilename));
                Assert.False(Directory.Exists(RollbackFolder));
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void RestoreReplacesDatabaseAndLogoAndKeepsTheInstallationsLicense()
        {
            TestDatabase.Open();
            File.WriteAllText(LogoFilename, "Logo der Sicherung");
            try
            {
                string[] attributes = { "ProductKey", "DateOfInstallation", "ProductNumber", "ReleaseYear" };
                DorraVexSQLCEManager sqlceManager = new DorraVexSQLCEManager(ActualDbFilename);
                sqlceManager.Connect();
                // Read before the backup, since the restore must write exactly these values back.
                string[] installedAttributes = attributes.Select(a => sqlceManager.GetDbMetaAttribute(a)).ToArray();
                int categoriesCount = sqlceManager.GetCount("ArticleCategory");
                sqlceManager.Close();

                string backupFilename = CreateBackupFile("Sicherung zum Wiederherstellen");
                // after the backup the installation got another logo and a second one
                File.WriteAllText(LogoFilename, "neues Logo");
                File.WriteAllText(WorkDirectory + @"\logo2.jpg", "zweites Logo");

                LoadBackupFile(backupFilename);
                // the backup comes from another installation with its own license data and one more article category
                sqlceManager = new DorraVexSQLCEManager(RecoveryDbFilename);
                sqlceManager.Connect();
                // ProductNumber stays as installed, so the license check passes. Only the other
                // attributes differ and must be replaced by the installation's.
                sqlceManager.OverwriteDbMetaAttribute("ProductKey", "FREMD-FREMD-FREMD-FREMD");
                sqlceManager.OverwriteDbMetaAttribute("DateOfInstallation", "fremd");
                sqlceManager.OverwriteDbMetaAttribute("ReleaseYear", "13");
                sqlceManager.Close();
                ExecuteSql(RecoveryDbFilename, "INSERT INTO ArticleCategory (Name) VALUES ('aus der Sicherung')");

                Assert.False(DorraVexVersionManager.CheckIfDorraVexIsRunning());
                string errorMessage;
                Assert.True(RestoreCurrentBackup(out errorMessage), errorMessage);

                sqlceManager = new DorraVexSQLCEManager(ActualDbFilename);
                sqlceManager.Connect();
                // One more category proves the database came from the backup.
                Assert.Equal(categoriesCount + 1, sqlceManager.GetCount("ArticleCategory"));
                Assert.Equal(installedAttributes, attributes.Select(a => sqlceManager.GetDbMetaAttribute(a)).ToArray());
                sqlceManager.Close();
                Assert.Equal("Logo der Sicherung", File.ReadAllText(LogoFilename));
                Assert.False(File.Exists(WorkDirectory + @"\logo2.jpg"));
            }
            finally
            {
                File.Delete(LogoFilename);
                File.Delete(WorkDirectory + @"\logo2.jpg");
                CleanUp();
            }
        }

        [Fact]
        public void RestoreOfAnOlderBackupUpdatesTheSchema()
        {
            TestDatabase.Open();
            try
            {
                int tablesCount = ReadVersionData(ActualDbFilename).TablesCount;
                string backupFilename = CreateBackupFile("alt");
                LoadBackupFile(backupFilename);

                // a backup of an older version: it still has a table dropped since and lacks a newer one
                DorraVexFileSystemManager.WriteBackupMetaFile(RecoveryMetaInfFile, "alt", "3.6.0.0");
                ExecuteSql(RecoveryDbFilename, "CREATE TABLE CriticalSubstance_X_DishCalculation (CriticalSubstanceId INTEGER, DishCalculationId INTEGER)");
                ExecuteSql(RecoveryDbFilename, "DROP TABLE Debit");

                string errorMessage;
                Assert.True(RestoreCurrentBackup(out errorMessage), errorMessage);

                DorraVexSQLCEManager sqlceManager = new DorraVexSQLCEManager(ActualDbFilename);
                sqlceManager.Connect();
                Assert.Equal(tablesCount, sqlceManager.GetTablesCount());
                Assert.Equal(0, sqlceManager.GetCount("Debit"));
                Assert.ThrowsAny<Exception>(() => sqlceManager.GetCount("CriticalSubstance_X_DishCalculation"));
                sqlceManager.Close();
            }
            finally
            {
                CleanUp();
            }
        }

        [Fact]
        public void VersionsCompareNumberByNumber()
        {
            // Numeric per part: 10 > 9, where a string comparison would say otherwise.
            Assert.True(DorraVexVersionManager.CompareVersions("3.10.0.0", "3.9.0.0") > 0);
            Assert.True(DorraVexVersionManager.CompareVersions("3.7.0.0", "3.7.1") < 0);
            Assert.Equal(0, DorraVexVersionManager.CompareVersions("3.7", "3.7.0.0"));
        }

        [Fact]
        public void LicenseFallbackReadsNothingFromMissingFilesOrUnreadableKeys()
        {
            string licenseFilename = Path.GetTempFileName();
            try
            {
                // Only the first line is the key.
                File.WriteAllText(licenseFilename, "ABCDE-FGHIJ-KLMNO-PQRST\r\nzweite Zeile");
                Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST", CLLicense.ReadLicenseFile(licenseFilename));
                Assert.Null(CLLicense.ReadLicenseFile(licenseFilename + ".fehlt"));

                // not Base32, Base32 that is no DES text of the key format, no key
                foreach (string key in new[] { "ABCDE-FGHIJ-KLMNO-PQRS1", "ABCDE-FGHIJ-KLMNO-PQRST", null })
                {
                    Assert.Null(CLLicense.GetReleaseNumberFromLicenseKey(key));
                    Assert.Null(CLLicense.GetReleaseYearNumberFromLicenseKey(key));
                }
            }
            finally
            {
                File.Delete(licenseFilename);
            }
        }

        /// <summary>
        /// MainWindow.writeActualVersionDataToUI / writeBackupVersionDataToUI, the database part.
        /// </summary>
        private static VersionData ReadVersionData(string dbFilename)
        {
            VersionData data = new VersionData();
            DorraVexSQLCEManager sqlceManager = new DorraVexSQLCEManager(dbFilename);
            sqlceManager.Connect();
            data.TablesCount = sqlceManager.GetTablesCount();
            data.ArticleCount = sqlceManager.GetCount("Article");
            data.CalculationsCount = sqlceManager.GetCount("DishCalculation");
            data.RecordsCount = sqlceManager.GetRecordsCount();
            data.License = sqlceManager.GetCenalLogDBVersion();
            sqlceManager.Close();
            return data;
        }

        /// <summary>
        /// MainWindow.createBackupFile, the save dialog choosing a file in the temp folder.
        /// </summary>
        private static string CreateBackupFile(string comment)
        {
            string backupsFolder = WorkDirectory + @"\backups";
            if (!Directory.Exists(backupsFolder))
            {
                Directory.CreateDirectory(backupsFolder);
            }
            // Ten-thousandths of a second keep two backups from sharing a staging folder.
            string backupFolder = backupsFolder + @"\" + DateTime.Now.ToString("yyyyMMddHHmmssffff");
            // Minute precision only: a second backup in the same minute overwrites the first in
            // the temp folder.
            string backupFilename = "dorravex_backup_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".cena";
            Directory.CreateDirectory(backupFolder);

            // Top-level files only. The log folder follows as log.zip.
            DorraVexFileSystemManager.DirectoryCopy(WorkDirectory, backupFolder, false);
            if (Directory.Exists(WorkDirectory + @"\log"))
            {
                DorraVexFileSystemManager.CreateZipFile(backupFolder + @"\log.zip", WorkDirectory + @"\log");
            }
            // License files never go into a backup. File.Delete does not throw when they are
            // absent.
            File.Delete(backupFolder + @"\cl.lic");
            File.Delete(backupFolder + @"\cle.lic");
            DorraVexFileSystemManager.WriteBackupMetaFile(backupFolder + @"\META_INF.xml", comment, DorraVexVersionManager.GetCurrentBusinessObjectsVersion());
            // Saved into the staging folder it zips, then copied out before the folder is deleted.
            DorraVexFileSystemManager.CreateZipFile(backupFolder + @"\" + backupFilename, backupFolder);

            string savedFilename = Path.Combine(Path.GetTempPath(), backupFilename);
            File.Copy(backupFolder + @"\" + backupFilename, savedFilename, true);
            Directory.Delete(backupFolder, true);
            return savedFilename;
        }

        /// <summary>
        /// MainWindow.loadBackupFile with writeBackupVersionDataToUI.
        /// </summary>
        private static VersionData LoadBackupFile(string backupFilename)
        {
            // Emptied first, since extraction leaves old files in place and they would be restored
            // as custom files.
            if (Directory.Exists(RecoveryFolder))
            {
                Directory.Delete(RecoveryFolder, true);
            }
            Directory.CreateDirectory(RecoveryFolder);
            DorraVexFileSystemManager.UnzipFile(backupFilename, RecoveryFolder);

            VersionData data = ReadVersionData(RecoveryDbFilename);
            data.Time = DateTime.ParseExact(DorraVexFileSystemManager.ReadBackupMetaFile(RecoveryMetaInfFile, @"/DorraVexBackup/Date"), "yyyy-MM-dd HH:mm", new CultureInfo("de-DE")).ToString("dd.MM.yyyy HH:mm");
            data.Comment = DorraVexFileSystemManager.ReadBackupMetaFile(RecoveryMetaInfFile, @"/DorraVexBackup/Comment");
            data.Version = DorraVexFileSystemManager.ReadBackupMetaFile(RecoveryMetaInfFile, @"/DorraVexBackup/BusinessObjectsVersion");
            return data;
        }

        /// <summary>
        /// Runs MainWindow.restoreCurrentBackup_DoWork in an application domain of its own.
        /// </summary>
        private static bool RestoreCurrentBackup(out string errorMessage)
        {
            // A domain of its own gives the restore fresh static state and its own NHibernate
            // session. The same ApplicationBase lets it load the same assemblies.
            AppDomainSetup setup = new AppDomainSetup() { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
            AppDomain drareNo = AppDomain.CreateDomain("DrareNo", null, setup);
            try
            {
                // DoCallBack runs a static method in the other domain. The results come back only
                // through SetData and GetData.
                drareNo.DoCallBack(RestoreCurrentBackupInDrareNo);
                errorMessage = (string)drareNo.GetData("errorMessage");
                return (bool)drareNo.GetData("processCorrectlyFinished");
            }
            finally
            {
                // Unloaded even when the callback throws, so the next restore starts fresh.
                AppDomain.Unload(drareNo);
            }
        }

        /// <summary>
        /// MainWindow.restoreCurrentBackup_DoWork, the message boxes replaced by the error message.
        /// </summary>
        private static void RestoreCurrentBackupInDrareNo()
        {
            bool processCorrectlyFinished = false;
            string errorMessage = null;
            try
            {
                string backupVersionBuiltName = DorraVexFileSystemManager.ReadBackupMetaFile(RecoveryMetaInfFile, @"/DorraVexBackup/BusinessObjectsVersion");
                string actualVersionBuiltName = DorraVexVersionManager.GetCurrentBusinessObjectsVersion();
                // Checked first, so a newer backup is refused before anything is copied.
                if (DorraVexVersionManager.CompareVersions(actualVersionBuiltName, backupVersionBuiltName) < 0)
                {
                    throw new DorraVexBackupException(@"Der Vorgang konnte nicht ausgeführt werden, da die Version der CenaDaten-Datei '" + backupVersionBuiltName + "' neuer ist, als die der aktuellen Installation '" + actualVersionBuiltName + "'.");
                }

                var recoveryVersionPersistenceManager = new DorraVexSQLCEManager(RecoveryDbFilename);
                recoveryVersionPersistenceManager.Connect();
                var recoveryVersionProductNumber = recoveryVersionPersistenceManager.GetDbMetaAttribute("ProductNumber");
                recoveryVersionPersistenceManager.GetDbMetaAttribute("ReleaseYear");
                recoveryVersionPersistenceManager.GetDbMetaAttribute("DateOfInstallation");
                recoveryVersionPersistenceManager.Close();

                string actualVersionProductKey, actualVersionDateOfInstallation, actualVersionProductNumber, actualVersionReleaseYear;
                var actualPersistenceManager = new DorraVexSQLCEManager(ActualDbFilename);
                try
                {
                    actualPersistenceManager.Connect();
                    actualVersionProductKey = actualPersistenceManager.GetDbMetaAttribute("ProductKey");
                    actualVersionDateOfInstallation = actualPersistenceManager.GetDbMetaAttribute("DateOfInstallation");
                    actualVersionProductNumber = actualPersistenceManager.GetDbMetaAttribute("ProductNumber");
                    actualVersionReleaseYear = actualPersistenceManager.GetDbMetaAttribute("ReleaseYear");
                    actualPersistenceManager.Close();
                }
                catch (Exception)
                {
                    // Fallback when the installed database cannot be read. Unreadable keys give a
                    // null release number, and int.Parse(null) then throws into the outer catch.
                    var clLicString = CLLicense.ReadLicenseFile(WorkDirectory + @"\cl.lic");
                    var clEvalLicString = CLLicense.ReadLicenseFile(WorkDirectory + @"\cle.lic");
                    var releaseNumber = CLLicense.GetReleaseNumberFromLicenseKey(clLicString);
                    // Release numbers above 2 are treated as 2.
                    if (int.Parse(releaseNumber) > 2)
                    {
                        releaseNumber = "2";
                    }
                    actualVersionProductKey = clLicString;
                    actualVersionDateOfInstallation = clEvalLicString;
                    actualVersionProductNumber = releaseNumber;
                    actualVersionReleaseYear = CLLicense.GetReleaseYearNumberFromLicenseKey(clLicString);
                }

                // This return skips the shared SetData and the final session check, so it sets
                // both values itself.
                if (actualVersionProductNumber == "1" && recoveryVersionProductNumber != "1")
                {
                    AppDomain.CurrentDomain.SetData("processCorrectlyFinished", false);
                    AppDomain.CurrentDomain.SetData("errorMessage", "Lizenz Fehler");
                    return;
                }

                // The rollback copy holds the installed database until the restore is known to
                // work. Only top-level files are copied.
                if (Directory.Exists(RollbackFolder))
                {
                    Directory.Delete(RollbackFolder, true);
                }
                Directory.CreateDirectory(RollbackFolder);
                DorraVexFileSystemManager.DirectoryCopy(WorkDirectory, RollbackFolder, false);

                File.Copy(RecoveryDbFilename, ActualDbFilename, true);

                actualPersistenceManager = new DorraVexSQLCEManager(ActualDbFilename);
                actualPersistenceManager.Connect();
                // The backup's license attributes are replaced by the installation's, read above.
                actualPersistenceManager.OverwriteDbMetaAttribute("DateOfInstallation", actualVersionDateOfInstallation);
                actualPersistenceManager.OverwriteDbMetaAttribute("ProductKey", actualVersionProductKey);
                actualPersistenceManager.OverwriteDbMetaAttribute("ProductNumber", actualVersionProductNumber);
                actualPersistenceManager.OverwriteDbMetaAttribute("ReleaseYear", actualVersionReleaseYear);
                actualPersistenceManager.Close();

                // Set before the schema step so that only a failed update resets it.
                processCorrectlyFinished = true;

                // Only a backup older than the installation needs its schema updated.
                if (DorraVexVersionManager.CompareVersions(actualVersionBuiltName, backupVersionBuiltName) > 0)
                {
                    bool hibernateTestSuccess = false;
                    try
                    {
                        DorraVexBusinessObjectsManager.UpdateDatabaseSchema();
                        PersistenceManager pm = new PersistenceManager();
                        Mandator currentMandator = (Mandator)pm.Get(typeof(Mandator), 1);
                        var productNumber = currentMandator.ProductNumber;
                        hibernateTestSuccess = true;
                        pm.Close();
                    }
                    catch (Exception)
                    {
                    }

                    if (!hibernateTestSuccess)
                    {
                        processCorrectlyFinished = false;
                        // Puts the installed database back from the rollback copy before reporting
                        // the error.
                        File.Copy(RollbackFolder + @"\DorraVex_DB.sdf", ActualDbFilename, true);
                        throw new DorraVexBackupException("Beim Versuch zur Umwandlung der Daten aus einer älteren DorraVex Version ist ein Fehler aufgetreten.");
                    }
                }

                // Logos change only after the database step succeeded. Deleting first removes
                // logos the backup lacks.
                DorraVexFileSystemManager.CleanWorkDirectoryDeleteCustomFiles(WorkDirectory);
                DorraVexFileSystemManager.CopyDirectoryCustomFilesOnly(RecoveryFolder + @"\backupfiles\", WorkDirectory);
            }
            catch (DorraVexBackupException errorDorraVex)
            {
                errorMessage = errorDorraVex.Message;
            }
            catch (Exception exception)
            {
                processCorrectlyFinished = false;
                errorMessage = exception.ToString();
            }

            // Runs after success and after errors. If no session can read Mandator 1, the rollback
            // database is copied back.
            try
            {
                PersistenceManager pm = new PersistenceManager();
                Mandator currentMandator = (Mandator)pm.Get(typeof(Mandator), 1);
                var currentProductNumber = currentMandator.ProductNumber;
                pm.Close();
            }
            catch (Exception e2)
            {
                processCorrectlyFinished = false;
                File.Copy(RollbackFolder + @"\DorraVex_DB.sdf", ActualDbFilename, true);
                errorMessage = e2.ToString();
            }

            AppDomain.CurrentDomain.SetData("processCorrectlyFinished", processCorrectlyFinished);
            AppDomain.CurrentDomain.SetData("errorMessage", errorMessage);
        }

        private static void ExecuteSql(string dbFilename, string sql)
        {
            using (DbConnection connection = new SqliteDriver().CreateConnection())
            {
                // FailIfMissing makes a wrong path throw instead of creating an empty file. With
                // pooling off, no pooled connection keeps the file open after dispose.
                connection.ConnectionString = "Data Source=" + dbFilename + ";Pooling=False;FailIfMissing=True";
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gives the installation back the database it had before a restore (for the other tests) and
        /// removes what backups and restores left in the work directory.
        /// </summary>
        private static void CleanUp()
        {
            // Gives the next test the database it had before a restore.
            if (File.Exists(RollbackFolder + @"\DorraVex_DB.sdf"))
            {
                File.Copy(RollbackFolder + @"\DorraVex_DB.sdf", ActualDbFilename, true);
            }
            foreach (string folder in new[] { WorkDirectory + @"\backups", WorkDirectory + @"\recovery" })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            // CreateBackupFile leaves its copies in the temp folder.
            foreach (string backupFilename in Directory.GetFiles(Path.GetTempPath(), "dorravex_backup_*.cena"))
            {
                File.Delete(backupFilename);
            }
        }
    }
}
