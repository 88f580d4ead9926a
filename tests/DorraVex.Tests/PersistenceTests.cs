/*
 * Tests installation-level behaviour of PersistenceManager: the first start copies the shipped
 * database and stores the installation date, the test version limits stored receipts, and the
 * schema update repairs an older database. Two helpers bypass the manager. Sha1 fingerprints a
 * file, and Execute runs raw SQL against a SQLite file. The schema test swaps the installed
 * database file and restores it in a finally block, so that later tests open the normal database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// The installation: first start, the test version's row limit, the schema update of an older database.
    /// </summary>
    public class PersistenceTests
    {
        /// <summary>
        /// Returns the SHA1 of a file as lowercase hex without separators.
        /// </summary>
        private static string Sha1(string file)
        {
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                // BitConverter gives pairs such as "0A-1B"; removing the dashes and lowering the
                // case yields "0a1b".
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        [Fact]
        public void FirstStartCopiesTheShippedDatabaseAndStoresTheInstallationDate()
        {
            PersistenceManager pm = TestDatabase.Open();

            // Opening the database installs the file into the installation directory.
            Assert.True(File.Exists(Path.Combine(TestDatabase.InstallationDirectory, PersistenceManager.DATABASE_FILENAME)));
            // The fingerprint file holds the SHA1 of the shipped file, which the trial check compares.
            Assert.Equal(Sha1(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PersistenceManager.DATABASE_FILENAME)), pm.DbHashBeforeAccess);

            pm.Clear();
            // The installation date is today in the day.month.year format, with dots.
            Assert.Equal(DateTime.Today.ToString("dd.MM.yyyy"), pm.GetDateOfInstallationClearText());
            Mandator mandator = (Mandator)pm.Get(typeof(Mandator), 1);
            // A fresh installation has no product key on mandator 1.
            Assert.Null(mandator.ProductKey);
        }

        [Fact]
        public void TheTestVersionRefusesAReceiptOnceMoreThanItsLimitIsStored()
        {
            PersistenceManager pm = TestDatabase.Open();
            AccountingMasterDataManager accounting = pm.GetAccountingMasterDataManager();
            Supplier supplier = PersistenceCalculationTests.SaveNew(pm, new Supplier() { Name = "Testversion Lieferant" });
            ApplicationException refusal = null;

            // The flag is static and shared by every manager, so the finally block resets it for
            // the other tests.
            PersistenceManager.IS_TEST_VERSION = true;
            try
            {
                // AccountingDebits.SaveButton_Click, until the save is refused
                for (int i = 0; i < 40 && refusal == null; i++)
                {
                    pm.BeginTransaction();
                    try
                    {
                        // Each receipt gets its own document number, taken from the loop counter.
                        pm.Save(new Receipt() { DeliveryDate = new DateTime(2039, 1, 1), Supplier = supplier, DocumentNumber = i.ToString(), Amount = 1, DebitsList = new List<Debit>() });
                        pm.CommitTransaction();
                    }
                    catch (ApplicationException e)
                    {
                        // The refused save is rolled back, and the first refusal ends the loop.
                        pm.RollbackTransaction();
                        refusal = e;
                    }
                }
            }
            finally
            {
                PersistenceManager.IS_TEST_VERSION = false;
            }

            Assert.NotNull(refusal);
            // The message names the limit of 30 entries.
            Assert.Contains("maximale Anzahl von Einträgen (30) erreicht", refusal.Message);
            // the rows are counted before the insert, so the limit lets one more through
            Assert.Equal(31, accounting.GetReceiptsByTimespan(DateTime.MinValue, DateTime.MaxValue).Count);

            pm.BeginTransaction();
            // Only the receipts created here, on their single delivery day, are removed before the
            // supplier.
            foreach (Receipt receipt in accounting.GetReceiptsByTimespan(new DateTime(2039, 1, 1), new DateTime(2039, 1, 1)))
            {
                accounting.DeleteReceipt(receipt, pm);
            }
            pm.Delete(pm.Get(typeof(Supplier), supplier.Id));
            pm.CommitTransaction();
            pm.Clear();
        }

        private static string[] Execute(string databaseFile, params string[] sql)
        {
            // A separate connection opens the database file directly, outside the manager.
            using (DbConnection connection = new SqliteDriver().CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + databaseFile;
                connection.Open();
                // ToArray runs every statement before the connection is disposed; without it, the
                // lazy Select would run after the using block.
                return sql.Select(statement =>
                {
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        // ExecuteScalar returns the first column of the first row; for a statement
                        // with no result, Convert.ToString turns the null into an empty string.
                        return Convert.ToString(command.ExecuteScalar());
                    }
                }).ToArray();
            }
        }

        [Fact]
        public void TheSchemaUpdateDropsTheTablesOfOlderVersionsAndAddsMissingColumns()
        {
            PersistenceManager pm = TestDatabase.Open();
            string installed = Path.Combine(TestDatabase.InstallationDirectory, PersistenceManager.DATABASE_FILENAME);
            // The installed database is kept aside and copied back in the finally block.
            string kept = installed + ".kept";
            // The session is cleared before the file is overwritten.
            pm.Clear();
            File.Copy(installed, kept, true);
            try
            {
                // a database of a version before 3.5: substances per dish, no repetition rule yet
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PersistenceManager.DATABASE_FILENAME), installed, true);
                // An old version's table is added and a current column is dropped, to imitate an
                // older schema.
                Execute(installed,
                    "CREATE TABLE CriticalSubstance_X_DishCalculation (CriticalSubstanceId INTEGER REFERENCES CriticalSubstance, DishCalculationId INTEGER REFERENCES DishCalculation)",
                    "ALTER TABLE DishCalculation DROP COLUMN RepetitionRuleWeekCount");

                // DrareNo's restore of an older backup: the update, then a read through a new PersistenceManager
                NHibernateHelper.UpdateDatabaseSchema();
                // A new manager reads through the updated schema.
                PersistenceManager restored = new PersistenceManager();
                Assert.Equal("2", ((Mandator)restored.Get(typeof(Mandator), 1)).ProductNumber);

                // "0" means the old table was dropped, and "1" means the missing column was added
                // back.
                Assert.Equal(new[] { "0", "1" }, Execute(installed,
                    "SELECT count(*) FROM sqlite_master WHERE name = 'CriticalSubstance_X_DishCalculation'",
                    "SELECT count(*) FROM pragma_table_info('DishCalculation') WHERE name = 'RepetitionRuleWeekCount'"));
                // A dish query on the updated table runs without error.
                Assert.Empty(restored.GetDishMasterDataManager().GetAllDishCalculations((DishCategory)null));
            }
            finally
            {
                // The session is cleared before the kept file is copied back over the installed
                // one.
                pm.Clear();
                File.Copy(kept, installed, true);
                File.Delete(kept);
            }
        }
    }
}
