/*
 * Describes a meal slot within a MealType and a MealCategory, with its ordering and its default
 * portion counts and sales prices for each portion size.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    public class MealLabel
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual MealType MealType { get; set; }
        public virtual MealCategory MealCategory { get; set; }
        public virtual int MealComponentsCount { get; set; }
        public virtual int OrderPosition { get; set; }
        public virtual int DefaultCountPortionSize1 { get; set; }
        public virtual int DefaultCountPortionSize2 { get; set; }
        /// <summary>
        /// These default sales prices mirror the four SalesPrice properties on Meal, one for each
        /// pairing of PG1 or PG2 with a portion size.
        /// </summary>
        public virtual Single DefaultSalesPricePG1PortionSize1 { get; set; }
        public virtual Single DefaultSalesPricePG1PortionSize2 { get; set; }
        public virtual Single DefaultSalesPricePG2PortionSize1 { get; set; }
        public virtual Single DefaultSalesPricePG2PortionSize2 { get; set; }
        public virtual int IsActiveForTotalMealSum { get; set; }
    }
}
