/*
 * Joins one Article to a DishCalculation, carrying the quantities DishCalculation uses for portion
 * size 1 and portion size 2.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    public class DishCalculationArticle
    {
        public virtual int Id { get; set; }
        public virtual Article Article { get; set; }
        public virtual Single ReleaseUnitQuantity1 { get; set; }
        public virtual Single ReleaseUnitQuantity2 { get; set; }
        public virtual DishCalculation DishCalculation { get; set; }
    }
}
