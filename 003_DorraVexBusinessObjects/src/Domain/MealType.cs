/*
 * Describes a meal type with its labels, ordering, a weekday code and delivery address text,
 * grouped under a MealTypeCategory.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class MealType
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual ICollection<MealLabel> MealLabelsList { get; set; }
        public virtual int OrderPosition { get; set; }
        /// <summary>
        /// Stored as a plain string; its format is not checked here.
        /// </summary>
        public virtual String WeekDaysCode { get; set; }
        public virtual String DeliveryAddressText { get; set; }
        
        #region Änderungen für Version 3.0
        public virtual MealTypeCategory MealTypeCategory { get; set; }
        #endregion
    }
}
