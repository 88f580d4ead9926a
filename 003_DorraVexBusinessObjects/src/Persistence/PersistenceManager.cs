/*
 * Owns one NHibernate session shared by all instances through a static field. It wraps
 * transactions and save, delete, get and flush calls around that session and hands out cached
 * master-data managers built on it. Construction first prepares the database file, copying it into
 * the common application data folder when it is missing, and then opens the session. After that
 * first copy, it writes the encrypted installation date to the Mandator row with id 1. In the test
 * version, saves are capped per entity type. Most wrappers do nothing, or return null, when no
 * session is open.
 */
using System;
using NHibernate;
using NHibernate.Criterion;

using DorraVexBusinessObjects.Domain;
using System.IO;
using DorraVexBusinessObjects.Hashing;

namespace DorraVexBusinessObjects.Persistence
{
    public class PersistenceManager
    {
        public static string DATABASE_DIRECTORYNAME = "DorraVex";
        public static string DATABASE_FILENAME = "DorraVex_DB.sdf";
        public static string DATABASE_HASH_FILENAME = "DorraVex_DB_Fingerprint.hash";
        public static string DATABASE_DEMO_FILENAME = "DorraVex_DEMO_DB.sdf";
        /// <summary>
        /// Set by the constructor and by NHibernateHelper.UpdateDatabaseSchema. NHibernateHelper
        /// reads it only when it builds its factory.
        /// </summary>
        public static string DATABASE_BASE_PATH; 

        /// <summary>
        /// When true, file preparation switches DATABASE_FILENAME to the demo file, and Save and
        /// SaveOrUpdate check the row limits in CheckPermission.
        /// </summary>
        public static bool IS_TEST_VERSION = false;

        /// <summary>
        /// Because this is static, SetSession on any instance changes the session for all of them.
        /// Managers created earlier keep the session they were given.
        /// </summary>
        private static ISession _session;

        private ITransaction _transaction;

        private ArticleMasterDataManager _articleMasterDataManager;
        private DishMasterDataManager _dishMasterDataManager;
        private MealMasterDataManager _mealMasterDataManager;
        private AccountingMasterDataManager _accountingMasterDataManager;

        /// <summary>
        /// Set only when the database file has just been copied and the hash file reads and
        /// decrypts without error. Otherwise it stays null.
        /// </summary>
        public string DbHashBeforeAccess;

        public PersistenceManager()
        {
            // Set base path
            DATABASE_BASE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Check database file and copy it from the current directory to its target location
            bool fileHasBeenCopied = this.PrepareDatabaseFile();



            // Open Session
            if (_session == null)
            {
                // This first open is not wrapped in try, so a factory or connection error leaves
                // the constructor. A session that an earlier instance left open is reused as is.
                _session = NHibernateHelper.OpenSession();
            }
            else if (!_session.IsOpen)
            {
                try
                {
                    _session = NHibernateHelper.OpenSession();
                }
                catch (Exception)
                {
                    // A null session makes the wrapper methods below do nothing instead of
                    // failing.
                    _session = null;
                }
            }


            if (fileHasBeenCopied == true)
            {
                // It is the first start after installation, store the encrypted date of installation
                this.BeginTransaction();

                // Returns null when row 1 is missing or no session is open. The assignment below
                // then throws NullReferenceException.
                Mandator _mandatorObj = (Mandator)Get(typeof(Mandator), 1);

                // The "d" format is the current culture's short date pattern, so the stored text
                // depends on the machine's regional settings. GetDateOfInstallationClearText
                // returns this same text.
                string installationDay = string.Format("{0:d}", DateTime.Today);

                string encryptedDateOfInstallation = CenaHash.Encrypt(installationDay);
                _mandatorObj.DateOfInstallation = encryptedDateOfInstallation;

                Save(_mandatorObj);

                this.CommitTransaction();



            }


        }





        /// <summary>
        /// Copy the database file from the current directory to
        /// the common application data folder (subfolder DATABASE_DIRECTORYNAME).
        /// In the test version the demo database file is used instead.
		/// </summary>
        /// <returns>false if file was already existent at the target location, true otherwise</returns>
		private bool PrepareDatabaseFile()
		{



            bool fileHasBeenCopied = false;

            if (IS_TEST_VERSION == true)
            {
                // Changing the static name here also changes the file that NHibernateHelper
                // connects to, as long as its factory has not been built yet.
                DATABASE_FILENAME = DATABASE_DEMO_FILENAME;
            }

            if (Environment.CurrentDirectory != null && Environment.CurrentDirectory != "")
            {
                string sourceFile = Environment.CurrentDirectory + "\\" + DATABASE_FILENAME;
                string targetDir = DATABASE_BASE_PATH + "\\" + DATABASE_DIRECTORYNAME;

                string targetFile = targetDir + "\\" + DATABASE_FILENAME;

                if (!File.Exists(targetFile))
                {
                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }

                    // Throws if the source file is not in the working directory, and that
                    // exception leaves the constructor.
                    File.Copy(sourceFile, targetFile);


                    fileHasBeenCopied = true;

                    // Read original hash from hash file
                    try
                    {
                        // Consolidate the path to the hashfile
                        string hashFile = Environment.CurrentDirectory + "\\" + DATABASE_HASH_FILENAME;
                        // read the hashfile
                        this.DbHashBeforeAccess = CenaHash.ReadOriginalDbHash(hashFile);
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }

                }
            }








