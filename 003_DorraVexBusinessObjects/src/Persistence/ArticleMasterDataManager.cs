using System;
using System.Collections.Generic;
using System.Collections;
using NHibernate;
using NHibernate.Criterion;
using DorraVexBusinessObjects.Domain;

namespace DorraVexBusinessObjects.Persistence
{
    /// <summary>
    /// Read-only queries on article master data through the given NHibernate session. Lists come
    /// back sorted by Name unless another order is set.
    /// </summary>
    public class ArticleMasterDataManager
    {
        private ISession _session;
        private PersistenceManager _pm;

        public static int INVENTORY_ARTICLE_CLASS = 1;
        public static int ORDER_ARTICLE_CLASS = 2;
        
        public static int STATIC_UNIT_TYPE = 0;
        public static int DYNAMIC_UNIT_TYPE = 1;

        public ArticleMasterDataManager(ISession session, PersistenceManager pm)
        {
            this._session = session;
            this._pm = pm;
        }
        /// <summary>
        /// Gets the collection of all article categories that exits in the operational data database.
        /// </summary>
        /// <returns>A Collection of Type 'ArticleCategory'.</returns>
        public ICollection<ArticleCategory> GetAllArticleCatagories()
        {
            ICriteria c = this._session.CreateCriteria(typeof(ArticleCategory));
            c.AddOrder(Order.Asc("Name"));
            return c.List<ArticleCategory>();
        }

        /// <summary>
        /// Gets the collection of all article classes that exits in the operational data database.
        /// </summary>
        /// <returns>A Collection of Type 'ArticleClass'.</returns>
        public ICollection<ArticleClass> GetAllArticleClasses()
        {
            ICriteria c = this._session.CreateCriteria(typeof(ArticleClass));
            c.AddOrder(Order.Asc("Name"));
            return c.List<ArticleClass>();
        }

        /// <summary>
        /// Gets the collection of all units that exits in the operational data database.
        /// </summary>
        /// <returns>A Collection of Type 'Unit'.</returns>
        public ICollection<Unit> GetAllUnits()
        {
            ICriteria c = this._session.CreateCriteria(typeof(Unit));
            c.AddOrder(Order.Asc("Name"));
            return c.List<Unit>();
        }

        public ICollection<Supplier> GetAllSuppliers()
        {
            ICriteria c = this._session.CreateCriteria(typeof(Supplier));
            c.AddOrder(Order.Asc("Name"));
            return c.List<Supplier>();
        }

