using System.Collections.Generic;
using DorraVexBusinessObjects.Domain;
using Xunit;

namespace DorraVex.Tests
{
    public class DishCalculationTests
    {
        private static DishCalculationArticle Line(Unit unit, float price, float kcal, float dynamicFactor, float quantity1, float quantity2)
        {
            Article article = new Article() { Unit = unit, Price = price, Kcal = kcal, DynamicCalculationFactor = dynamicFactor, CriticalSubstancesList = new List<CriticalSubstance>() };
            return new DishCalculationArticle() { Article = article, ReleaseUnitQuantity1 = quantity1, ReleaseUnitQuantity2 = quantity2 };
        }

        [Fact]
        public void PricesAndKcalPerPortionFollowTheUnitType()
        {
            // CalculationFactor 1000 turns grams into the kilogram the price refers to: 500 / 1000
            // * 2.00 = 1.00.
            Unit gram = new Unit() { UnitType = Unit.STATIC_UNIT_TYPE, CalculationFactor = 1000 };
            Unit piece = new Unit() { UnitType = Unit.DYNAMIC_UNIT_TYPE, CalculationFactor = 1 };
            DishCalculation dish = new DishCalculation() { PortionCount = 4 };
            dish.DishCalculationArticlesList = new List<DishCalculationArticle>()
            {
                // static: 500 g at 2.00 per kg = 1.00; 120 kcal per 100 g
                Line(gram, 2.0f, 120f, 0f, 500f, 1000f),
                // dynamic: 2 pieces at 0.50 = 1.00; a piece weighs 50 g at 200 kcal per 100 g
                Line(piece, 0.5f, 200f, 50f, 2f, 4f)
            };

            // Size 1 sums the ReleaseUnitQuantity1 lines, 1.00 + 1.00, over 4 portions.
            Assert.Equal(0.5f, dish.GetPortionSize1Price(), 4);
            // Size 2 uses ReleaseUnitQuantity2: 1000 g gives 2.00 and 4 pieces give 2.00, so 4.00
            // / 4.
            Assert.Equal(1.0f, dish.GetPortionSize2Price(), 4);
            // (500 * 120 / 100 + 2 * 200 * 0.5) / 4 = (600 + 200) / 4
            Assert.Equal(200f, dish.GetKCalSize1(), 3);
        }
    }
}
