/*
 * Names a category of dishes and holds the dish calculations filed under it. It carries no logic.
 */
using System;
using System.Collections.Generic;

namespace DorraVexBusinessObjects.Domain
{
    public class DishCategory
    {
        #region Properties

        public virtual int Id { get; set; }

        public virtual String Name { get; set; }

        public virtual ICollection<DishCalculation> DishCalculationsList { get; set; }

        #endregion
    }
}
