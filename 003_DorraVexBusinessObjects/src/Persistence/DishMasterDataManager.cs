/*
 * Reads dish master data through the NHibernate session passed in at construction: dish
 * categories, releasing units, critical substances and dish calculations. Each method builds a
 * fresh criteria query on that shared session, adds optional equality or name-pattern filters,
 * sorts by name and returns either a list or a single entity, so the results belong to that
 * session. Several methods treat a null filter argument as "no filter" instead of failing, and the
 * article lookup joins through each calculation's article list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NHibernate;
using NHibernate.Criterion;
using DorraVexBusinessObjects.Domain;

namespace DorraVexBusinessObjects.Persistence
{
    public class DishMasterDataManager
    {
        private ISession _session;
        private PersistenceManager _pm;

        /// <summary>
        /// Both references are kept for the manager's lifetime; every query below runs on this
        /// session, so it must still be open whenever a method is called.
        /// </summary>
        public DishMasterDataManager(ISession session, PersistenceManager pm)
        {
            this._session = session;
            this._pm = pm;
        }
        /// <summary>
        /// Gets the collection of all dish categories that exits in the operational data database.
        /// </summary>
        /// <returns>A Collection of Type 'DishCategory'.</returns>
        public ICollection<DishCategory> GetAllDishCatagories()
        {
            ICriteria c = this._session.CreateCriteria(typeof(DishCategory));
            c.AddOrder(Order.Asc("Name"));
            return c.List<DishCategory>();
        }

        public ICollection<ReleasingUnit> GetAllReleasingUnits()
        {
            ICriteria c = this._session.CreateCriteria(typeof(ReleasingUnit));
            c.AddOrder(Order.Asc("Name"));
            return c.List<ReleasingUnit>();
        }


        /// <summary>
        /// A null category drops the filter, so every dish calculation is returned, sorted by name.
        /// </summary>
        public ICollection<DishCalculation> GetAllDishCalculations(DishCategory dishCategory)
        {
            ICriteria c = this._session.CreateCriteria(typeof(DishCalculation));
            if (dishCategory != null)
            {
                c.Add(Restrictions.Eq("DishCategory", dishCategory));
            }
            c.AddOrder(Order.Asc("Name"));
            return c.List<DishCalculation>();
        }

        /// <summary>
        /// There is no null check here; the releasing unit goes straight into the equality
        /// restriction.
        /// </summary>
        public ICollection<DishCalculation> GetAllDishCalculations(ReleasingUnit releasingUnit)
        {
            ICriteria c = this._session.CreateCriteria(typeof(DishCalculation))
                                                        .Add(Restrictions.Eq("ReleasingUnit", releasingUnit));
            c.AddOrder(Order.Asc("Name"));
            return c.List<DishCalculation>();
        }

        public ICollection<DishCalculation> SearchAllDishCalculations(String searchString, DishCategory dishCategory)
        {
            ICriteria c = this._session.CreateCriteria(typeof(DishCalculation));
            if (dishCategory != null)
            {
                c.Add(Restrictions.Eq("DishCategory", dishCategory));
            }
            // Terms longer than three characters match anywhere in the name, shorter ones only at
            // its start, both case-insensitively: "soup" becomes %soup%, while "sou" becomes sou%.
            // A null term skips the name filter entirely.
            if (searchString != null)
            {
                if (searchString.Length > 3)
                {
                    c.Add(Restrictions.InsensitiveLike("Name", "%" + searchString + "%"));
                }
                else
                {
                    c.Add(Restrictions.InsensitiveLike("Name", searchString + "%"));
                }
            }
            c.AddOrder(Order.Asc("Name"));
            return c.List<DishCalculation>();
        }


        /// <summary>
        /// Gets a single dish calculation that exits in the operational data database according to its name.
        /// </summary>
        /// <param name="name"> The name of the dish calculation that shall be returned</param>
        /// <returns> Dish calculation that is stored in the operational data database an has the corresponding name.</returns>
        public DishCalculation GetDishCalculationByName(string name)
        {
            // The name is passed to Like unchanged, so any % or _ in it act as wildcards.
            // UniqueResult returns null when nothing matches and throws when more than one row
            // matches.
            ICriteria c = this._session.CreateCriteria(typeof(DishCalculation))
                                                        .Add(Restrictions.Like("Name", name));
            return (DishCalculation)c.UniqueResult();
        }

        public DishCategory GetDishCategoryByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(DishCategory))
                                                        .Add(Restrictions.Eq("Name", name));
            return (DishCategory)c.UniqueResult();
        }

        public ReleasingUnit GetReleasingUnitByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(ReleasingUnit))
                                                        .Add(Restrictions.Eq("Name", name));
            return (ReleasingUnit)c.UniqueResult();
        }

        /// <summary>
        /// This is an exact name match: it returns null when no substance has that name and throws
        /// if several share it.
        /// </summary>
        public CriticalSubstance GetCriticalSubstanceByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(CriticalSubstance))
                                                        .Add(Restrictions.Eq("Name", name));
            return (CriticalSubstance)c.UniqueResult();
        }


        public ICollection<DishCalculation> GetDishCalculationByNameStarting(string name)
        {
            // This is a prefix match with the plain Like restriction. Only the first 50 rows in
            // name order are returned.
            ICriteria c = this._session.CreateCriteria(typeof(DishCalculation))
                                                        .Add(Restrictions.Like("Name", name + "%"))
                                                        ;
            c.AddOrder(Order.Asc("Name"));
            c.SetMaxResults(50);
            c.SetFirstResult(0);
            return c.List<DishCalculation>();
        }
        /// <summary>
        /// Returns a list of dish calculations that reference a given article.
        /// </summary>
        /// <param name="article"> given article</param>
        /// <returns>list of dish calculations that reference a given article</returns>
        public ICollection<DishCalculation> getDishCalculationsByArticle(Article article)
        {
            // A null article yields an empty list without touching the database. Otherwise the
            // alias joins each calculation to its article entries, and only calculations with an
            // entry whose Article equals the given one are kept.
            if (article != null)
            {
                Console.WriteLine("getDishCalculationsByArticle: '" + article.Name + "'");
                ICriteria c = this._session.CreateCriteria(typeof(DishCalculation));
                c.CreateAlias("DishCalculationArticlesList", "DishCalculationArticle");
                c.Add(Restrictions.Eq("DishCalculationArticle.Article", article));
                c.AddOrder(Order.Asc("Name"));
                return c.List<DishCalculation>();
            }
            else
            {
                return new List<DishCalculation>();
            }
        }

    }
}