            return fileHasBeenCopied;
		}


        public void BeginTransaction()
        {
            if (_session != null)
            {
                _transaction = _session.BeginTransaction();
            }
        }

        public ISession GetSession()
        {
            return _session;
        }

        public void SetSession(ISession session)
        {
            _session = session;
        }


        public void CommitTransaction()
        {
            if (_session != null && _transaction != null)
            {
                _transaction.Commit();
            }
        }

        public void RollbackTransaction()
        {
            if (_session != null && _transaction != null)
            {
                _transaction.Rollback();
                // the session still holds what the rolled back transaction changed
                _session.Clear();
            }
        }

        public void Save(Object o)
        {
            if (_session != null)
            {
                if (IS_TEST_VERSION == true)
                {
                    this.CheckPermission(o.GetType());
                }

                _session.Save(o);
            }

        }

        public void SaveOrUpdate(Object o)
        {
            if (_session != null)
            {
                if (IS_TEST_VERSION == true)
                {
                    this.CheckPermission(o.GetType());
                }

                _session.SaveOrUpdate(o);
            }
        }

        /// <summary>
        /// Unlike Save and SaveOrUpdate, Update skips the test-version row limit.
        /// </summary>
        public void Update(Object o)
        {
            if (_session != null)
            {
                _session.Update(o);
            }
        }

        public void Delete(Object o)
        {
            if (_session != null)
            {
                _session.Delete(o);
            }
        }

        public object Get(Type type, int id)
        {
            if (_session != null)
            {
                return _session.Get(type, id);
            }

            return null;
        }


        public void Close()
        {
            if (_session != null)
            {
                _session.Close();
            }
        }


        public void Dispose()
        {
            if (_session != null)
            {
                _session.Dispose();
            }
        }

        public void Clear()
        {
            if (_session != null)
            {
                _session.Clear();
            }
        }

        public void Flush()
        {
            if (_session != null)
            {
                _session.Flush();
            }
        }





        public ArticleMasterDataManager GetArticleMasterDataManager()
        {
            if (_articleMasterDataManager == null)
            {
                // Each manager is built once per PersistenceManager, with the session that is
                // current at that moment.
                _articleMasterDataManager = new ArticleMasterDataManager(_session, this);
            }
            return _articleMasterDataManager;
        }

        public DishMasterDataManager GetDishMasterDataManager()
        {
            if (_dishMasterDataManager == null)
            {
                _dishMasterDataManager = new DishMasterDataManager(_session, this);
            }
            return _dishMasterDataManager;
        }

        public MealMasterDataManager GetMealMasterDataManager()
        {
            if (_mealMasterDataManager == null)
            {
                _mealMasterDataManager = new MealMasterDataManager(_session, this);
            }
            return _mealMasterDataManager;
        }

        public AccountingMasterDataManager GetAccountingMasterDataManager()
        {
            if (_accountingMasterDataManager == null)
            {
                _accountingMasterDataManager = new AccountingMasterDataManager(_session, this);
            }
            return _accountingMasterDataManager;
        }





        public void CheckPermission(Type type)
        {
            // Counts every row of the type through its Id property, so each type passed here must
            // map an Id.
            ICriteria criteria = _session.CreateCriteria(type);
            criteria.SetProjection(new IProjection[]{
						  Projections.Count("Id")
						});

            int count = (int)criteria.UniqueResult<int>();


            // 500 applies to every type not listed below.
            int maxPermittedCount = 500;

            if (type == typeof(Article))
            {
                maxPermittedCount = 200;
            }
            else if (type == typeof(DishCalculation))
            {
                maxPermittedCount = 120;
            }
            else if (type == typeof(DishCalculationArticle))
            {
                maxPermittedCount = 400;
            }
            else if (type == typeof(Meal))
            {
                maxPermittedCount = 50;
            }
            else if (type == typeof(Receipt))
            {
                maxPermittedCount = 30;
            }
            else if (type == typeof(Credit))
            {
                maxPermittedCount = 150;
            }



            // Throws only when the existing count exceeds the limit. With Meal's limit of 50, a
            // save with 50 rows present still goes through, and the save after that, with 51
            // present, is refused.
            if (count > maxPermittedCount)
            {
                throw new ApplicationException("Sie nutzen eine Version mit eingeschränktem Funktionsumfang (Testversion) und haben die maximale" +
                                                " Anzahl von Einträgen (" + maxPermittedCount.ToString() + ") erreicht. Sie können eine Vollversion des " +
                                                "Programms auf folgender Website bestellen:\r\n\r\nhttp://www.shop.example");
            }
        }


        /// <summary>
        /// Returns the text written by the constructor. It returns null when the row is missing,
        /// the field is null or empty, or decryption fails, because every exception is swallowed.
        /// </summary>
        public string GetDateOfInstallationClearText()
        {
            try
            {
                // Get Mandator_Obj with id=1
                Mandator _mandatorObj = (Mandator)Get(typeof(Mandator), 1);

                return CenaHash.Decrypt(_mandatorObj.DateOfInstallation);
            }
            catch (Exception)
            {
                // do nothing
                return null;
            }
        }
    }
}
