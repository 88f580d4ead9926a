/*
 * Holds one dated debit of an amount against an InputType, tied to the Receipt it was booked on.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    public class Debit
    {
        public virtual int Id { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual Receipt Receipt { get; set; }
        public virtual InputType InputType { get; set; }
        public virtual Single Amount { get; set; }
    }
}
