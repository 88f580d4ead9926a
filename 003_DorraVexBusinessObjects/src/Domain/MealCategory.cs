/*
 * Names a category of meal labels and shows it as "Name (ShortName)" when a short name is set.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class MealCategory
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual String ShortName { get; set; }
        public virtual ICollection<MealLabel> MealLabelsList { get; set; }

        public virtual string NameWithShortName
        {
            get
            {
                // ShortName is not normalized here, so null is checked; e.g. "Lunch" with "L"
                // gives "Lunch (L)".
                if (ShortName != null && ShortName.Length > 0)
                    return Name + " (" + ShortName + ")";
                else
                    return Name;
            }
        }
    }
}
