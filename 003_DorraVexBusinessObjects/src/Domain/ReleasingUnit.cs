using System;

namespace DorraVexBusinessObjects.Domain
{
    /// <summary>
    /// The output unit of a dish calculation; CalculationFactor converts portions into packages.
    /// </summary>
    public class ReleasingUnit
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual String ShortName { get; set; }
        public virtual String ShortNameForCalculation { get; set; }
        public virtual Single CalculationFactor { get; set; }
    }
}
