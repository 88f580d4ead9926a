using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using NHibernate;
using NHibernate.Criterion;
using DorraVexBusinessObjects.Domain;

namespace DorraVexBusinessObjects.Persistence
{
    /// <summary>
    /// Queries and sums for output types, input types, credits, receipts and debits through the
    /// given session.
    /// </summary>
    public class AccountingMasterDataManager
    {
        private ISession _session;
        private PersistenceManager _pm;

        /// <summary>
        /// OutputType.OutputClass codes. A per-meal type is costed as count times CostsPerPortion;
        /// a per-costs type carries its amount in OutputCosts.
        /// </summary>
        public static int OUTPUT_PER_MEAL_CLASS = 1;
        public static int OUTPUT_PER_COSTS_CLASS = 2;

        public static int RECEIPT_IS_INVOICE = 1;
		public static int RECEIPT_IS_DELIVERY_NOTE = 2;
		public static int RECEIPT_IS_BOTH = 3;
        
        public AccountingMasterDataManager(ISession session, PersistenceManager pm)
        {
            this._session = session;
            this._pm = pm;
        }

        #region Costs-/Outputtype
        /// <summary>
        /// Gets the collection of all output types that exits in the operational data database.
        /// </summary>
        /// <returns>A Collection of Type 'OutputType'.</returns>
        public IList<OutputType> GetAllOutputTypes()
        {
            ICriteria c = this._session.CreateCriteria(typeof(OutputType));
            // Groups output types by class first, then by configured position, then by name.
            c.AddOrder(Order.Asc("OutputClass"));
            c.AddOrder(Order.Asc("OrderPosition"));
            c.AddOrder(Order.Asc("Name"));
            return c.List<OutputType>();
        }

