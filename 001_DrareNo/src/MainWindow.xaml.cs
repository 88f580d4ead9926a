/*
 * Shows figures from the installed SQL CE database, packs the installation's work folder into a
 * .cena archive, unpacks such an archive for inspection and restores it over the installation.
 * Every path derives from getActualVersionWorkDirectory under the common application data folder,
 * and its backups and recovery subfolders serve as scratch space. Loading an archive unpacks it
 * into recovery\current and sets _backupVersionHasLoaded, which activateControls uses to enable
 * the restore button; restoreCurrentBackup_DoWork then reads that same folder on a
 * BackgroundWorker, so a load must come before a restore. The restore copies the work folder to
 * recovery\rollback, replaces the database while keeping the installation's license metadata,
 * migrates the schema when the installation is newer, and copies the rollback database back when a
 * check fails.
 */
using System;
using log4net;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Diagnostics;
using System.IO;
using Ionic.Zip;
using System.Globalization;

using System.ComponentModel;

using DrareNo.Utils;
using DrareNo.Licensing;

namespace DrareNo
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Logger named after the declaring type; every handler writes its debug and error entries
        /// through it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set once the current installation's figures are on screen; Window_Loaded checks it so a
        /// repeated Loaded event does not query the database again.
        /// </summary>
        bool _actualVersionHasLoaded = false;
        /// <summary>
        /// True only after an archive was unpacked without an exception reaching
        /// BackupLoadButton_Click. activateControls enables the restore button from this value, and
        /// the restore reads the files that loading left in recovery\current.
        /// </summary>
        bool _backupVersionHasLoaded = false;

        /// <summary>
        /// Name of the folder under the common application data folder that
        /// getActualVersionWorkDirectory returns; the database, license files, log folder and the
        /// backups and recovery subfolders all sit inside it.
        /// </summary>
        public static string DATABASE_DIRECTORYNAME = "DorraVex";
        /// <summary>
        /// Same file name is used in three places: the work folder, the backupfiles folder of an
        /// unpacked archive, and the rollback folder the restore copies back from.
        /// </summary>
        public static string DATABASE_FILENAME = "DorraVex_DB.sdf";

        /// <summary>
        /// Read as a fallback during restore when the current database cannot be opened;
        /// createBackupFile deletes files with these same literal names from its temporary copy.
        /// </summary>
        public static string LICENSE_FILENAME = "cl.lic";
        public static string EVALUATION_LICENSE_FILENAME = "cle.lic";

        public MainWindow()
        {
            // Must run first because the title and all later handlers use the named controls it
            // creates.
            InitializeComponent();

            // The cast throws InvalidCastException unless Application.Current is a
            // DrareNoApplication; the title is brand, name, the word Version and the version
            // string, joined by spaces.
            string versionString = ((DrareNoApplication)Application.Current).APPLICATION_BRAND + " " + ((DrareNoApplication)Application.Current).APPLICATION_NAME + " Version " + ((DrareNoApplication)Application.Current).VERSION;
            log.Debug("versionString: " + versionString);
            this.Title = versionString;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Guards against a second Loaded event re-reading the database; the refresh button is
            // the explicit way to reload.
            if (!_actualVersionHasLoaded)
            {
                writeActualVersionDataToUI(getActualVersionDbFilename());
                _actualVersionHasLoaded = true;
            }
        }

        private void ActualVersionRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs synchronously on the UI thread. writeActualVersionDataToUI catches its own
            // errors, so the flag is set back to true even when reading failed, and
            // activateControls re-enables the restore button only if a backup is still loaded.
            showActualVersionLoadingPopup();
            _actualVersionHasLoaded = false;

            deactivateControls();

            writeActualVersionDataToUI(getActualVersionDbFilename());
            _actualVersionHasLoaded = true;

            hideActualVersionLoadingPopup();

            activateControls();
        }


        
        /// <summary>
        /// createBackupFile returns false when the save dialog is cancelled, so the success message
        /// appears only after the archive was copied to the chosen path; an exception inside it
        /// propagates out of this handler.
        /// </summary>
        private void BackupCreateButton_Click(object sender, RoutedEventArgs e)
        {
            if (createBackupFile())
            {
                MessageBox.Show("Die CenaDaten-Datei wurde erfolgreich gespeichert.", "CenaDaten-Datei erstellt", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // The comment box feeds META_INF.xml of the archive; it is cleared after every
            // attempt, saved or cancelled.
            ActualVersionComment.Text = "";
        }

        private void BackupLoadButton_Click(object sender, RoutedEventArgs e)
        {
            string backupFileName = string.Empty;
            log.Debug("current directory before openfiledialog: " + System.IO.Directory.GetCurrentDirectory());

            // A WinForms dialog is used; RestoreDirectory true makes it put the process's current
            // directory back afterwards, which the debug lines before and after record.
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.Filter = "DorraVex Dateien (*.cena)|*.cena";

            System.Windows.Forms.DialogResult dr = openFileDialog1.ShowDialog();

            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                showBackupVersionLoadingPopup();
                deactivateControls();
                
                backupFileName = openFileDialog1.FileName;
                // If the file is missing at this point nothing is loaded, yet
                // showBackupInformation below still runs and the flag keeps its earlier value.
                if (File.Exists(backupFileName))
                {
                    try
                    {
                        // Errors reading the database or META_INF.xml are caught inside
                        // writeBackupVersionDataToUI, so only failures in the folder handling or
                        // the unzip reach this catch; an archive that unzips but holds an
                        // unreadable database still sets the flag to true.
                        loadBackupFile(backupFileName);
                        _backupVersionHasLoaded = true;
                    }
                    catch (Exception ex)
                    {
                        // The file could not be unpacked; what lies in the recovery folder now is
                        // incomplete, so there is nothing to restore from.
                        log.Error(ex);
                        _backupVersionHasLoaded = false;
                        MessageBox.Show("Die CenaDaten-Datei konnte nicht geöffnet werden.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                // The backup panel is made visible whether loading succeeded or not; after a
                // failure its fields show whatever values they held before.
                showBackupInformation();
                hideBackupVersionLoadingPopup();

                activateControls();
            }

            log.Debug("current directory after openfiledialog: " + System.IO.Directory.GetCurrentDirectory());
        }

        private void BackupRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            // The restore overwrites the database file and custom files of the installation, so it
            // is refused while DorraVex is running.
            if (DorraVexVersionManager.CheckIfDorraVexIsRunning() == true)
            {
                // Only a message is shown; controls and state stay as they were.
                MessageBox.Show(this, "Aktuell ist DorraVex gestartet. Die Datenwiederherstellung kann jedoch erst durchgeführt werden, wenn DorraVex beendet wurde. Bitte beenden Sie deshalb das Programm DorraVex.exe.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Only an explicit Yes starts the restore; No leaves everything untouched.
                if (MessageBox.Show(this, "Alle Daten der aktuellen DorraVex Installation werden unwiderruflich überschrieben. Soll dieser Vorgang fortgesetzt werden?", "Daten überschreiben?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    deactivateControls();
                    showActualVersionLoadingPopup();

                    // The restore runs on a BackgroundWorker so the UI thread is free while files
                    // are copied. No RunWorkerCompleted handler is attached: all completion work,
                    // including re-enabling the controls, is dispatched from inside
                    // restoreCurrentBackup_DoWork.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(restoreCurrentBackup_DoWork);
                    worker.RunWorkerAsync();    
                }
            }
        }

        private void loadBackupFile(string backupFilename)
        {
            // Every path below is built by concatenating backslash-separated names onto this
            // folder.
            string backupManagerWorkFolder = getActualVersionWorkDirectory();// /ProgramData/Dorravex

            // folders for recovery management
            string recoveryTempFolder = backupManagerWorkFolder + @"\recovery"; //  /ProgramData/Dorravex/recovery
            // recovery holds current, the unpacked archive, and rollback, the copy of the
            // installation made during a restore.
            if (!System.IO.Directory.Exists(recoveryTempFolder))
            {
                System.IO.Directory.CreateDirectory(recoveryTempFolder);
            }

            string recoveryTempVersionFolder = recoveryTempFolder + @"\current"; // /ProgramData/Dorravex/recovery/current

            // clean working directory from old recovery objects
            if (System.IO.Directory.Exists(recoveryTempVersionFolder) && recoveryTempVersionFolder.StartsWith(getActualVersionWorkDirectory()) && recoveryTempVersionFolder != getActualVersionWorkDirectory())
            {
                // The recursive delete runs only when the folder lies under the work folder path
                // and is not the work folder itself. Removing it first keeps files of an earlier
                // archive from mixing with the new one.
                log.Debug("Deleting old Recovery WorkDirectory: '" + recoveryTempVersionFolder + "'");
                System.IO.Directory.Delete(recoveryTempVersionFolder, true);
            }

            // create working directory for recovery
            System.IO.Directory.CreateDirectory(recoveryTempVersionFolder);

            // The archive is expected to contain a backupfiles folder holding META_INF.xml and the
            // database file; the paths below assume that layout.
            DorraVexFileSystemManager.UnzipFile(backupFilename, recoveryTempVersionFolder);

            string currentHotStartFolder = recoveryTempVersionFolder + @"\backupfiles";
            string metaInfFile = currentHotStartFolder + @"\META_INF.xml"; // ..../recovery/current/backupfiles/META_INF.xml
            string tempDBFilename = currentHotStartFolder + @"\" + DATABASE_FILENAME; // ..../recovery/current/backupfiles/Dorravex_DB.sdf

            // restoreCurrentBackup_DoWork later reads these same paths, so recovery\current has to
            // stay in place until the restore runs.
            writeBackupVersionDataToUI(tempDBFilename, metaInfFile);

        }


        /// <summary>
        /// Speichert das aktuelle Backup als .cena-Datei
        /// </summary>
        private bool createBackupFile()
        {
            // Builds the archive in a temporary subfolder of backups, lets the user pick a target,
            // copies it there and deletes the temporary folder. Returns true only when the copy to
            // the chosen path was made.
            string backupManagerWorkFolder = getActualVersionWorkDirectory();            

            string backupsFolder = backupManagerWorkFolder + @"\backups"; //  /ProgramData/Dorravex/backups
            if (!System.IO.Directory.Exists(backupsFolder))
            {
                // The backups folder sits inside the work folder.
                System.IO.Directory.CreateDirectory(backupsFolder);
            }

            // The id has 18 digits, from year down to ten-thousandths of a second, so two backups
            // in the same minute get separate temporary folders; the .cena name on the next lines
            // only goes down to the minute.
            string backupFolderId = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string backupFolder = backupsFolder + @"\" + backupFolderId; // /ProgramData/Dorravex/backups/20111010X
            string backupMetaInfFile = backupFolder + @"\META_INF.xml"; //..../backup/20111010/META_INF.xml
            string backupFilename = "dorravex_backup_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".cena";


            // create the structure of the target directory
            System.IO.Directory.CreateDirectory(backupFolder);

            // Copies the work folder into the temporary folder; the third argument is passed as
            // false.
            DorraVexFileSystemManager.DirectoryCopy(backupManagerWorkFolder, backupFolder, false);

            // When present, the log folder is packed as log.zip inside the temporary folder.
            if (System.IO.Directory.Exists(backupManagerWorkFolder + @"\log"))
            {
                DorraVexFileSystemManager.CreateZipFile(backupFolder + @"\log.zip", backupManagerWorkFolder + @"\log");
            }

            // license files are not part of the backup
            string backupLicenseFile = backupFolder + @"\cl.lic";
            // The literal names equal LICENSE_FILENAME and EVALUATION_LICENSE_FILENAME; the
            // deletes touch only the temporary copy, never the files in the work folder.
            if (File.Exists(backupLicenseFile))
            {
                File.Delete(backupLicenseFile);
            }

            string backupEvaluationLicenseFile = backupFolder + @"\cle.lic";
            if (File.Exists(backupEvaluationLicenseFile))
            {
                File.Delete(backupEvaluationLicenseFile);
            }

            // META_INF.xml records the comment box text and the current business objects version.
            // Restore reads BusinessObjectsVersion from it for the compatibility check; the load
            // view shows Date, Comment and that version.
            DorraVexFileSystemManager.WriteBackupMetaFile(backupMetaInfFile, ActualVersionComment.Text, DorraVexVersionManager.GetCurrentBusinessObjectsVersion());

            // The .cena archive is first written into the temporary folder and only copied to the
            // user's path after the dialog.
            DorraVexFileSystemManager.CreateZipFile(backupFolder + @"\" + backupFilename,backupFolder);

            // let the user choose where he wants to store the backup
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            // The suggested file name is the minute-precise name built above.
            saveFileDialog1.RestoreDirectory = true;
            saveFileDialog1.FileName = backupFilename;
            saveFileDialog1.Filter = "DorraVex Dateien (*.cena)|*.cena";
            saveFileDialog1.FilterIndex = 2;
            bool wasSavedSuccessfully = false;

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // With overwrite true an existing file at the chosen path is replaced.
                File.Copy(backupFolder + @"\" + backupFilename, saveFileDialog1.FileName, true);
                wasSavedSuccessfully = true;
            }


            // clean everything up
            if (backupFolder.StartsWith(getActualVersionWorkDirectory()) && backupFolder != getActualVersionWorkDirectory())
            {
                // The temporary folder, archive included, is deleted whether the user saved or
                // cancelled; the guard limits the recursive delete to a subfolder of the work
                // folder.
                log.Debug("Deleting BackupWorkDirectory: '" + backupFolder + "'");
                System.IO.Directory.Delete(backupFolder, true);
            }

            // False after a cancelled dialog.
            return wasSavedSuccessfully;
        }



        /// <summary>
        /// Restores the DB, workdir files and licenses from a BackupTemp Directory created by loadBackupFile earlier.
        /// </summary>
        private void restoreCurrentBackup_DoWork(object sender, DoWorkEventArgs e)
        {

            // Chooses the final dialog; errorMessage carries the text for the failure case.
            var processCorrectlyFinished = false;
            string errorMessage = null;

            string backupManagerWorkFolder = getActualVersionWorkDirectory();            

            // folders for recovery management
            string recoveryTempFolder = backupManagerWorkFolder + @"\recovery"; //  /ProgramData/Dorravex/recovery
            
            
            // define folders for recovery management
            string recoveryTempVersionFolder = recoveryTempFolder + @"\current"; // /ProgramData/Dorravex/recovery/current
            // Receives a copy of the work folder before the database is replaced and is the source
            // of every later copy-back of the database file.
            string recoveryFolderOldVersionFolder = recoveryTempFolder + @"\rollback"; // /ProgramData/Dorravex/recovery/rollback


            // Production-DB paths and files
            string actualDBFilename = backupManagerWorkFolder + @"\" + DATABASE_FILENAME;
            // Both this path and the META_INF.xml path come from the archive unpacked by
            // loadBackupFile, so a prior load is assumed.
            string recoveryDBFilename = recoveryTempVersionFolder + @"\backupfiles\" + DATABASE_FILENAME; 


            // exception handling
            try
            {
                // 1. Check versions for compatibility
                string recoveryMetaInfFile = recoveryTempVersionFolder + @"\backupfiles\META_INF.xml"; // ..../recovery/current/backupfiles/META_INF.xml
                // The version the archive was made with, as written by createBackupFile.
                string backupVersionBuiltName = DorraVexFileSystemManager.ReadBackupMetaFile(recoveryMetaInfFile, @"/DorraVexBackup/BusinessObjectsVersion");
                string actualVersionBuiltName = DorraVexVersionManager.GetCurrentBusinessObjectsVersion();

                log.Debug("backupVersionBuiltName: '" + backupVersionBuiltName + "'");
                log.Debug("actualVersionBuiltName: '" + actualVersionBuiltName + "'");
                // A negative comparison is treated as the archive being newer, which aborts before
                // anything is copied. Equal versions skip the schema update in step 3; a positive
                // result runs it.
                if (DorraVexVersionManager.CompareVersions(actualVersionBuiltName, backupVersionBuiltName) < 0)
                {
                    throw new DorraVexBackupException(@"Der Vorgang konnte nicht ausgeführt werden, da die Version der CenaDaten-Datei '" + backupVersionBuiltName + "' neuer ist, als die der aktuellen Installation '" + actualVersionBuiltName + "'. Installieren Sie eine neuere Version von DorraVex, um die Daten der CenaDaten-Datei einlesen zu können.");
                }

                // CENAL-333 begin
                var recoveryVersionPersistenceManager = new DorraVexSQLCEManager(recoveryDBFilename);
                // The archive's database is opened only to read metadata and is closed before the
                // installation's database is touched.
                recoveryVersionPersistenceManager.Connect();

                var recoveryVersionProductNumber = recoveryVersionPersistenceManager.GetDbMetaAttribute("ProductNumber");
                var recoveryVersionReleaseYear = recoveryVersionPersistenceManager.GetDbMetaAttribute("ReleaseYear");                
                var recoveryVersionDateOfInstallation = recoveryVersionPersistenceManager.GetDbMetaAttribute("DateOfInstallation");
                log.Debug("recoveryVersionProductNumber = '" + recoveryVersionProductNumber + "'");
                log.Debug("recoveryVersionReleaseYear = '" + recoveryVersionReleaseYear + "'");
                recoveryVersionPersistenceManager.Close();

                // These four values of the current installation are written into the restored
                // database in step 2c, so the installation keeps its own license identity while
                // the data come from the archive.
                string actualVersionProductKey = null;
                string actualVersionDateOfInstallation = null;
                string actualVersionProductNumber = null;
                string actualVersionReleaseYear = null;

                // 2. Copy complete actual system as backup and reopen the DB in the backup for schema changes
                // a) rollback-Directory
                var actualPersistenceManager = new DorraVexSQLCEManager(actualDBFilename);
                try
                {
                    // Any failure opening or reading the current database switches to the
                    // license-file fallback in the catch.
                    actualPersistenceManager.Connect();
                    actualVersionProductKey = actualPersistenceManager.GetDbMetaAttribute("ProductKey");
                    actualVersionDateOfInstallation = actualPersistenceManager.GetDbMetaAttribute("DateOfInstallation");
                    actualVersionProductNumber = actualPersistenceManager.GetDbMetaAttribute("ProductNumber");
                    actualVersionReleaseYear = actualPersistenceManager.GetDbMetaAttribute("ReleaseYear");
                    log.Debug("ProductKey of actual work version = '" + actualVersionProductKey + "'");
                    actualPersistenceManager.Close();
                }
                catch (System.Exception errorDBAccess)
                {
                    log.Error("Could not connect to actual database file '" + actualDBFilename + "'");
                    log.Error(errorDBAccess);

                    // If no database is available, use the file CL.lic and CLE.lic to get a basic license from there
                    var clLicString = CLLicense.ReadLicenseFile(backupManagerWorkFolder + @"\" + LICENSE_FILENAME);
                    var clEvalLicString = CLLicense.ReadLicenseFile(backupManagerWorkFolder + @"\" + EVALUATION_LICENSE_FILENAME);
                    // The release number comes from the main license key; exceptions thrown in
                    // this catch go to the outer generic handler.
                    var releaseNumber = CLLicense.GetReleaseNumberFromLicenseKey(clLicString);

                    // check if the old database license is licensed for max two cooking places
                    if (int.Parse(releaseNumber) > 2) {
                        releaseNumber = "2";
                    }

                    actualVersionProductKey = clLicString;
                    // The evaluation license file content is used as the DateOfInstallation value.
                    actualVersionDateOfInstallation = clEvalLicString;
                    actualVersionProductNumber = releaseNumber;
                    actualVersionReleaseYear = CLLicense.GetReleaseYearNumberFromLicenseKey(clLicString);
                }                

                // Only one direction is refused: an installation with product number "1" does not
                // take an archive with any other number. Every other pairing continues, including
                // "2" receiving "1". Inside this branch the current name is always
                // CENA_PRODUCT_NAME_1, and an unknown archive number shows as UNBEKANNT.
                if (actualVersionProductNumber == "1" && recoveryVersionProductNumber != "1") {
                    var productNumberOfCurrentVersion = "UNBEKANNT";
                    var productNumberOfRecoveryVersion = "UNBEKANNT";

                    if (actualVersionProductNumber == "1")
                    {
                        productNumberOfCurrentVersion = DorraVexVersionManager.CENA_PRODUCT_NAME_1;
                    }
                    else if (actualVersionProductNumber == "2")
                    {
                        productNumberOfCurrentVersion = DorraVexVersionManager.CENA_PRODUCT_NAME_2;
                    }

                    if (recoveryVersionProductNumber == "1")
                    {
                        productNumberOfRecoveryVersion = DorraVexVersionManager.CENA_PRODUCT_NAME_1;
                    }
                    else if (recoveryVersionProductNumber == "2")
                    {
                        productNumberOfRecoveryVersion = DorraVexVersionManager.CENA_PRODUCT_NAME_2;
                    }

                    // This message box is shown from the worker thread, before the UI reset is
                    // dispatched.
                    MessageBox.Show(
                        @"Das DorraVex Lizenzmodell verbietet die Übertragung der Daten zwischen unterschiedlichen Produktversionen. Die CenaDaten-Datei wurde mit der Produktversion """ + productNumberOfRecoveryVersion + @""" erstellt. Eine Datenübertragung in die aktuell installierte Produktversion """ + productNumberOfCurrentVersion + @""" ist deshalb nicht möglich.",
                        "Lizenz Fehler",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);

                    // Only the popup and controls are reset here; the early return skips the final
                    // check and result dialog, and since _backupVersionHasLoaded stays true the
                    // restore button is enabled again and the backup panel stays visible.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        hideActualVersionLoadingPopup();
                        activateControls();
                    }));

                    return;
                }

                // cleanup recovery folders if an old recovery process aborted ex tempore
                if (System.IO.Directory.Exists(recoveryFolderOldVersionFolder) && recoveryFolderOldVersionFolder.StartsWith(getActualVersionWorkDirectory()) && recoveryFolderOldVersionFolder != getActualVersionWorkDirectory()) {
                    log.Debug("Deleting old Recovery Rollback Directory: '" + recoveryFolderOldVersionFolder + "'");
                    // A rollback folder left by an aborted earlier run is removed before a fresh
                    // copy of the installation is made; same subfolder guard as elsewhere.
                    System.IO.Directory.Delete(recoveryFolderOldVersionFolder, true);
                }

                // create working directory for recovery
                System.IO.Directory.CreateDirectory(recoveryFolderOldVersionFolder);

                // start copying
                DorraVexFileSystemManager.DirectoryCopy(backupManagerWorkFolder, recoveryFolderOldVersionFolder, false);

                // b) overwrite CL.sdf database with recovery version
                File.Copy(recoveryTempVersionFolder + @"\backupfiles\" + DATABASE_FILENAME, actualDBFilename, true);

                // c) reopen  for schema change process
                actualPersistenceManager = new DorraVexSQLCEManager(actualDBFilename);
                // At this point the rollback folder holds the pre-restore work folder and the work
                // folder holds the archive's database.
                actualPersistenceManager.Connect();

                // The archive's values for these four attributes are replaced by those saved from
                // the installation or from the license fallback.
                actualPersistenceManager.OverwriteDbMetaAttribute("DateOfInstallation", actualVersionDateOfInstallation);
                actualPersistenceManager.OverwriteDbMetaAttribute("ProductKey", actualVersionProductKey);
                actualPersistenceManager.OverwriteDbMetaAttribute("ProductNumber", actualVersionProductNumber);
                actualPersistenceManager.OverwriteDbMetaAttribute("ReleaseYear", actualVersionReleaseYear);

                actualPersistenceManager.Close();

                // Success is marked before the schema update. The rollback paths in step 3, any
                // other error and the final check set it back to false.
                processCorrectlyFinished = true;

                // 3. Execute schema changes and migration scripts on DorraVex.sdf file
                if (DorraVexVersionManager.CompareVersions(actualVersionBuiltName, backupVersionBuiltName) > 0)
                {
                    // Runs only when the installation is newer than the archive.
                    // UpdateDatabaseSchema migrates the database, then reading the mandator with
                    // id 1 and its ProductNumber serves as a read test.
                    log.Debug("Backup version is older than actual installation, so a schema update is necessary...");
                    bool hibernateTestSuccess = false;

                    try
                    {
                        log.Debug("Try db access via Hibernate / update mode...");
                        DorraVexBusinessObjectsManager.UpdateDatabaseSchema();

                        log.Debug("Try db access via Hibernate / validation mode ...");
                        DorraVexBusinessObjects.Persistence.PersistenceManager pm = new DorraVexBusinessObjects.Persistence.PersistenceManager();
                        DorraVexBusinessObjects.Domain.Mandator currentMandator = (DorraVexBusinessObjects.Domain.Mandator)pm.Get(typeof(DorraVexBusinessObjects.Domain.Mandator), 1);
                        log.Debug("Got Mandator Object... example attribute ProductNumber = '" + currentMandator.ProductNumber + "'");
                        // Set only after the mandator was read; any exception before it leaves the
                        // flag false.
                        hibernateTestSuccess = true;
                        pm.Close();
                        pm = null;
                    }
                    catch (Exception e2)
                    {
                        log.Error(e2.ToString());
                    }

                    if (!hibernateTestSuccess)
                    {
                        log.Info("Will rollback database file...");
                        // The database is copied back from rollback before the exception is
                        // thrown, so the matching catch only keeps the message. Step 4 is skipped,
                        // so custom files stay as they were.
                        processCorrectlyFinished = false;
                        File.Copy(recoveryFolderOldVersionFolder + @"\" + DATABASE_FILENAME, actualDBFilename, true);

                        throw new DorraVexBackupException(@"Beim Versuch zur Umwandlung der Daten aus einer älteren DorraVex Version ist ein Fehler aufgetreten. Da die Funktionalität von DorraVex dadurch beeinträchtigt wäre, wurde der Vorgang abgebrochen.");
                    }

                }

                // 4. Copy other parts from recoveryDir to actualWorkDir
                // 4.1 Clean up workdir customfiles (logo etc.)
                log.Debug("deleting all custom workDir files");
                // Reached only when the schema step succeeded or was skipped. Custom files in the
                // work folder are deleted and replaced by those in the archive's backupfiles
                // folder.
                DorraVexFileSystemManager.CleanWorkDirectoryDeleteCustomFiles(backupManagerWorkFolder);

                // 4.2 Copy recovered customfiles
                DorraVexFileSystemManager.CopyDirectoryCustomFilesOnly(recoveryTempVersionFolder + @"\backupfiles\", backupManagerWorkFolder);

            }
            catch (DorraVexBackupException errorDorraVex)
            {
                // Both places that throw this exception have already left processCorrectlyFinished
                // false, so only the message is kept.
                errorMessage = errorDorraVex.Message;
            }
            catch (Exception exception) {
                // Any other failure marks the restore as failed with a generic message, even if
                // the success flag was already set; the database is copied back only by the final
                // check below if that check fails.
                processCorrectlyFinished = false;
                log.Error(exception);
                errorMessage = @"Es ist ein unbekannter Fehler aufgetreten. Bitte kontaktieren Sie DorraVex und schildern Sie das Problem. Kontaktinformationen finden Sie unter www.support-portal.example";
                log.Error("Showing error message: '" + errorMessage + "'");
            }

            try {
                // Runs on every path that gets here, including after a caught error; reading the
                // mandator with id 1 through the business objects persistence layer decides
                // whether the database counts as usable.
                log.Debug("FINAL Database Check: Try db access via Hibernate / validation mode ...");
                DorraVexBusinessObjects.Persistence.PersistenceManager pm = new DorraVexBusinessObjects.Persistence.PersistenceManager();
                DorraVexBusinessObjects.Domain.Mandator currentMandator = (DorraVexBusinessObjects.Domain.Mandator)pm.Get(typeof(DorraVexBusinessObjects.Domain.Mandator), 1);
                var currentProductNumber = currentMandator.ProductNumber;
                log.Debug("Got Mandator Object... example attribute ProductNumber = '" + currentProductNumber + "'");
                pm.Close();
                pm = null;
            }
            catch (Exception e2) {
                log.Error(e2);
                log.Error("Will rollback database file...");
                // A failed read overrides any earlier success: the rollback database is copied
                // over the work database and a generic message replaces errorMessage.
                processCorrectlyFinished = false;
                File.Copy(recoveryFolderOldVersionFolder + @"\" + DATABASE_FILENAME, actualDBFilename, true);
                errorMessage = "Bei der Datenübertragung ist ein unbekannter Fehler aufgetreten. Da die Funktionalität von DorraVex dadurch beeinträchtigt wäre, wurde der Vorgang abgebrochen.";
            }

            // 5. Show finish Dialog and update UI
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Update DB information title
                writeActualVersionDataToUI(actualDBFilename);

                // hide popup
                hideActualVersionLoadingPopup();

                // show message box confirm dialog
                if (processCorrectlyFinished)
                {
                    // The result dialog is shown from the dispatched action, on the UI thread,
                    // after the figures and popup are updated.
                    MessageBox.Show(@"Die Daten wurden erfolgreich wiederhergestellt. Sie können DorraVex nun starten und mit den importierten Daten weiterarbeiten.", "Daten erfolgreich importiert", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show(errorMessage, "Vorgang nicht ausführbar", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                // control buttons gray-out
                _backupVersionHasLoaded = false;
                // Clearing the flag before activateControls leaves the restore button disabled, so
                // a further restore needs a new archive load.
                activateControls();

                // hide backup informations
                hideBackupInformation();
                
            }));

        }





        /// <summary>
        /// Computed on each call; every path in this class is built from it, and the delete guards
        /// compare against it.
        /// </summary>
        private string getActualVersionWorkDirectory()
        {
            string programDataFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string actualVersionDatabaseDirectory = programDataFolderPath + "\\" + DATABASE_DIRECTORYNAME;

            return actualVersionDatabaseDirectory;
        }


        /// <summary>
        /// The installation's database path, as used by Window_Loaded and the refresh button.
        /// </summary>
        private string getActualVersionDbFilename()
        {
            return getActualVersionWorkDirectory() + @"\" + DATABASE_FILENAME;
        }

        /// <summary>
        /// Schreibt die Daten der DB Datei in die Infobox rechts.
        /// </summary>
        /// <param name="actualDBFilename"></param>
        private void writeActualVersionDataToUI(string actualDBFilename)
        {
            // Reads table, article, dish calculation and record counts plus the log database
            // version from the given file into the right-hand info box.
            try
            {
                DorraVexSQLCEManager sqlceManager = new DorraVexSQLCEManager(actualDBFilename);
                sqlceManager.Connect();

                var tablesCount = sqlceManager.GetTablesCount();
                ActualVersionTablesCount.Text = tablesCount + "";

                var articleCount = sqlceManager.GetCount("Article");
                var cultureDe = CultureInfo.CreateSpecificCulture("de-DE");
                // Formatted with de-DE grouping and two digit placeholders: 1234 shows as 1.234, 5
                // shows as 05.
                ActualVersionArticleCount.Text = articleCount.ToString("0,0", cultureDe) ?? "";

                var calculationCount = sqlceManager.GetCount("DishCalculation");
                ActualVersionCalculationsCount.Text = calculationCount.ToString("0,0", cultureDe) ?? "";

                var recordsCount = sqlceManager.GetRecordsCount();
                ActualVersionRecordsCount.Text = recordsCount.ToString("0,0", cultureDe) ?? "";

                // Read before Close, as with every query on this connection.
                ActualVersionLicenseVersion.Text = sqlceManager.GetCenalLogDBVersion();
                sqlceManager.Close();

                // The time shown is when the figures were read, not a timestamp of the file.
                ActualVersionTime.Text = String.Format("{0:dd/MM/yyyy HH:mm}", DateTime.Now);
                // Version of the installed business objects, the same value createBackupFile
                // writes into META_INF.xml.
                ActualVersionName.Text = DorraVexVersionManager.GetCurrentBusinessObjectsVersion();
            }
            catch (Exception e)
            {
                // Errors are reported by message box and not rethrown, so callers carry on and set
                // their loaded flags.
                log.Error(e);
                string message = "Beim Laden der Datenbankdatei der aktuellen DorraVex-Version ist ein Fehler aufgetreten.";
                log.Error("Showing error message '" + message + "'");
                MessageBox.Show(message, "Unbekannter Fehler", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Fills the backup panel from the unpacked database and META_INF.xml; same queries and
        /// formatting as writeActualVersionDataToUI.
        /// </summary>
        private void writeBackupVersionDataToUI(string backupDBFilename, string xmlMetaFile)
        {
            try
            {
                // Opens the database inside recovery\current, not the installation's.
                DorraVexSQLCEManager sqlceManager = new DorraVexSQLCEManager(backupDBFilename);
                sqlceManager.Connect();

                var tablesCount = sqlceManager.GetTablesCount();
                BackupVersionTablesCount.Text = tablesCount + "";

                var articleCount = sqlceManager.GetCount("Article");
                var cultureDe = CultureInfo.CreateSpecificCulture("de-DE");
                BackupVersionArticleCount.Text = articleCount.ToString("0,0", cultureDe) ?? "";

                var calculationCount = sqlceManager.GetCount("DishCalculation");
                BackupVersionCalculationsCount.Text = calculationCount.ToString("0,0", cultureDe) ?? "";

                var recordsCount = sqlceManager.GetRecordsCount();
                BackupVersionRecordsCount.Text = recordsCount.ToString("0,0", cultureDe) ?? "";

                BackupVersionLicenseVersion.Text = sqlceManager.GetCenalLogDBVersion();

                // Closed before the meta file is read, so a parse error below does not leave this
                // connection open.
                sqlceManager.Close();

                // read backup creation date from xml meta datat file
                log.Debug("try to parse backupVersionDateTimeString");
                // The Date element must read yyyy-MM-dd HH:mm, otherwise ParseExact throws and the
                // catch shows the warning; the counts above are then already updated while time,
                // comment and version keep their previous values.
                var backupVersionDateTime = DateTime.ParseExact(DorraVexFileSystemManager.ReadBackupMetaFile(xmlMetaFile, @"/DorraVexBackup/Date"), "yyyy-MM-dd HH:mm", new CultureInfo("de-DE"));
                var backupVersionDateTimeString = backupVersionDateTime.ToString("dd.MM.yyyy HH:mm");
                log.Debug("backupVersionDateTimeString = '" + backupVersionDateTimeString + "'");

                BackupVersionTime.Text = backupVersionDateTimeString;
                // The version read next is the one restore compares against the installation.
                BackupVersionComment.Text = DorraVexFileSystemManager.ReadBackupMetaFile(xmlMetaFile, @"/DorraVexBackup/Comment");
                BackupVersionName.Text = DorraVexFileSystemManager.ReadBackupMetaFile(xmlMetaFile, @"/DorraVexBackup/BusinessObjectsVersion");
            }
            catch(Exception e)
            {
                log.Error(e);
                string message = "Beim Laden der Datenbankdatei aus der CenaDaten-Datei ist ein Fehler aufgetreten.";
                log.Error("Showing warning message '" + message + "'");
                // Not rethrown, so loadBackupFile still returns normally and the load counts as
                // successful.
                MessageBox.Show(message , "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void showBackupInformation()
        {   
            // Swaps the start hint for the info panel and renames its label.
            BackupVersionStartupDescription.Visibility = Visibility.Hidden;
            BackupVersionInformation.Visibility = Visibility.Visible;
            BackupVersionLabel.Text = "Daten der CenaDaten-Datei";
        }

        private void hideBackupInformation()
        {
            // Restores the start hint, as after a finished restore.
            BackupVersionStartupDescription.Visibility = Visibility.Visible;
            BackupVersionInformation.Visibility = Visibility.Hidden;
            BackupVersionLabel.Text = "CenaDaten-Datei laden";
        }

        private void showActualVersionLoadingPopup()
        {
            // Popup over the current installation's panel, used during refresh and restore.
            ActualVersionLoadingPopup.IsOpen = true;
        }

        private void hideActualVersionLoadingPopup()
        {
            ActualVersionLoadingPopup.IsOpen = false;
        }

        private void showBackupVersionLoadingPopup()
        {
            // Popup over the backup panel, used while an archive is unpacked.
            BackupVersionLoadingPopup.IsOpen = true;
        }

        private void hideBackupVersionLoadingPopup()
        {
            BackupVersionLoadingPopup.IsOpen = false;
        }

        private void activateControls()
        {
            BackupLoadButton.IsEnabled = true;
            BackupCreateButton.IsEnabled = true;
            // The restore button follows _backupVersionHasLoaded, so it is enabled only while an
            // unpacked archive is available.
            BackupRestoreButton.IsEnabled = _backupVersionHasLoaded;
        }

        private void deactivateControls()
        {
            // All three buttons are disabled during loading and restoring; activateControls is the
            // only place that enables them.
            BackupLoadButton.IsEnabled = false;
            BackupCreateButton.IsEnabled = false;
            BackupRestoreButton.IsEnabled = false;
        }
    }


}
