/*
 * Carries one article's data between the database mapping and the rest of the program: name,
 * price, nutrient and energy values, ordering fields, and links to its category, class, supplier
 * and unit. It holds no logic, and every member is a virtual auto-property.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain 
{
	public class Article
	{
		#region Properties

		public virtual int Id { get; set; }

		public virtual String Name { get; set; }

        public virtual ArticleCategory ArticleCategory { get; set; }

        public virtual ArticleClass ArticleClass { get; set; }

        public virtual Supplier Supplier { get; set; }

        public virtual Unit Unit { get; set; }

        public virtual float Price { get; set; }

        public virtual float NutrientCarbonHyrate { get; set; }

        public virtual float NutrientProtein { get; set; }

        public virtual float NutrientFat { get; set; }

        public virtual float Kcal { get; set; }

		public virtual String OrderId { get; set; }

		public virtual String OrderUnitText { get; set; }

		public virtual int ShowInOrderList { get; set; }

        public virtual float DynamicCalculationFactor { get; set; }

        public virtual int PurchaseListPosition { get; set; }

        public virtual string TargetQuantityStored { get; set; }
		#endregion
		#region Read-Only Properties
		#endregion

		#region Methods
		#endregion

        /// <summary>
        /// This has no initializer, so a newly constructed Article holds null here until a
        /// collection is assigned or loaded.
        /// </summary>
        public virtual ICollection<CriticalSubstance> CriticalSubstancesList { get; set; }
	}
}