        /// <summary>
        /// Gets a single output type that exits in the operational data database according to its name.
        /// </summary>
        /// <param name="name"> The name of the output type that shall be returned</param>
        /// <returns> OutputType that is stored in the operational data database an has the corresponding name.</returns>
        public OutputType GetOutputTypeByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(OutputType))
                                                        .Add(Restrictions.Eq("Name", name));
            return (OutputType)c.UniqueResult();
        }

        public ICollection<InputType> GetAllInputTypes()
        {
            ICriteria c = this._session.CreateCriteria(typeof(InputType));
            c.AddOrder(Order.Asc("OrderPosition"));
            c.AddOrder(Order.Asc("Name"));
            return c.List<InputType>();
        }

        /// <summary>
        /// Gets a single input type that exits in the operational data database according to its name.
        /// </summary>
        /// <param name="name"> The name of the input type that shall be returned</param>
        /// <returns> InputType that is stored in the operational data database an has the corresponding name.</returns>
        public InputType GetInputTypeByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(InputType))
                                                        .Add(Restrictions.Eq("Name", name));
            return (InputType)c.UniqueResult();
        }

        #endregion

        #region Account Credits
        public ICollection<Credit> GetCreditsByDay(DateTime day)
        {
            ICriteria c = _session.CreateCriteria(typeof(Credit));
            // Eq matches only credits whose stored Date equals day exactly, including the time
            // part.
            c.Add(Restrictions.Eq("Date", day));
            // Ordering by the OutputType association sorts by its key, not by the type's name.
            c.AddOrder(Order.Asc("OutputType"));
            return c.List<Credit>();
        }

        public float GetCalculatedCostsByTimespan(DateTime startDate, DateTime endDate, OutputType outputType)
        {
            ICriteria c = _session.CreateCriteria(typeof(Credit));
            // The inner join leaves out credits without an output type, so oa.OutputType in the
            // loop is never null.
            c.CreateAlias("OutputType", "o");
            // Both bounds are inclusive. A null outputType sums over all types.
            c.Add(Restrictions.Ge("Date", startDate));
            c.Add(Restrictions.Le("Date", endDate));
            if (outputType != null)
            {
                c.Add(Restrictions.Eq("OutputType", outputType));
            }
            IList<Credit> l = c.List<Credit>();
            float sum = 0.0f;
            foreach (Credit oa in l)
            {
                // A per-meal credit of 40 portions at 3.50 per portion adds 140. A per-costs
                // credit adds its OutputCosts, and credits of any other class add nothing.
                if (oa.OutputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS)
                {
                    sum = sum + ((float)(oa.OutputCount * oa.OutputType.CostsPerPortion));
                }
                else if (oa.OutputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_COSTS_CLASS)
                {
                    sum = sum + oa.OutputCosts;
                }
            }
            return sum;
        }
        // returns the output count summed up
        public int GetCummulatedOutputCountByTimespan(DateTime startDate, DateTime endDate, OutputType outputType)
        {
            ICriteria c = _session.CreateCriteria(typeof(Credit));
            c.CreateAlias("OutputType", "o");
            c.Add(Restrictions.Ge("Date", startDate));
            c.Add(Restrictions.Le("Date", endDate));
            if (outputType != null)
            {
                c.Add(Restrictions.Eq("OutputType", outputType));
            }
            IList<Credit> l = c.List<Credit>();
            int sum = 0;
            foreach (Credit oa in l)
            {
                // Only per-meal credits carry a count; per-costs credits are left out of the sum.
                if (oa.OutputType.OutputClass == AccountingMasterDataManager.OUTPUT_PER_MEAL_CLASS)
                {
                    sum = sum + oa.OutputCount;
                }
            }
            return sum;
        }
        #endregion

        #region Receipts and Debits (Financial Framework)

        public ICollection<Receipt> GetReceiptsByTimespan(DateTime startDate, DateTime endDate)
        {
            ICriteria c = _session.CreateCriteria(typeof(Receipt));
            // The timespan is matched on DeliveryDate, with both bounds inclusive.
            c.Add(Restrictions.Ge("DeliveryDate", startDate));
            c.Add(Restrictions.Le("DeliveryDate", endDate));
            c.AddOrder(Order.Asc("DeliveryDate"));
            return c.List<Receipt>();
        }

        

        public ICollection<Debit> GetAllDebitsByInputType(InputType inputType)
        {
            ICriteria c = _session.CreateCriteria(typeof(Debit));
            c.Add(Restrictions.Eq("InputType", inputType));
            return c.List<Debit>();
        }

        public ICollection<Debit> GetAllDebitsByInputType(InputType inputType, DateTime startDate, DateTime endDate)
        {
            ICriteria c = _session.CreateCriteria(typeof(Debit));
            c.Add(Restrictions.Eq("InputType", inputType));
            c.Add(Restrictions.Ge("Date", startDate));
            c.Add(Restrictions.Le("Date", endDate));
            return c.List<Debit>();
        }



        public float GetSumDebits(DateTime startDate, DateTime endDate, InputType inputType)
        {
            float sum = 0;
            ICriteria c = _session.CreateCriteria(typeof(Debit));
            // A null inputType sums debits of every input type.
            if (inputType != null)
            {
                c.Add(Restrictions.Eq("InputType", inputType));
            }
            c.Add(Restrictions.Ge("Date", startDate));
            c.Add(Restrictions.Le("Date", endDate));
            // gewünschte Projektion einstellen, hier Summe
            ProjectionList projlist = Projections.ProjectionList();
            projlist.Add(Projections.Sum("Amount"));
            c.SetProjection(projlist);
            // Kriterium-Liste holen und ersten Datensatz auswerten
            IList results = c.List();
            // SUM over no rows yields a single null row, so 0 is returned when no debit falls in
            // the span.
            if ((results.Count != 0) && (results[0] != null))
            {
                sum = (float)results[0];
            }
            return sum;
        }



        public float GetSumReceipts(DateTime startDate, DateTime endDate)
        {
            // Net receipt total is summed Amount minus summed VAT. For example, amounts 107 and
            // 214 with VAT 7 and 14 give 321 - 21 = 300.
            float sumAmount = 0;
            float sumTax = 0;
            ICriteria c = _session.CreateCriteria(typeof(Receipt));
            // timespan is restricted using the delivery date of a receipt
            c.Add(Restrictions.Ge("DeliveryDate", startDate));
            c.Add(Restrictions.Le("DeliveryDate", endDate));
            // gewünschte Projektion einstellen, hier Summe
            ProjectionList projlist = Projections.ProjectionList();
            projlist.Add(Projections.Sum("Amount"));
            c.SetProjection(projlist);
            // Kriterium-Liste holen und ersten Datensatz auswerten
            IList results = c.List();
            if (results.Count == 1 && results[0] != null)
            {
                sumAmount = (float)results[0];
            }

            // A fresh criteria is built because c already carries the Amount projection.
            ICriteria c2 = _session.CreateCriteria(typeof(Receipt));
            // timespan is restricted using the delivery date of a receipt
            c2.Add(Restrictions.Ge("DeliveryDate", startDate));
            c2.Add(Restrictions.Le("DeliveryDate", endDate));
            // gewünschte Projektion einstellen, hier Summe
            projlist = Projections.ProjectionList();
            projlist.Add(Projections.Sum("VAT"));
            c2.SetProjection(projlist);
            // Kriterium-Liste holen und ersten Datensatz auswerten
            results = c2.List();
            if (results.Count == 1 && results[0] != null)
            {
                sumTax = (float)results[0];
            }


            return sumAmount - sumTax;
        }

        /// <summary>
        /// Deletes through the passed pm, not the manager's own. Each debit is deleted before the
        /// receipt it belongs to, and the list is emptied so the receipt no longer holds deleted
        /// debits when it is deleted itself.
        /// </summary>
        public void DeleteReceipt(Receipt r, PersistenceManager pm)
        {
            foreach (Debit d in r.DebitsList)
            {
                pm.Delete(d);
            }
            r.DebitsList.Clear();
            pm.Delete(r);
        }
        #endregion

    }

}
