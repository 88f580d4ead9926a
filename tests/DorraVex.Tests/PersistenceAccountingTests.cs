/*
 * Replays the accounting screens' save steps and checks the sums that AccountingMasterDataManager
 * computes from what they stored. SaveCredits upserts one credit per output type and day, and
 * SaveReceipt creates a receipt or rewrites one with a fresh set of debits. Each test opens a
 * database with TestDatabase.Open, writes inside BeginTransaction/CommitTransaction, and calls
 * pm.Clear before reading, so the asserts see stored rows rather than objects still held by the
 * session. Entities without their own screen steps are created with
 * PersistenceCalculationTests.SaveNew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// Buchhaltung: output types, the annual plan, a day's credits, receipts with their debits and the sums the
    /// statistics read.
    /// </summary>
    public class PersistenceAccountingTests
    {
        // AccountingCredits.SaveButton_Click: one credit per output type and day, the existing one reused
        private static void SaveCredits(PersistenceManager pm, DateTime day, params (OutputType outputType, int count, float costs)[] rows)
        {
            // Existing credits are read once, before the transaction. Matching them by output type
            // Id makes a second save for the same day update the earlier credit instead of adding
            // one, which is why the test later finds 2 credits on a day saved twice.
            ICollection<Credit> credits = pm.GetAccountingMasterDataManager().GetCreditsByDay(day);
            pm.BeginTransaction();
            foreach ((OutputType outputType, int count, float costs) row in rows)
            {
                // The output type is fetched again through pm, so the credit refers to the
                // instance loaded in the current session rather than to the object the caller
                // passed in.
                OutputType outputType = (OutputType)pm.Get(typeof(OutputType), row.outputType.Id);
                Credit credit = credits.FirstOrDefault(c => c.OutputType.Id == outputType.Id);
                if (credit == null)
                {
                    credit = new Credit();
                    credit.OutputType = outputType;
                }
                credit.Date = day;
                // Per-meal types keep a count and all others keep costs; the other field is left
                // untouched. For example, (lunch, 30, 0f) sets OutputCount to 30, and (catering,
                // 0, 10f) sets OutputCosts to 10.
                if (outputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS)
                {
                    credit.OutputCount = row.count;
                }
                else
                {
                    credit.OutputCosts = row.costs;
                }
                // SaveOrUpdate covers both the new credit and the one found in the day's list.
                pm.SaveOrUpdate(credit);
            }
            pm.CommitTransaction();
        }

        // AccountingDebits.SaveButton_Click, NEW mode (receiptId 0) or UPDATE mode
        private static Receipt SaveReceipt(PersistenceManager pm, int receiptId, DateTime day, Supplier supplier, float amount, float vat, params (int inputTypeId, float costs)[] inputCosts)
        {
            pm.BeginTransaction();
            // Holds the form values. In NEW mode this object is saved itself; in UPDATE mode only
            // DeliveryDate, Supplier, Amount and VAT are copied onto the stored receipt.
            Receipt actualReceipt = new Receipt();
            actualReceipt.DeliveryDate = day;
            actualReceipt.ReceiptType = AccountingMasterDataManager.RECEIPT_IS_INVOICE;
            actualReceipt.Supplier = (Supplier)pm.Get(typeof(Supplier), supplier.Id);
            actualReceipt.DocumentNumber = "R-4711";
            actualReceipt.Amount = amount;
            actualReceipt.VAT = vat;
            Receipt receipt = actualReceipt;
            if (receiptId == 0)
            {
                pm.Save(receipt);
                // The list is set only after Save, and collects the debits added below.
                receipt.DebitsList = new List<Debit>();
            }
            else
            {
                receipt = (Receipt)pm.Get(typeof(Receipt), receiptId);
                receipt.DeliveryDate = actualReceipt.DeliveryDate;
                receipt.Supplier = actualReceipt.Supplier;
                receipt.Amount = actualReceipt.Amount;
                receipt.VAT = actualReceipt.VAT;
                // On an edit the stored debits are deleted and the list is replaced, so the form's
                // lines replace the old ones rather than merging with them. After the edit, drinks
                // sums to 0.
                foreach (Debit debit in receipt.DebitsList)
                {
                    pm.Delete(debit);
                }
                receipt.DebitsList = new List<Debit>();
                pm.Update(receipt);
            }
            foreach ((int inputTypeId, float costs) tic in inputCosts)
            {
                Debit debit = new Debit();
                debit.InputType = (InputType)pm.Get(typeof(InputType), tic.inputTypeId);
                debit.Receipt = receipt;
                debit.Amount = tic.costs;
                // A debit carries the receipt's delivery date, which the timespan sums filter on.
                debit.Date = actualReceipt.DeliveryDate;
                pm.Save(debit);
                receipt.DebitsList.Add(debit);
                // The receipt is updated after each added debit, keeping its DebitsList in step
                // within the open transaction.
                pm.Update(receipt);
            }
            pm.CommitTransaction();
            return receipt;
        }

        [Fact]
        public void TheAnnualPlanAndADaysCreditsAreStoredAndAddUpInTheTimespanSums()
        {
            PersistenceManager pm = TestDatabase.Open();
            AccountingMasterDataManager accounting = pm.GetAccountingMasterDataManager();
            // AccountingOutputTypes: a name is stored once
            OutputType lunch = PersistenceCalculationTests.SaveNew(pm, new OutputType() { Name = "Buchhaltungstest Mittagessen", OutputClass = AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS });
            OutputType catering = PersistenceCalculationTests.SaveNew(pm, new OutputType() { Name = "Buchhaltungstest Catering", OutputClass = AccountingMasterDataManager.OUTPUT_PER_COSTS_CLASS });
            Assert.Equal(lunch.Id, accounting.GetOutputTypeByName("Buchhaltungstest Mittagessen").Id);

            // AccountingAnnualPlanning.SaveButton_Click, then read again as the statistics do
            foreach (int startMonth in new[] { 4, 1 })
            {
                // Both passes store the same plan values with different start months, 4 and then
                // 1. After each commit, Clear forces the re-read to come from the database.
                pm.BeginTransaction();
                Mandator mandator = (Mandator)pm.Get(typeof(Mandator), 1);
                mandator.StartMonthForStatistics = startMonth;
                pm.Update(mandator);
                OutputType perPortion = (OutputType)pm.Get(typeof(OutputType), lunch.Id);
                perPortion.PlannedNumberOfPortions = 1000;
                perPortion.CostsPerPortion = 3.5f;
                pm.Update(perPortion);
                OutputType perCosts = (OutputType)pm.Get(typeof(OutputType), catering.Id);
                perCosts.PlannedOtherCosts = 1200f;
                pm.Update(perCosts);
                pm.CommitTransaction();
                pm.Clear();
                Assert.Equal(startMonth, ((Mandator)pm.Get(typeof(Mandator), 1)).StartMonthForStatistics);
            }
            // Filtered by the name prefix, because the database holds other output types as well.
            // The assert expects lunch before catering.
            IList<OutputType> outputTypes = accounting.GetAllOutputTypes().Where(o => o.Name.StartsWith("Buchhaltungstest")).ToList();
            Assert.Equal(new[] { lunch.Id, catering.Id }, outputTypes.Select(o => o.Id));
            Assert.Equal((1000, 3.5f, 1200f), (outputTypes[0].PlannedNumberOfPortions, outputTypes[0].CostsPerPortion, outputTypes[1].PlannedOtherCosts));

            DateTime day = new DateTime(2036, 5, 10);
            SaveCredits(pm, day, (lunch, 30, 0f), (catering, 0, 10f));
            // Same day again: the existing credits are overwritten, count 30→40 and costs 10→25,5,
            // so nothing is added.
            SaveCredits(pm, day, (lunch, 40, 0f), (catering, 0, 25.5f));
            SaveCredits(pm, day.AddDays(1), (lunch, 2, 0f), (catering, 0, 0f));
            pm.Clear();

            Assert.Equal(2, accounting.GetCreditsByDay(day).Count);
            // 40 * 3,50 + 25,50 on the day; the next day adds 2 * 3,50
            Assert.Equal(165.5f, accounting.GetCalculatedCostsByTimespan(day, day, null), 3);
            // The whole month adds the next day: 165,5 + 2 * 3,50 = 172,5.
            Assert.Equal(172.5f, accounting.GetCalculatedCostsByTimespan(new DateTime(2036, 5, 1), new DateTime(2036, 5, 31), null), 3);
            // Restricted to catering, only its 25,50 of costs remain.
            Assert.Equal(25.5f, accounting.GetCalculatedCostsByTimespan(new DateTime(2036, 5, 1), new DateTime(2036, 5, 31), catering), 3);
            // Counts from both days, 40 + 2 = 42. Catering adds nothing, since SaveCredits sets
            // only costs for it.
            Assert.Equal(42, accounting.GetCummulatedOutputCountByTimespan(new DateTime(2036, 5, 1), new DateTime(2036, 5, 31), null));
            // From the 12th onward there are no credits, so the sum is 0.
            Assert.Equal(0, accounting.GetCummulatedOutputCountByTimespan(new DateTime(2036, 5, 12), new DateTime(2036, 5, 31), lunch));
        }

        [Fact]
        public void AReceiptIsSplitIntoCostTypesEditedSummedAndDeletedBeforeItsSupplier()
        {
            PersistenceManager pm = TestDatabase.Open();
            AccountingMasterDataManager accounting = pm.GetAccountingMasterDataManager();
            Supplier supplier = PersistenceCalculationTests.SaveNew(pm, new Supplier() { Name = "Buchhaltungstest Großhandel" });
            // Relies on the database holding at least two input types.
            InputType food = accounting.GetAllInputTypes().First();
            InputType drinks = accounting.GetAllInputTypes().ElementAt(1);
            DateTime day = new DateTime(2037, 2, 3);
            DateTime from = new DateTime(2037, 2, 1);
            DateTime until = new DateTime(2037, 2, 28);

            // Amount 119 with VAT 19, split as 60 + 40 = 100.
            Receipt receipt = SaveReceipt(pm, 0, day, supplier, 119f, 19f, (food.Id, 60f), (drinks.Id, 40f));
            pm.Clear();
            // Single holds because this is the only receipt in February 2037.
            Assert.Equal(2, accounting.GetReceiptsByTimespan(from, until).Single().DebitsList.Count);
            Assert.Equal((60f, 40f, 100f), (accounting.GetSumDebits(from, until, food), accounting.GetSumDebits(from, until, drinks), accounting.GetSumDebits(from, until, null)));
            // In both checks the receipt sum equals Amount minus VAT: 119 − 19 = 100, and after
            // the edit 238 − 38 = 200.
            Assert.Equal(100f, accounting.GetSumReceipts(from, until), 3);
            Assert.Single(accounting.GetAllDebitsByInputType(drinks, from, until));

            // edit: the debits are replaced by those of the form
            SaveReceipt(pm, receipt.Id, day, supplier, 238f, 38f, (food.Id, 200f));
            pm.Clear();
            Assert.Equal((200f, 0f), (accounting.GetSumDebits(from, until, food), accounting.GetSumDebits(from, until, drinks)));
            Assert.Equal(200f, accounting.GetSumReceipts(from, until), 3);

            // PropertiesSuppliers only checks articles: the receipt's foreign key refuses the delete
            pm.BeginTransaction();
            // The supplier has no articles, so the article check passes. The receipt still
            // references it, which makes the commit throw, and the rollback then discards the
            // delete.
            Supplier supp = (Supplier)pm.Get(typeof(Supplier), supplier.Id);
            Assert.Empty(pm.GetArticleMasterDataManager().GetAllArticles(supp));
            pm.Delete(supp);
            Assert.ThrowsAny<Exception>(() => pm.CommitTransaction());
            pm.RollbackTransaction();
            // the supplier is still there, and the next save does not replay the refused delete
            Assert.Equal("Buchhaltungstest Großhandel", ((Supplier)pm.Get(typeof(Supplier), supplier.Id)).Name);

            // AccountingDebits.DeleteButton_Click
            pm.BeginTransaction();
            // DeleteReceipt is given pm so that its deletes run inside this transaction.
            accounting.DeleteReceipt((Receipt)pm.Get(typeof(Receipt), receipt.Id), pm);
            pm.CommitTransaction();
            pm.Clear();
            Assert.Empty(accounting.GetReceiptsByTimespan(from, until));
            Assert.Equal(0f, accounting.GetSumDebits(from, until, null));
            Assert.Equal(0f, accounting.GetSumReceipts(from, until));

            pm.BeginTransaction();
            // With the receipt gone, the supplier delete commits.
            pm.Delete(pm.Get(typeof(Supplier), supplier.Id));
            pm.CommitTransaction();
            pm.Clear();
            Assert.Null(pm.GetArticleMasterDataManager().GetSupplierByName("Buchhaltungstest Großhandel"));
        }
    }
}
