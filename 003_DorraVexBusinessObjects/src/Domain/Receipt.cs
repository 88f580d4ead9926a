/*
 * Represents a supplier's document delivered on a date, with its number, amount and VAT, and the
 * Debit entries that point back to it through Debit.Receipt.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class Receipt
    {
        public virtual int Id { get; set; }
        public virtual DateTime DeliveryDate { get; set; }
        public virtual int ReceiptType { get; set; }
        public virtual Supplier Supplier { get; set; }
        public virtual String DocumentNumber { get; set; }
        public virtual Single Amount { get; set; }
        public virtual Single VAT { get; set; }
        public virtual ICollection<Debit> DebitsList { get; set; }
    }
}
