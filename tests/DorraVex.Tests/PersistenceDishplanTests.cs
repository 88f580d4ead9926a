/*
 * Exercises meal plan persistence against the test database by replaying the plan screen's save
 * and week delete, then reading back through the meal manager's queries. Each helper runs its
 * writes in one transaction. It calls pm.Clear afterwards, or the test does, so later reads come
 * from the database and not from cached objects. Dishes and meal types are created through the
 * PersistenceCalculationTests helpers with names unique to each test. Each test removes its dishes
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVexBusinessObjects.Domain;
using DorraVexBusinessObjects.Persistence;
using Xunit;

namespace DorraVex.Tests
{
    /// <summary>
    /// Speiseplan: a week saved, read by the plan, production, purchase and statistics screens, saved again and deleted;
    /// the repetition rule.
    /// </summary>
    public class PersistenceDishplanTests
    {
        /// <summary>
        /// Creates a meal type valid on all seven weekdays, with two labels of four components each
        /// that both count toward the total meal sum; label names are the given name plus " 1" and
        /// " 2".
        /// </summary>
        private static MealType SaveMealTypeWithLabels(PersistenceManager pm, string name, out MealLabel first, out MealLabel second)
        {
            MealType mealType = PersistenceCalculationTests.SaveNew(pm, new MealType() { Name = name, OrderPosition = 9, WeekDaysCode = "MoTuWeThFrSaSu" });
            first = PersistenceCalculationTests.SaveNew(pm, new MealLabel() { Name = name + " 1", MealType = mealType, MealComponentsCount = 4, OrderPosition = 1, IsActiveForTotalMealSum = 1 });
            second = PersistenceCalculationTests.SaveNew(pm, new MealLabel() { Name = name + " 2", MealType = mealType, MealComponentsCount = 4, OrderPosition = 2, IsActiveForTotalMealSum = 1 });
            return mealType;
        }

        // TabItemDishplanMain.SaveDisplanAction for the given slots of the grid
        private static void SaveDishplan(PersistenceManager pm, params (DateTime day, MealLabel label, (DishCalculation dish, int count1, int count2)[] components)[] slots)
        {
            // All slots share one transaction, so the whole plan is committed together or not at
            // all.
            pm.BeginTransaction();
            foreach ((DateTime day, MealLabel label, (DishCalculation dish, int count1, int count2)[] components) slot in slots)
            {
                // The label is reloaded by id in the current session, because the one passed in
                // may come from a session that has since been cleared.
                MealLabel mealLabel = (MealLabel)pm.Get(typeof(MealLabel), slot.label.Id);
                bool mealExists = false;
                // A meal already stored for this day and label is reused rather than duplicated.
                Meal newMeal = pm.GetMealMasterDataManager().GetMealByDay(slot.day, mealLabel);
                if (newMeal == null)
                {
                    newMeal = new Meal();
                }
                else
                {
                    mealExists = true;
                    if (newMeal.MealComponentsList != null && newMeal.MealComponentsList.Count > 0)
                    {
                        foreach (MealComponent oldMc in newMeal.MealComponentsList)
                        {
                            // The old components are deleted and flushed one at a time before the
                            // meal's list is replaced.
                            pm.Delete(oldMc);
                            pm.Flush();
                        }
                    }
                }
                newMeal.Date = slot.day;
                newMeal.MealLabel = mealLabel;
                newMeal.MealCustomName = null;
                newMeal.SalesPricePG1PortionSize1 = 4.5f;
                // The list is replaced with an empty one, so only the slot's components stay
                // attached to the meal.
                newMeal.MealComponentsList = new List<MealComponent>();
                // A slot without components never saves the meal; for a new meal that means
                // nothing is written at all.
                if (slot.components.Length > 0)
                {
                    // The meal is saved and flushed first so it exists in the database before the
                    // components that point to it are saved.
                    pm.SaveOrUpdate(newMeal);
                    pm.Flush();
                    foreach ((DishCalculation dish, int count1, int count2) mc in slot.components)
                    {
                        MealComponent component = new MealComponent();
                        component.Meal = newMeal;
                        component.PortionSize1Count = mc.count1;
                        component.PortionSize2Count = mc.count2;
                        component.DishCalculation = (DishCalculation)pm.Get(typeof(DishCalculation), mc.dish.Id);
                        pm.Save(component);
                        newMeal.MealComponentsList.Add(component);
                    }
                    // The meal is updated once more so that it is stored with its filled component
                    // list.
                    pm.Update(newMeal);
                }
                else if (mealExists)
                {
                    // An emptied slot removes the meal that was stored for it.
                    pm.GetMealMasterDataManager().DeleteMeal(newMeal, pm);
                }
            }
            pm.CommitTransaction();
            // Clearing the session makes the following assertions read what was committed.
            pm.Clear();
        }

        // TabItemDishplanMain.DeleteDishplanByBackgroundWorker_DoWork
        private static void DeleteWeek(PersistenceManager pm, DateTime monday, MealType mealType)
        {
            // Meals are read for the span from Monday to six days later, limited to the given meal
            // type; the read happens before the transaction starts.
            ICollection<Meal> meals = pm.GetMealMasterDataManager().GetMealsByTimespan(monday, monday.AddDays(6), mealType);
            pm.BeginTransaction();
            for (int i = 0; i < meals.Count; i++)
            {
                Meal m = meals.ElementAt(i);
                for (int j = 0; j < m.MealComponentsList.Count; j++)
                {
                    // Each meal's components are deleted and flushed before the meal itself.
                    pm.Delete(m.MealComponentsList.ElementAt(j));
                    pm.Flush();
                }
                pm.Delete(m);
                pm.Flush();
            }
            pm.CommitTransaction();
        }

        [Fact]
        public void AWeekIsSavedReadBackSavedAgainAndDeleted()
        {
            PersistenceManager pm = TestDatabase.Open();
            MealMasterDataManager meals = pm.GetMealMasterDataManager();
            // Dishes are put in category 1, which the test database is expected to contain.
            MealType mealType = SaveMealTypeWithLabels(pm, "Speiseplantest", out MealLabel menu1, out MealLabel menu2);
            DishCategory category = (DishCategory)pm.Get(typeof(DishCategory), 1);
            DishCalculation soup = PersistenceCalculationTests.SaveNewDish(pm, "Speiseplantest Suppe", category);
            DishCalculation roast = PersistenceCalculationTests.SaveNewDish(pm, "Speiseplantest Braten", category);
            // The chosen day is a Monday, so the week runs from it to AddDays(6).
            DateTime monday = new DateTime(2034, 1, 2);
            DateTime tuesday = monday.AddDays(1);

            // Tuesday's second menu is left empty, so only three meals are created.
            SaveDishplan(pm,
                (monday, menu1, new[] { (soup, 10, 5), (roast, 10, 5) }),
                (monday, menu2, new[] { (soup, 3, 1) }),
                (tuesday, menu1, new[] { (roast, 7, 0) }),
                (tuesday, menu2, new (DishCalculation, int, int)[0]));

            // Three meals for the week: both Monday menus and Tuesday's first menu.
            Assert.Equal(3, meals.GetMealsByTimespan(monday, monday.AddDays(6), mealType).Count);
            // production: the components of a day, those of one dish next to each other
            Assert.Equal(new[] { soup.Id, soup.Id, roast.Id }, meals.GetMealComponentsByDay(monday, new List<MealType>() { mealType }).Select(c => c.DishCalculation.Id));
            // Monday has three components: soup and roast on the first menu, soup on the second.
            Assert.Equal(3, meals.GetMealComponentsByDay(monday, mealType).Count);
            // purchase: every component of the period
            Assert.Equal(4, meals.GetMealComponentsByTimespan(monday, monday.AddDays(6), mealType).Count);
            // statistics: the portions of a label, counted by the first component of each meal
            Assert.Equal(17, meals.GetTotalSumOfPortionsByTimespan("PortionSize1Count", monday, monday.AddDays(6), menu1));
            // A week with no meals sums to 0.
            Assert.Equal(0, meals.GetTotalSumOfPortionsByTimespan("PortionSize1Count", monday.AddDays(7), monday.AddDays(13), menu1));

            // saved again: Monday's first menu gets other dishes, the second is emptied
            SaveDishplan(pm,
                (monday, menu1, new[] { (roast, 20, 0) }),
                (monday, menu2, new (DishCalculation, int, int)[0]),
                (tuesday, menu1, new[] { (roast, 7, 0) }));

            // The emptied second menu had its meal deleted, not just its components.
            Assert.Null(meals.GetMealByDay(monday, menu2));
            Meal meal = meals.GetMealByDay(monday, menu1);
            // The old soup and roast components are gone; only the new roast with 20 portions
            // remains.
            Assert.Equal(new[] { (roast.Id, 20) }, meal.MealComponentsList.Select(c => (c.DishCalculation.Id, c.PortionSize1Count)));
            // 27 is Monday's new 20 plus Tuesday's unchanged 7.
            Assert.Equal(27, meals.GetTotalSumOfPortionsByTimespan("PortionSize1Count", monday, monday.AddDays(6), menu1));

            DeleteWeek(pm, monday, mealType);
            pm.Clear();
            Assert.Empty(meals.GetMealsByTimespan(monday, monday.AddDays(6), mealType));
            // No meal component refers to the roast any more, so it can be deleted next.
            Assert.Empty(meals.GetAllMealComponents(roast));
            Assert.True(PersistenceCalculationTests.DeleteDish(pm, soup.Id));
            Assert.True(PersistenceCalculationTests.DeleteDish(pm, roast.Id));
        }

        [Fact]
        public void TheRepetitionRuleFindsTheLastEarlierUseOfADishForItsMealType()
        {
            PersistenceManager pm = TestDatabase.Open();
            MealMasterDataManager meals = pm.GetMealMasterDataManager();
            MealType mealType = SaveMealTypeWithLabels(pm, "Wiederholungstest", out MealLabel menu1, out MealLabel menu2);
            // A second meal type whose label serves as the evening use that the first type's query
            // must ignore.
            MealType otherMealType = SaveMealTypeWithLabels(pm, "Wiederholungstest Abend", out MealLabel evening, out MealLabel _);
            DishCalculation stew = PersistenceCalculationTests.SaveNewDish(pm, "Wiederholungstest Eintopf", (DishCategory)pm.Get(typeof(DishCategory), 1));

            // TabItemCalculationDishRepetitionRules.SaveButton_Click
            pm.BeginTransaction();
            // The dish is reloaded inside the transaction before its rule fields are changed.
            DishCalculation dishCalculation = (DishCalculation)pm.Get(typeof(DishCalculation), stew.Id);
            dishCalculation.RepetitionRuleIsActive = 1;
            dishCalculation.RepetitionRuleWeekCount = 3;
            pm.Update(dishCalculation);
            pm.CommitTransaction();
            pm.Clear();
            dishCalculation = (DishCalculation)pm.Get(typeof(DishCalculation), stew.Id);
            // After clearing the session, a fresh read shows that the rule was stored.
            Assert.Equal((1, 3), (dishCalculation.RepetitionRuleIsActive, dishCalculation.RepetitionRuleWeekCount));

            DateTime day = new DateTime(2035, 6, 4);
            SaveDishplan(pm,
                (day.AddDays(-21), menu1, new[] { (stew, 1, 0) }),
                (day.AddDays(-7), menu2, new[] { (stew, 1, 0) }),
                (day.AddDays(-1), evening, new[] { (stew, 1, 0) }),
                (day, menu1, new[] { (stew, 1, 0) }));

            // From the chosen day, the latest earlier use within this meal type is seven days
            // before, on the second menu. The evening use one day before belongs to the other meal
            // type, and the use on the day itself is not counted.
            Assert.Equal(day.AddDays(-7), meals.GetLastDateOfDishCalculationUse(day, dishCalculation, mealType));
            // The overload taking the meal type id, started at the seven-day-earlier use, skips
            // that use and finds the one 21 days before.
            Assert.Equal(day.AddDays(-21), meals.GetLastDateOfDishCalculationUse(day.AddDays(-7), dishCalculation, mealType.Id));
            // For the other meal type, only the evening use one day before counts.
            Assert.Equal(day.AddDays(-1), meals.GetLastDateOfDishCalculationUse(day, dishCalculation, otherMealType));
            // With no earlier use, the result is DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, meals.GetLastDateOfDishCalculationUse(day.AddDays(-21), dishCalculation, mealType));

            Assert.True(PersistenceCalculationTests.DeleteDish(pm, stew.Id));
        }
    }
}
