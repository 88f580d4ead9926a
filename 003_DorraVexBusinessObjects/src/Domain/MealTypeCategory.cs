/*
 * Groups MealType records under a name, the reverse side of MealType.MealTypeCategory.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class MealTypeCategory
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual ICollection<MealType> MealTypesList { get; set; }
    }
}
