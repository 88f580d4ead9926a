/*
 * Describes a measuring unit whose UnitType and CalculationFactor steer DishCalculation's cost
 * arithmetic.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class Unit
    {
        /// <summary>
        /// DishCalculation tests only for DYNAMIC_UNIT_TYPE; every other value, STATIC_UNIT_TYPE
        /// included, divides the price by CalculationFactor.
        /// </summary>
        public static int STATIC_UNIT_TYPE = 0;
        public static int DYNAMIC_UNIT_TYPE = 1;
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual String ShortName { get; set; }
        public virtual String ShortNameForCalculation { get; set; }

        public virtual Single CalculationFactor { get; set; }

        public virtual ICollection<Article> ArticlesList { get; set; }

        public virtual int UnitType { get; set; }
    }
}
