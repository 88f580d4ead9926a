/*
 * Computes per-portion figures for a recipe from its DishCalculationArticle rows: cost, kcal,
 * carbohydrate, protein and fat for each of two portion sizes, plus the set of critical substances
 * of its articles. Every Get...Size1 method reads ReleaseUnitQuantity1 of each row, and its Size2
 * twin reads ReleaseUnitQuantity2; otherwise each pair is identical. Each method sums over all
 * rows, branching on whether the article's unit has UnitType DYNAMIC_UNIT_TYPE, and divides the
 * total by PortionCount. Meal adds these per-portion results across its components.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class DishCalculation
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual String GastroName { get; set; }
        public virtual DishCategory DishCategory { get; set; }
        public virtual ReleasingUnit ReleasingUnit { get; set; }
        public virtual Single PortionSize1 { get; set; }
        public virtual Single PortionSize2 { get; set; }
        /// <summary>
        /// Each row links one Article with its quantities per portion size; every calculation
        /// method enumerates this collection without a null check.
        /// </summary>
        public virtual ICollection<DishCalculationArticle> DishCalculationArticlesList { get; set; }
        public virtual String PreparationText { get; set; }
        public virtual String RegenerationText { get; set; }
        /// <summary>
        /// Divisor for every price and nutrient total; because the arithmetic is Single, zero gives
        /// infinity or NaN instead of an exception.
        /// </summary>
        public virtual int PortionCount { get; set; }

        #region Neu in Version 3.5:
        public virtual int RepetitionRuleWeekCount { get; set; }
        public virtual int RepetitionRuleIsActive { get; set; }
        #endregion

        /// <summary>
        /// Returns GastroName when it has text, otherwise Name, which may itself be null or empty.
        /// </summary>
        public virtual string GetPrintName()
        {
            if (GastroName == null || GastroName.Length == 0)
                return Name;
            else
                return GastroName;
        }

        /// <summary>
        /// Walks every article of every row, so DishCalculationArticlesList and each
        /// Article.CriticalSubstancesList must be non-null.
        /// </summary>
        public virtual List<CriticalSubstance> GetCriticalSubstancesList()
        {
            List<CriticalSubstance> result = new List<CriticalSubstance>();
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
                foreach (CriticalSubstance substance in junction.Article.CriticalSubstancesList)
                    if (!result.Contains(substance))
                        result.Add(substance);
            return result;
        }

        /// <summary>
        /// Cost of one portion of size 1: each row adds its quantity times Article.Price, then the
        /// sum is split over PortionCount. An empty list gives 0 when PortionCount is nonzero.
        /// </summary>
        public virtual Single GetPortionSize1Price()
        {
            Single result = 0;
            foreach(DishCalculationArticle junction in DishCalculationArticlesList)
            {
                // Any UnitType other than DYNAMIC_UNIT_TYPE, STATIC_UNIT_TYPE included, divides by
                // the unit's CalculationFactor. Example: quantity 250, price 4 and factor 1000 add
                // 250 * 4 / 1000 = 1; with PortionCount 10 that row contributes 0.1 per portion. A
                // factor of 0 yields infinity.
                if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                    result += junction.ReleaseUnitQuantity1 * junction.Article.Price;
                else
                    result += (junction.ReleaseUnitQuantity1 * junction.Article.Price) / junction.Article.Unit.CalculationFactor;
            }
            result = result / this.PortionCount;
            return result;
        }

        /// <summary>
        /// Same computation as GetPortionSize1Price, using ReleaseUnitQuantity2.
        /// </summary>
        public virtual Single GetPortionSize2Price()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
                if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                    result += junction.ReleaseUnitQuantity2 * junction.Article.Price;
                else
                    result += (junction.ReleaseUnitQuantity2 * junction.Article.Price) / junction.Article.Unit.CalculationFactor;
            }
            result = result / this.PortionCount;
            return result;
        }

        /// <summary>
        /// Kcal per portion of size 1. Unlike the price, the non-dynamic path ignores
        /// CalculationFactor and always divides by 100, so quantity 200 with Kcal 150 adds 200 *
        /// 150 / 100 = 300 before the division by PortionCount.
        /// </summary>
        public virtual Single GetKCalSize1()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
                if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    // The dynamic path scales by the article's DynamicCalculationFactor over 100;
                    // a factor of 100 makes the row quantity times Kcal.
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity1 * junction.Article.Kcal * dynamicCalculationFactor;
                }
                else
                    result += junction.ReleaseUnitQuantity1 * junction.Article.Kcal / 100;
            }
            result = result / this.PortionCount;
            return result;
        }

        /// <summary>
        /// Same as GetKCalSize1 with ReleaseUnitQuantity2.
        /// </summary>
        public virtual Single GetKCalSize2()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
                if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity2 * junction.Article.Kcal * dynamicCalculationFactor;
                }
                else
                    result += junction.ReleaseUnitQuantity2 * junction.Article.Kcal / 100;
            }
            result = result / this.PortionCount;
            return result;
        }

        /// <summary>
        /// Carbohydrate per portion, built like GetKCalSize1 but from Article.NutrientCarbonHyrate;
        /// the size 2 variant below reads ReleaseUnitQuantity2 instead.
        /// </summary>
        public virtual Single GetCarbonHydrateSize1()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
                 if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity1 * junction.Article.NutrientCarbonHyrate * dynamicCalculationFactor;
                }
                else
                    result += junction.ReleaseUnitQuantity1 * junction.Article.NutrientCarbonHyrate/ 100;
            }
            result = result / this.PortionCount;
            return result;
        }

        public virtual Single GetCarbonHydrateSize2()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
                 if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity2 * junction.Article.NutrientCarbonHyrate * dynamicCalculationFactor;
                }
                else
                result += junction.ReleaseUnitQuantity2 * junction.Article.NutrientCarbonHyrate / 100;
            }
            result = result / this.PortionCount;
            return result;
        }

        /// <summary>
        /// Protein per portion, built like GetKCalSize1 from Article.NutrientProtein;
        /// GetProteinSize2 differs only in the quantity read.
        /// </summary>
        public virtual Single GetProteinSize1()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
                 if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity1 * junction.Article.NutrientProtein * dynamicCalculationFactor;
                }
                 else
                result += junction.ReleaseUnitQuantity1 * junction.Article.NutrientProtein / 100;
            }
            result = result / this.PortionCount;
            return result;
        }

        public virtual Single GetProteinSize2()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
               if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity2 * junction.Article.NutrientProtein * dynamicCalculationFactor;
                }
                 else
                result += junction.ReleaseUnitQuantity2 * junction.Article.NutrientProtein / 100;
            }
            result = result / this.PortionCount;
            return result;
        }

        /// <summary>
        /// Fat per portion, built like GetKCalSize1 from Article.NutrientFat; GetFatSize2 differs
        /// only in the quantity read.
        /// </summary>
        public virtual Single GetFatSize1()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
               if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity1 * junction.Article.NutrientFat * dynamicCalculationFactor;
                }
                else
                result += junction.ReleaseUnitQuantity1 * junction.Article.NutrientFat / 100;
            }
            result = result / this.PortionCount;
            return result;
        }

        public virtual Single GetFatSize2()
        {
            Single result = 0;
            foreach (DishCalculationArticle junction in DishCalculationArticlesList)
            {
                if (junction.Article.Unit.UnitType == Unit.DYNAMIC_UNIT_TYPE)
                {
                    Single dynamicCalculationFactor = junction.Article.DynamicCalculationFactor / 100;
                    result += junction.ReleaseUnitQuantity2 * junction.Article.NutrientFat * dynamicCalculationFactor;
                }
                else
                    result += junction.ReleaseUnitQuantity2 * junction.Article.NutrientFat / 100;
            }
            result = result / this.PortionCount;
            return result;
        }

    }
}
