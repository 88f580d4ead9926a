/*
 * Links one Meal to one DishCalculation with portion counts for each size, which Meal's sums do
 * not use.
 */
namespace DorraVexBusinessObjects.Domain
{
    public class MealComponent
    {
        public virtual int Id { get; set; }
        public virtual Meal Meal { get; set; }
        public virtual DishCalculation DishCalculation { get; set; }
        public virtual int PortionSize1Count { get; set; }
        public virtual int PortionSize2Count { get; set; }
    }
}
