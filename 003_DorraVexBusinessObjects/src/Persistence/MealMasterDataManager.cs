/*
 * Runs NHibernate criteria and HQL queries over meal data (meal types, labels, templates,
 * categories, meals and their components) and deletes meals and components. Every query uses the
 * ISession handed in at construction, which PersistenceManager supplies together with itself. The
 * delete methods work through a PersistenceManager passed with each call. Only the int overload of
 * GetLastDateOfDishCalculationUse uses the stored one. Lookups by name or by day go through
 * UniqueResult, which returns null for no match and throws when several rows match.
 */
using System;

using System.Collections;
using System.Text.RegularExpressions;
using NHibernate;
using NHibernate.Criterion;

using DorraVexBusinessObjects.Domain;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Persistence
{
    public class MealMasterDataManager
    {
        /// <summary>
        /// This is captured once. If PersistenceManager's shared session is later replaced through
        /// SetSession, this object keeps the session it was built with.
        /// </summary>
        private ISession _session;
        private PersistenceManager _pm;

        public MealMasterDataManager(ISession session, PersistenceManager pm)
        {
            this._session = session;
            this._pm = pm;
        }

        public ICollection<MealType> GetAllMealTypes()
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealType));
            criteria.AddOrder(Order.Asc("OrderPosition"));

            return criteria.List<MealType>();
        }


        public ICollection<MealLabel> GetAllMealLabels()
        {
            // Passing null drops the type filter, so every label of every type is returned.
            return GetAllMealLabels(null);
        }


        public ICollection<MealLabel> GetAllMealLabels(MealType mealType)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealLabel));

            if (mealType != null)
            {
                criteria.Add(Restrictions.Eq("MealType", mealType));
            }

            // CreateAlias makes an inner join, so labels without a MealType are left out. Labels
            // are sorted by their type's position first and then by their own: every label of a
            // type at position 1 comes before any label of a type at position 2.
            criteria.CreateAlias("MealType", "t");
            criteria.AddOrder(Order.Asc("t.OrderPosition"));
            criteria.AddOrder(Order.Asc("OrderPosition"));

            return criteria.List<MealLabel>();
        }


        public ICollection<MealTemplate> GetAllMealTemplates()
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealTemplate));
            criteria.AddOrder(Order.Asc("Name"));

            return criteria.List<MealTemplate>();
        }



        /// <summary>
        /// This returns null when no row has the name and throws when more than one does.
        /// </summary>
        public MealType GetMealTypeByName(string name)
        {
            return (MealType)_session.CreateCriteria(typeof(MealType))
                .Add(Restrictions.Eq("Name", name))
                .UniqueResult<MealType>();
        }


        public MealLabel GetMealLabelByName(string name)
        {

            return (MealLabel)_session.CreateCriteria(typeof(MealLabel))
                .Add(Restrictions.Eq("Name", name))
                .UniqueResult<MealLabel>();
        }

        public MealTemplate GetMealTemplateByName(string name)
        {

            return (MealTemplate)_session.CreateCriteria(typeof(MealTemplate))
                .Add(Restrictions.Eq("Name", name))
                .UniqueResult<MealTemplate>();
        }

        /// <summary>
        /// Date is matched by exact equality, so a stored value with a time of day does not match a
        /// day argument at midnight.
        /// </summary>
        public Meal GetMealByDay(DateTime day, MealLabel mealLabel)
        {
            return (Meal)_session.CreateCriteria(typeof(Meal))
                .Add(Restrictions.Eq("MealLabel", mealLabel))
                .Add(Restrictions.Eq("Date", day))
                .UniqueResult<Meal>();
        }


        public ICollection<Meal> GetAllMeals(MealLabel mealLabel)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(Meal));
            criteria.Add(Restrictions.Eq("MealLabel", mealLabel));

            return criteria.List<Meal>();
        }


        /// <summary>
        /// Both bounds are inclusive. The join through MealLabel is added only when filtering by
        /// type, so with a null mealType the result also includes meals without a label.
        /// </summary>
        public ICollection<Meal> GetMealsByTimespan(DateTime startDay, DateTime endDay, MealType mealType)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(Meal));

            if (mealType != null)
            {
                criteria.CreateAlias("MealLabel", "l")
                    .Add(Restrictions.Eq("l.MealType", mealType));
            }


            criteria.Add(Restrictions.Ge("Date", startDay))
                .Add(Restrictions.Le("Date", endDay));

            return criteria.List<Meal>();
        }





        /// <summary>
        /// The inner joins drop any component that lacks a meal, label, dish calculation or dish
        /// category. Results are sorted by category name and, within one name, by calculation id.
        /// </summary>
        public ICollection<MealComponent> GetMealComponentsByDay(DateTime day, MealType mealType)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealComponent));
            criteria.CreateAlias("Meal", "meal")
                .CreateAlias("meal.MealLabel", "mealLabel")
                .CreateAlias("DishCalculation", "dishCalculation")
                .CreateAlias("dishCalculation.DishCategory", "dishCategory")
                .Add(Restrictions.Eq("mealLabel.MealType", mealType))
                .Add(Restrictions.Eq("meal.Date", day));
            criteria.AddOrder(Order.Asc("dishCategory.Name"));
            criteria.AddOrder(Order.Asc("dishCalculation.Id"));

            return criteria.List<MealComponent>();
        }

        /// <summary>
        /// The column name is spliced into the HQL text, so only identifier-shaped names pass the
        /// pattern. For example, "Count_2" passes, while null, "a.b" or "x y" throws
        /// ArgumentException.
        /// </summary>
        public int GetTotalSumOfPortionsByTimespan(string columnName, DateTime startDay, DateTime endDay, MealLabel mealLabel)
        {
            if (columnName == null || !Regex.IsMatch(columnName, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new ArgumentException("Invalid column name.", "columnName");
            }

            // The subquery keeps the lowest component id per meal with the label and inclusive
            // date range, so each meal is counted once. For a meal with components 7, 9 and 12,
            // only component 7's column value enters the sum.
            string hqlString = @"
                SELECT SUM(m1." + columnName + @") from MealComponent m1
                    where m1.Id IN(
                        SELECT MIN(m2.Id) from MealComponent m2, Meal meal 
                        where m2.Meal.Id = meal.Id 
                              and meal.MealLabel.Id = :mealLabel
                              and meal.Date >= :startDay
                              and meal.Date <= :endDay
                        GROUP BY m2.Meal.Id
                    )
            ";

            IQuery q = _session.CreateQuery(hqlString);
            // A null mealLabel throws NullReferenceException here, before any query runs.
            q.SetParameter<int>("mealLabel", mealLabel.Id);
            q.SetParameter<DateTime>("startDay", startDay);
            q.SetParameter<DateTime>("endDay", endDay);

            // The sum is read as Int64 and narrowed with an unchecked cast, so a total above int
            // range wraps around.
            return (int)q.UniqueResult<Int64>();
        }


        /// <summary>
        /// Works like the single-type overload but matches any of the given types. The list copy
        /// turns the generic ICollection into one that Restrictions.In accepts. A null mealTypes
        /// throws in the List constructor.
        /// </summary>
        public ICollection<MealComponent> GetMealComponentsByDay(DateTime day, ICollection<MealType> mealTypes)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealComponent));

            criteria.CreateAlias("Meal", "meal")
                .CreateAlias("meal.MealLabel", "mealLabel")
                .CreateAlias("DishCalculation", "dishCalculation")
                .CreateAlias("dishCalculation.DishCategory", "dishCategory")
                .Add(Restrictions.In("mealLabel.MealType", new List<MealType>(mealTypes)))
                .Add(Restrictions.Eq("meal.Date", day));
            criteria.AddOrder(Order.Asc("dishCategory.Name"));
            criteria.AddOrder(Order.Asc("dishCalculation.Id"));

            return criteria.List<MealComponent>();
        }



        /// <summary>
        /// Unlike the by-day queries, this needs no DishCategory, and a null mealType returns
        /// components of every type. The MealLabel alias is still an inner join, so components of
        /// meals without a label are dropped.
        /// </summary>
        public ICollection<MealComponent> GetMealComponentsByTimespan(DateTime startDate, DateTime endDate, MealType mealType)
        {

            ICriteria criteria = _session.CreateCriteria(typeof(MealComponent));

            criteria.CreateAlias("Meal", "meal")
                .CreateAlias("meal.MealLabel", "mealLabel")
                .CreateAlias("DishCalculation", "dishCalculation");
              
            if (mealType != null)
            {
                criteria.Add(Restrictions.Eq("mealLabel.MealType", mealType));
            }

          
            criteria.Add(Restrictions.Ge("meal.Date", startDate))
                .Add(Restrictions.Le("meal.Date", endDate));
            criteria.AddOrder(Order.Asc("dishCalculation.Id"));

            return criteria.List<MealComponent>();
        }



        /// <summary>
        /// Returns every component that uses the calculation, across all meals and dates, in no set
        /// order.
        /// </summary>
        public ICollection<MealComponent> GetAllMealComponents(DishCalculation dishCalculation)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealComponent));
            criteria.Add(Restrictions.Eq("DishCalculation", dishCalculation));

            return criteria.List<MealComponent>();
        }


        /// <summary>
        /// Matching ignores case. Strings longer than 3 characters match anywhere in the name, and
        /// shorter ones only at its start. For example, "sup" finds "Supper" but not "Soup Day",
        /// while "soup" finds both "Soup" and "Tomato Soup". A null string returns every template.
        /// </summary>
        public ICollection<MealTemplate> SearchAllMealTemplates(string searchString)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealTemplate));

            if (searchString != null)
            {
                if (searchString.Length > 3)
                {
                    criteria.Add(Restrictions.InsensitiveLike("Name", "%" + searchString + "%"));
                }
				else
				{
                    criteria.Add(Restrictions.InsensitiveLike("Name", searchString + "%"));
				}
            }

            criteria.AddOrder(Order.Asc("Name"));

            return criteria.List<MealTemplate>();
        }


        /// <summary>
        /// Components are deleted and flushed first, so no component row still points at the meal
        /// when its own delete runs. The meal delete itself is left unflushed for the caller's
        /// transaction.
        /// </summary>
        public void DeleteMeal(Meal meal, PersistenceManager pm)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealComponent));
            criteria.Add(Restrictions.Eq("Meal", meal));

            foreach (MealComponent mealComp in criteria.List<MealComponent>())
            {
                pm.Delete(mealComp);
            }

            pm.Flush();
            pm.Delete(meal);
        }

		/// <summary>
		/// The count is taken before the delete. If the loaded list holds exactly one entry, it is
		/// taken to be this component, and the meal is deleted after that delete is flushed. The
		/// count comes from the in-memory list, not from a query, and a null list throws.
		/// </summary>
		public void DeleteMealComponentAndMealIfEmpty(MealComponent mealComponent, PersistenceManager pm)
		{
            bool isMealEmpty = false;

			Meal meal = mealComponent.Meal;
			
			if (meal.MealComponentsList.Count == 1)
			{
				isMealEmpty = true;
			}

			pm.Delete(mealComponent);
			pm.Flush();

			if (isMealEmpty)
			{
				pm.Delete(meal);
			}
		}



        /// <summary>
        /// Get the last date before relativeDate on which the given dishCalculation was used
        /// </summary>
        public DateTime GetLastDateOfDishCalculationUse(DateTime relativeDate, DishCalculation dishCalculation, MealType mealType)
        {
            // This starts at MinValue but is always overwritten by the projection result below.
            DateTime retVal = DateTime.MinValue;


            ICriteria criteria = _session.CreateCriteria(typeof(MealComponent));

            criteria.CreateAlias("Meal", "meal")
                    .CreateAlias("meal.MealLabel", "mealLabel");

            if (mealType != null) {
                criteria.Add(Restrictions.Eq("mealLabel.MealType", mealType));
            }

            criteria.Add(Restrictions.Eq("DishCalculation", dishCalculation));
            criteria.Add(Restrictions.Lt("meal.Date", relativeDate));

            // Takes the newest meal date strictly before relativeDate. For example, if the
            // calculation was used on the 3rd and the 10th and relativeDate is the 10th, the
            // result is the 3rd.
            criteria.SetProjection(new IProjection[] { Projections.Max("meal.Date") });

            retVal = criteria.UniqueResult<DateTime>();

            return retVal;
        }



        /// <summary>
        /// Overloaded version that accepts an int (meal type id)
        /// </summary>
        public DateTime GetLastDateOfDishCalculationUse(DateTime relativeDate, DishCalculation dishCalculation, int mealTypeId)
        {
            // An id with no row, or a missing session, gives null here. A null type drops the type
            // filter in the overload called next.
            MealType mealType = (MealType)_pm.Get(typeof(MealType), mealTypeId);
            return GetLastDateOfDishCalculationUse(relativeDate, dishCalculation, mealType);
        }


        /// <summary>
        /// A null calculation returns an empty list without querying. Otherwise the joined list
        /// elements are matched on Id against dishCalculation.Id.
        /// </summary>
        public ICollection<MealTemplate> GetMealTemplatesByDishCalculation(DishCalculation dishCalculation)
        {
            ICollection<MealTemplate> mealTempList = new List<MealTemplate>();

            if (dishCalculation != null)
            {
                ICriteria criteria = _session.CreateCriteria(typeof(MealTemplate))
                    .CreateCriteria("MealTemplateComponentsList", "mtcl")
                    .Add(Restrictions.Eq("mtcl.Id", dishCalculation.Id));
                criteria.AddOrder(Order.Asc("Name"));

                mealTempList = criteria.List<MealTemplate>();
            }
          
            return mealTempList;
        }


        public ICollection<MealTypeCategory> GetAllMealTypeCategories()
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealTypeCategory));
            criteria.AddOrder(Order.Asc("Name"));

            return criteria.List<MealTypeCategory>();
        }

        /// <summary>
        /// A null category returns all types. Name breaks ties between equal positions.
        /// </summary>
        public ICollection<MealType> GetAllMealTypes(MealTypeCategory mealTypeCategory)
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealType));

            if (mealTypeCategory != null)
            {
                criteria.Add(Restrictions.Eq("MealTypeCategory", mealTypeCategory));
            }

            criteria.AddOrder(Order.Asc("OrderPosition"));
            criteria.AddOrder(Order.Asc("Name"));

            return criteria.List<MealType>();
        }

        public ICollection<MealCategory> GetAllMealCategories()
        {
            ICriteria criteria = _session.CreateCriteria(typeof(MealCategory));
            criteria.AddOrder(Order.Asc("Name"));

            return criteria.List<MealCategory>();
        }

        public MealCategory GetMealCategoryByName(string name)
        {

            return (MealCategory)_session.CreateCriteria(typeof(MealCategory))
                .Add(Restrictions.Eq("Name", name))
                .UniqueResult<MealCategory>();
        }

        public MealTypeCategory GetMealTypeCategoryByName(string name)
        {

            return (MealTypeCategory)_session.CreateCriteria(typeof(MealTypeCategory))
                .Add(Restrictions.Eq("Name", name))
                .UniqueResult<MealTypeCategory>();
        }
    }
}
