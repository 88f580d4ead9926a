/*
 * Groups DishCalculations under a name; NameClean flattens that name onto one line.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class MealTemplate
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual String NameClean
        {
            // Only Environment.NewLine is replaced, so other line breaks stay; a null Name throws
            // NullReferenceException.
            get { return Name.Replace(System.Environment.NewLine, " "); }
        }
        public virtual ICollection<DishCalculation> MealTemplateComponentsList { get; set; }
    }
    
}