        /// <summary>
        /// Gets the collection of all articles that exits in the operational data database.
        /// </summary>
        /// <returns>A Collection of Type 'Article'.</returns>
        public ICollection<Article> GetAllArticles(ArticleCategory articleCategory)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Article));
            // A null category adds no filter, so every article is returned.
            if (articleCategory != null)
            {
                c.Add(Restrictions.Eq("ArticleCategory", articleCategory));
            }
            c.AddOrder(Order.Asc("Name"));
            return c.List<Article>();
        }

        public ICollection<Article> GetAllArticles(Supplier supplier)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Article))
                                                        .Add(Restrictions.Eq("Supplier", supplier));
            c.AddOrder(Order.Asc("Name"));
            return c.List<Article>();
        }

        public ICollection<Article> GetAllArticles(Supplier supplier, int ShowInOrderList)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Article))
                                                        .Add(Restrictions.Eq("Supplier", supplier))
                                                        .Add(Restrictions.Eq("ShowInOrderList", ShowInOrderList));
            // PurchaseListPosition decides the order; Name only breaks ties between equal
            // positions.
            c.AddOrder(Order.Asc("PurchaseListPosition"));
            c.AddOrder(Order.Asc("Name"));
            return c.List<Article>();
        }

        public ICollection<Article> GetAllArticles(Unit unit)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Article))
                                                        .Add(Restrictions.Eq("Unit", unit));
            c.AddOrder(Order.Asc("Name"));
            return c.List<Article>();
        }

        public ICollection<Article> SearchAllArticles(String searchString, ArticleCategory articleCategory)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Article));
            if (articleCategory != null)
            {
                c.Add(Restrictions.Eq("ArticleCategory", articleCategory));
            }
            if (searchString != null)
            {
                // Terms longer than three characters match anywhere in the name. Terms of one to
                // three characters match only at the start, e.g. "app" finds "Apple" but not
                // "Pineapple". Matching ignores case. An empty term becomes "%" and matches every
                // name; a null term adds no name filter.
                if (searchString.Length > 3)
                {
                    // % and _ inside the search term are passed on unchanged and act as LIKE
                    // wildcards.
                    c.Add(Restrictions.InsensitiveLike("Name", "%" + searchString + "%"));
                }
                else
                {
                    c.Add(Restrictions.InsensitiveLike("Name", searchString + "%"));
                }
            }
            c.AddOrder(Order.Asc("Name"));
            return c.List<Article>();
        }

        /// <summary>
        /// Gets a single article that exits in the operational data database according to its name.
        /// </summary>
        /// <param name="name"> The name of the article that shall be returned</param>
        /// <returns> Article that is stored in the operational data database an has the corresponding name.</returns>
        public Article GetArticleByName(string name)
        {
            // Like is used without added wildcards, so a % or _ in name still acts as a wildcard.
            ICriteria c = this._session.CreateCriteria(typeof(Article))
                                                        .Add(Restrictions.Like("Name", name));
            // UniqueResult returns null when nothing matches and throws when more than one article
            // matches.
            return (Article)c.UniqueResult();
        }

        public ArticleCategory GetArticleCategoryByName(string name)
        {
            // Exact match on Name. The result is null if nothing matches, and an exception is
            // thrown if several rows share the name.
            ICriteria c = this._session.CreateCriteria(typeof(ArticleCategory))
                                                        .Add(Restrictions.Eq("Name", name));
            return (ArticleCategory)c.UniqueResult();
        }

        public ArticleClass GetArticleClassByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(ArticleClass))
                                                        .Add(Restrictions.Eq("Name", name));
            return (ArticleClass)c.UniqueResult();
        }


        public Supplier GetSupplierByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Supplier))
                                                        .Add(Restrictions.Eq("Name", name));
            return (Supplier)c.UniqueResult();
        }

        public Unit GetUnitByName(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Unit))
                                                        .Add(Restrictions.Eq("Name", name));
            return (Unit)c.UniqueResult();
        }

        public ICollection<Article> GetArticleByNameStarting(string name)
        {
            ICriteria c = this._session.CreateCriteria(typeof(Article))
                                                        .Add(Restrictions.Like("Name", name + "%"))
                                                        ;
            c.AddOrder(Order.Asc("Name"));
            // Returns at most the first 50 articles by name, starting at the first row.
            c.SetMaxResults(50);
            c.SetFirstResult(0);
            return c.List<Article>();
        }






        public ICollection<CriticalSubstance> GetAllCriticalSubstances()
        {
            ICriteria c = this._session.CreateCriteria(typeof(CriticalSubstance));
            c.AddOrder(Order.Asc("Name"));
            return c.List<CriticalSubstance>();
        }

        public ICollection<Article> GetAllArticles(CriticalSubstance criticalSubstance)
        {
            // Joins the article's CriticalSubstancesList under alias csl and keeps articles whose
            // list holds a substance with this Id. criticalSubstance must not be null, because its
            // Id is read here.
            ICriteria c = this._session.CreateCriteria(typeof(Article))
                                                        .CreateCriteria("CriticalSubstancesList", "csl")
                                                        .Add(Restrictions.Eq("csl.Id", criticalSubstance.Id));
            c.AddOrder(Order.Asc("Name"));
            return c.List<Article>();
        }

        /// <summary>
        /// Comparison for sorting substances, where null sorts before any substance. When both
        /// IdOrShortName values parse as integers, they are compared as numbers, so "9" precedes
        /// "10". Otherwise they are compared as strings, where "10" precedes "9". A non-null x must
        /// have a non-null IdOrShortName.
        /// </summary>
        public static int CompareCriticalSubstances(CriticalSubstance x, CriticalSubstance y)
        {
            if (x == null)
            {
                // if x is null and y is null, they'are equal. 
                // if x is null and y is not null, y is greater. 
                return (y == null) ? 0 : -1;
            }
            else
            {
                // if x is not null and y is null, x is greater.
                if (y == null)
                {
                    return 1;
                }
                else
                {// x is not null and y is not null
                    int xx = 0;
                    int yy = 0;
                    if (Int32.TryParse(x.IdOrShortName, out xx) && Int32.TryParse(y.IdOrShortName, out yy))
                    {
                        return xx.CompareTo(yy);
                    }
                    else
                    {
                        return x.IdOrShortName.CompareTo(y.IdOrShortName);
                    }
                }
            }
        }
    }
}
