/*
 * Represents a dated meal made of MealComponent rows, each pointing at a DishCalculation, with
 * sales prices per portion size. Unless a custom name is set, its names are built by joining the
 * components' print names in collection order, and its critical substances are merged across
 * dishes by Id. Every price and nutrient method sums the per-portion result of each component's
 * DishCalculation, so PortionSize1Count and PortionSize2Count do not enter those totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraVexBusinessObjects.Domain
{
    public class Meal
    {
        private String _Name;
        public virtual int Id { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual MealLabel MealLabel { get; set; }
        /// <summary>
        /// Name building and GetCriticalSubstancesList tolerate a null list; the price and nutrient
        /// sums enumerate it directly and need it non-null.
        /// </summary>
        public virtual ICollection<MealComponent> MealComponentsList { get; set; }
        public virtual Single SalesPricePG1PortionSize1 { get; set; }
        public virtual Single SalesPricePG1PortionSize2 { get; set; }
        public virtual Single SalesPricePG2PortionSize1 { get; set; }
        public virtual Single SalesPricePG2PortionSize2 { get; set; }

        /// <summary>
        /// The setter stores null or empty as "", so a set value is never null; the backing field
        /// is null only until first assignment.
        /// </summary>
        public virtual string MealCustomName
        {
            get { return _Name; }
            set { _Name = string.IsNullOrEmpty(value) ? "" : value; }
        }

        /// <summary>
        /// Returns MealCustomName when it has text; otherwise joins each component's print name
        /// with ", ", e.g. "Soup" and "Bread" become "Soup, Bread". Returns null when there are no
        /// components.
        /// </summary>
        public virtual string ExportName
        {
            get
            {
                if (MealCustomName != null && MealCustomName.Length > 0)
                    return MealCustomName;
                else
                {
                    String result = null;
                    if (MealComponentsList != null && MealComponentsList.Count > 0)
                    {

                        result = "";
                        for (int i = 0; i < MealComponentsList.Count; i++)
                        {
                            // The last element is appended without a separator, so no trailing ",
                            // " is left; a single component yields just its name.
                            if (i == (MealComponentsList.Count - 1))
                                result += MealComponentsList.ElementAt(i).DishCalculation.GetPrintName();
                            else
                                result = result + MealComponentsList.ElementAt(i).DishCalculation.GetPrintName() + ", ";
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Same join as ExportName's fallback, but with a single space between names and no
        /// custom-name check; null when the list is null or empty.
        /// </summary>
        public virtual string NameAsComponentListWithoutSeparator
        {
            get
            {
                String result = null;
               if (MealComponentsList != null && MealComponentsList.Count > 0)
                    {

                        result = "";
                        for (int i = 0; i < MealComponentsList.Count; i++)
                        {
                            if (i == (MealComponentsList.Count - 1))
                                result += MealComponentsList.ElementAt(i).DishCalculation.GetPrintName();
                            else
                                result = result + MealComponentsList.ElementAt(i).DishCalculation.GetPrintName() + " ";
                        }
                    }
                    return result;
                
            }
        }

        /// <summary>
        /// Collects each component dish's substances and keeps the first instance per Id, so the
        /// same substance loaded twice appears once. Order follows the components, then each dish's
        /// list. An empty or null list gives an empty result.
        /// </summary>
        public virtual List<CriticalSubstance> GetCriticalSubstancesList()
        {
            List<CriticalSubstance> result = new List<CriticalSubstance>();
            if (MealComponentsList != null)
            {

                foreach (MealComponent mp in MealComponentsList)
                {

                    List<CriticalSubstance> temp = mp.DishCalculation.GetCriticalSubstancesList();
                    if (temp != null)
                    {
                        for (int i = 0; i < temp.Count; i++)
                        {
                            CriticalSubstance substance = temp.ElementAt(i);
                            Boolean alreadyExists = false;
                            // Compares Ids rather than calling Contains, which would use reference
                            // equality and let distinct instances with the same Id through.
                            foreach (CriticalSubstance loopSubstance in result)
                                if (loopSubstance.Id == substance.Id)
                                {
                                    alreadyExists = true;
                                    break;
                                }

                            if (!alreadyExists)
                                result.Add(substance);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Per-portion cost of size 1 summed over components; an empty list gives 0. Example:
        /// dishes costing 1.2 and 0.8 per portion give 2.0.
        /// </summary>
        public virtual Single GetPortionSize1Price()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetPortionSize1Price();
            }
            return result;
        }

        /// <summary>
        /// Size 2 counterpart, summing GetPortionSize2Price.
        /// </summary>
        public virtual Single GetPortionSize2Price()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetPortionSize2Price();
            }
            return result;
        }

        /// <summary>
        /// Kcal of one size 1 portion of every dish added together; the nutrient methods below
        /// follow the same pattern for their own size and nutrient.
        /// </summary>
        public virtual Single GetKCalSize1()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetKCalSize1();
            }
            return result;
        }

        public virtual Single GetKCalSize2()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetKCalSize2();
            }
            return result;
        }

        public virtual Single GetCarbonHydrateSize1()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetCarbonHydrateSize1();
            }
            return result;
        }

        public virtual Single GetCarbonHydrateSize2()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetCarbonHydrateSize2();
            }
            return result;
        }

        public virtual Single GetProteinSize1()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetProteinSize1();
            }
            return result;
        }

        public virtual Single GetProteinSize2()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetProteinSize2();
            }
            return result;
        }

        public virtual Single GetFatSize1()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetFatSize1();
            }
            return result;
        }

        public virtual Single GetFatSize2()
        {
            Single result = 0;
            foreach (MealComponent component in MealComponentsList)
            {
                result += component.DishCalculation.GetFatSize2();
            }
            return result;
        }

    }
}
