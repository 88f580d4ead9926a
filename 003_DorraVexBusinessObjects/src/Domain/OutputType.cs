/*
 * Describes a kind of output with its cost per portion, planned portion count and planned other
 * costs, and is referenced by Credit entries.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    public class OutputType
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual int OutputClass { get; set; }
        public virtual Single CostsPerPortion { get; set; }
        public virtual int PlannedNumberOfPortions { get; set; }
        public virtual Single PlannedOtherCosts { get; set; }
        public virtual int OrderPosition { get; set; }


    }
}
