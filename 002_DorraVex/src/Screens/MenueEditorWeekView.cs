/*
 * View models for a weekly menu editor: a DishplanDay holds a date and its DishplanMeal entries,
 * and each meal holds DishplanMealComponent slots that point at dish calculations by id. A meal
 * totals its prices and nutrient values by loading each referenced DishCalculation through the
 * running application's PersistenceManager and summing per portion size. A component checks a dish
 * repetition rule against the date of the day that owns its meal, so both Parent links must be set
 * before that check runs. Properties with backing fields raise PropertyChanged for data binding,
 * while plain auto-properties change silently.
 */
using DorraVexBusinessObjects.Domain;
using NHibernate;
using NHibernate.Criterion;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DorraVex.Screens
{
    /// <summary>
    /// One day column of the plan: a display name, the date that repetition checks measure against,
    /// and the meals served on it.
    /// </summary>
    public class DishplanDay : INotifyPropertyChanged
    {

        private string _DayName { get; set; }
        /// <summary>
        /// Only DayName raises PropertyChanged; Date and MealTypeId are plain auto-properties, so a
        /// bound view does not refresh when they change after binding.
        /// </summary>
        public string DayName
        {
            get { return _DayName; }
            set
            {
                _DayName = value;
                NotifyPropertyChanged("DayName");
            }
        }

        /// <summary>
        /// Read by DishplanMealComponent through Parent.Parent.Date to count the weeks since a dish
        /// was last used.
        /// </summary>
        public DateTime Date { get; set; }
        public int MealTypeId { get; set; }

        /// <summary>
        /// Created once in the constructor and never replaced, since the setter is private; it is a
        /// plain List, so adding or removing meals raises no collection notification.
        /// </summary>
        public List<DishplanMeal> DishplanMeals { get; private set; }
        public DishplanDay() {
            this.DishplanMeals = new List<DishplanMeal>();

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local so that a subscriber removed between the null check and
        /// the call cannot leave a null delegate to invoke.
        /// </summary>
        void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// One meal slot of a day, holding its components plus totals for two portion sizes, three
    /// price groups, nutrients and display visibilities.
    /// </summary>
    public class DishplanMeal : INotifyPropertyChanged
    {

        /// <summary>
        /// Must point at the owning day before components run their repetition check, which
        /// dereferences it without a null test.
        /// </summary>
        public DishplanDay Parent { get; set; }

        public int MealId { get; set; }
        public string MealName { get; set; }

        private string _MealCustomName { get; set; }
        public int DefaultCountPortionSize1 { get; set; }
        public int DefaultCountPortionSize2 { get; set; }
        public string MealCustomName
        {
            get { return _MealCustomName; }
            set
            {
                _MealCustomName = value;
                NotifyPropertyChanged("MealCustomName");
            }
        }

        /// <summary>
        /// Computed from the backing field and never announced: setting MealCustomName raises only
        /// "MealCustomName", so a binding to this property is not refreshed by that setter.
        /// </summary>
        public bool HasMealCustomName
        {
            get { return !(string.IsNullOrEmpty(_MealCustomName)); }
        }

        public int MealLabelId { get; set; }

        private float _MealPortionSize1Price { get; set; }
        /// <summary>
        /// Written by updatePrices as the sum of the component calculations' portion size 1 prices.
        /// </summary>
        public float MealPortionSize1Price
        {
            get { return _MealPortionSize1Price; }
            set
            {
                _MealPortionSize1Price = value;
                NotifyPropertyChanged("MealPortionSize1Price");
            }
        }
        private float _MealPortionSize2Price { get; set; }
        public float MealPortionSize2Price
        {
            get { return _MealPortionSize2Price; }
            set
            {
                _MealPortionSize2Price = value;
                NotifyPropertyChanged("MealPortionSize2Price");
            }
        }

        /// <summary>
        /// The PG1 and PG2 prices are not computed anywhere in this class; they change only when
        /// set from outside.
        /// </summary>
        private float _MealPG1PortionSize1Price { get; set; }
        public float MealPG1PortionSize1Price
        {
            get { return _MealPG1PortionSize1Price; }
            set
            {
                _MealPG1PortionSize1Price = value;
                NotifyPropertyChanged("MealPG1PortionSize1Price");
            }
        }
        private float _MealPG1PortionSize2Price { get; set; }
        public float MealPG1PortionSize2Price
        {
            get { return _MealPG1PortionSize2Price; }
            set
            {
                _MealPG1PortionSize2Price = value;
                NotifyPropertyChanged("MealPG1PortionSize2Price");
            }
        }


        private float _MealPG2PortionSize1Price { get; set; }
        public float MealPG2PortionSize1Price
        {
            get { return _MealPG2PortionSize1Price; }
            set
            {
                _MealPG2PortionSize1Price = value;
                NotifyPropertyChanged("MealPG2PortionSize1Price");
            }
        }
        private float _MealPG2PortionSize2Price { get; set; }
        public float MealPG2PortionSize2Price
        {
            get { return _MealPG2PortionSize2Price; }
            set
            {
                _MealPG2PortionSize2Price = value;
                NotifyPropertyChanged("MealPG2PortionSize2Price");
            }
        }

        private Visibility _NutrientVisibility { get; set; }
        public Visibility NutrientVisibility
        {
            get { return _NutrientVisibility; }
            set
            {
                _NutrientVisibility = value;
                NotifyPropertyChanged("NutrientVisibility");
            }
        }

        private Visibility _MealCustomNameVisibility { get; set; }
        public Visibility MealCustomNameVisibility
        {
            get { return _MealCustomNameVisibility; }
            set
            {
                _MealCustomNameVisibility = value;
                NotifyPropertyChanged("MealCustomNameVisibility");
            }
        }

        private Visibility _MealSalesPricesVisibility { get; set; }
        public Visibility MealSalesPricesVisibility
        {
            get { return _MealSalesPricesVisibility; }
            set
            {
                _MealSalesPricesVisibility = value;
                NotifyPropertyChanged("MealSalesPricesVisibility");
            }
        }

        /// <summary>
        /// Written by updateNutrientValues; although typed float, it always receives a whole number
        /// there because the sum is rounded and cast to int first.
        /// </summary>
        private float _MealNutrientCarbonHydrate1 { get; set; }
        public float MealNutrientCarbonHydrate1
        {
            get { return _MealNutrientCarbonHydrate1; }
            set
            {
                _MealNutrientCarbonHydrate1 = value;
                NotifyPropertyChanged("MealNutrientCarbonHydrate1");
            }
        }

        private float _MealNutrientProtein1 { get; set; }
        public float MealNutrientProtein1
        {
            get { return _MealNutrientProtein1; }
            set
            {
                _MealNutrientProtein1 = value;
                NotifyPropertyChanged("MealNutrientProtein1");
            }
        }

        private float _MealNutrientFat1 { get; set; }
        public float MealNutrientFat1
        {
            get { return _MealNutrientFat1; }
            set
            {
                _MealNutrientFat1 = value;
                NotifyPropertyChanged("MealNutrientFat1");
            }
        }

        private float _MealKCal1 { get; set; }
        public float MealKCal1
        {
            get { return _MealKCal1; }
            set
            {
                _MealKCal1 = value;
                NotifyPropertyChanged("MealKCal1");
            }
        }

        private float _MealNutrientCarbonHydrate2 { get; set; }
        public float MealNutrientCarbonHydrate2
        {
            get { return _MealNutrientCarbonHydrate2; }
            set
            {
                _MealNutrientCarbonHydrate2 = value;
                NotifyPropertyChanged("MealNutrientCarbonHydrate2");
            }
        }

        private float _MealNutrientProtein2 { get; set; }
        public float MealNutrientProtein2
        {
            get { return _MealNutrientProtein2; }
            set
            {
                _MealNutrientProtein2 = value;
                NotifyPropertyChanged("MealNutrientProtein2");
            }
        }

        private float _MealNutrientFat2 { get; set; }
        public float MealNutrientFat2
        {
            get { return _MealNutrientFat2; }
            set
            {
                _MealNutrientFat2 = value;
                NotifyPropertyChanged("MealNutrientFat2");
            }
        }

        private float _MealKCal2 { get; set; }
        public float MealKCal2
        {
            get { return _MealKCal2; }
            set
            {
                _MealKCal2 = value;
                NotifyPropertyChanged("MealKCal2");
            }
        }

        /// <summary>
        /// Created in the constructor with a private setter, so the reference stays fixed and the
        /// null checks in the methods below always pass for objects built this way.
        /// </summary>
        public List<DishplanMealComponent> DishplanMealComponents { get; private set; }
        public DishplanMeal() {
            DishplanMealComponents = new List<DishplanMealComponent>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Sums the portion size prices of every component that references a calculation with at
        /// least one article. For example, components with ids 5 and 0, where calculation 5 yields
        /// 3.2 for size 1, give MealPortionSize1Price 3.2, and the id 0 slot adds nothing. With an
        /// empty component list both prices keep their old values, but when every component is
        /// skipped they are set to 0.
        /// </summary>
        public void updatePrices()
        {
            if (this.DishplanMealComponents != null && this.DishplanMealComponents.Count > 0)
            {
                float portionSize1Price = 0;
                float portionSize2Price = 0;
                // Application.Current must be a DorraVexApplication here, or the cast gives null
                // and the next access throws.
                var dataAccess = (Application.Current as DorraVexApplication).PersistenceManager;

                foreach (DishplanMealComponent dishplanMealComponent in this.DishplanMealComponents) {
                    // An id of 0 marks a slot with no dish assigned; such slots are skipped here
                    // and cleared by cleanUpMealComponents.
                    if(dishplanMealComponent.DishCalculationId != 0)
                    {
                        // Each calculation is fetched separately by id, so the cost grows with the
                        // number of components; a null result is tolerated by the next check.
                        DishCalculation sessionBundle = (DishCalculation)dataAccess.Get(typeof(DishCalculation),dishplanMealComponent.DishCalculationId);
                        if (sessionBundle != null && sessionBundle.DishCalculationArticlesList != null && sessionBundle.DishCalculationArticlesList.Count > 0)
                        {
                            portionSize1Price += sessionBundle.GetPortionSize1Price();
                            portionSize2Price += sessionBundle.GetPortionSize2Price();
                        }
                    }
                }

                // Assigning through the properties raises PropertyChanged, so bound price fields
                // refresh once after the loop rather than on every component.
                MealPortionSize1Price = portionSize1Price;
                MealPortionSize2Price = portionSize2Price;
            }
        }

        /// <summary>
        /// Follows the same skip rules as updatePrices, but sums eight values: carbohydrate,
        /// protein, fat and kcal, each for two portion sizes. An empty component list leaves the
        /// previous values untouched.
        /// </summary>
        public void updateNutrientValues() {
            if (this.DishplanMealComponents != null && this.DishplanMealComponents.Count > 0)
            {
                float mealComponentNutrientCarbonHydrate1 = 0;
                float mealComponentNutrientCarbonHydrate2 = 0;
                float mealComponentNutrientProtein1 = 0;
                float mealComponentNutrientProtein2 = 0;
                float mealComponentNutrientFat1 = 0;
                float mealComponentNutrientFat2 = 0;
                float mealComponentKCal1 = 0;
                float mealComponentKCal2 = 0;

                var dataAccess = (Application.Current as DorraVexApplication).PersistenceManager;
                
                foreach (DishplanMealComponent dishplanMealComponent in this.DishplanMealComponents) {
                    if (dishplanMealComponent.DishCalculationId != 0)
                    {
                        DishCalculation sessionBundle = (DishCalculation)dataAccess.Get(typeof(DishCalculation),dishplanMealComponent.DishCalculationId);
                        if (sessionBundle != null && sessionBundle.DishCalculationArticlesList != null && sessionBundle.DishCalculationArticlesList.Count > 0)
                        {
                            mealComponentNutrientCarbonHydrate1 += sessionBundle.GetCarbonHydrateSize1();
                            mealComponentNutrientCarbonHydrate2 += sessionBundle.GetCarbonHydrateSize2();
                            mealComponentNutrientProtein1 += sessionBundle.GetProteinSize1();
                            mealComponentNutrientProtein2 += sessionBundle.GetProteinSize2();
                            mealComponentNutrientFat1 += sessionBundle.GetFatSize1();
                            mealComponentNutrientFat2 += sessionBundle.GetFatSize2();
                            mealComponentKCal1 += sessionBundle.GetKCalSize1();
                            mealComponentKCal2 += sessionBundle.GetKCalSize2();
                        }
                    }
                }

                // Math.Round with 0 digits on the float (widened to double) uses banker's
                // rounding, so 12.5 becomes 12 and 13.5 becomes 14, while 12.4 plus 3.3, which
                // sums to 15.7, becomes 16; the int result is then stored back as a float.
                this.MealNutrientCarbonHydrate1 = (int)Math.Round(mealComponentNutrientCarbonHydrate1, 0);
                this.MealNutrientCarbonHydrate2 = (int)Math.Round(mealComponentNutrientCarbonHydrate2, 0);
                this.MealNutrientProtein1 = (int)Math.Round(mealComponentNutrientProtein1, 0);
                this.MealNutrientProtein2 = (int)Math.Round(mealComponentNutrientProtein2, 0);
                this.MealNutrientFat1 = (int)Math.Round(mealComponentNutrientFat1, 0);
                this.MealNutrientFat2 = (int)Math.Round(mealComponentNutrientFat2, 0);
                this.MealKCal1 = (int)Math.Round(mealComponentKCal1, 0);
                this.MealKCal2 = (int)Math.Round(mealComponentKCal2, 0);
            }
        }

        /// <summary>
        /// Empties every slot with DishCalculationId 0 through reset, clearing its name and portion
        /// counts; the slots themselves stay in the list.
        /// </summary>
        public void cleanUpMealComponents() {
            if (this.DishplanMealComponents != null) {
                foreach (DishplanMealComponent dishplanMealComponent in this.DishplanMealComponents)
                {
                    if (dishplanMealComponent.DishCalculationId == 0)
                    {
                        dishplanMealComponent.reset();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true at the first component with a nonzero calculation id and false for an empty
        /// list, so it answers whether any real dish is assigned.
        /// </summary>
        public bool hasRegularMealComponents() {
            if (this.DishplanMealComponents != null)
            {
                foreach (DishplanMealComponent dishplanMealComponent in this.DishplanMealComponents)
                {
                    if (dishplanMealComponent.DishCalculationId != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// One dish entry within a meal, carrying portion counts and prices plus the state shown when
    /// the dish is repeated too soon.
    /// </summary>
    public class DishplanMealComponent : INotifyPropertyChanged
    {
        public DishplanMeal Parent { get; set; }
        public int DishCalculationId { get; set; }
        public string MealComponentName { get; set; }

        /// <summary>
        /// DateTime.MinValue is treated as never used, which makes the repetition rule pass
        /// unconditionally.
        /// </summary>
        public DateTime DishCalculationLastUse { get; set; }

        public bool DishRepetitionRuleIsActive { get; set; }

        public int DishRepetitionWeekCount { get; set; }
        
        /// <summary>
        /// Colour values are strings in #AARRGGBB form, assigned to Color for the bound view.
        /// </summary>
        public static String DEFAULT_COLOR_CODE = "#FFFFFFFF";
        public static String RULE_BROKEN_COLOR_CODE = "#FFfdfac8";
        /// <summary>
        /// Every new component starts with the default colour until
        /// CheckDishRepetitionRuleAndSetColor runs.
        /// </summary>
        private string _Color = DEFAULT_COLOR_CODE;
        public string Color {
            get { return _Color; }
            set {
                _Color = value;
                NotifyPropertyChanged("Color");
            }
        }

        private string _StateDescriptionHeadline { get; set; }
        public string StateDescriptionHeadline {
            get { return _StateDescriptionHeadline; }
            set {
                _StateDescriptionHeadline = value;
                NotifyPropertyChanged("StateDescriptionHeadline");
            }
        }

        private string _StateDescription { get; set; }
        public string StateDescription {
            get { return _StateDescription; }
            set {
                _StateDescription = value;
                NotifyPropertyChanged("StateDescription");
            }
        }

        /// <summary>
        /// Starts hidden so no state text shows before a rule check has set it.
        /// </summary>
        private Visibility _StateDescriptionVisibility = Visibility.Hidden;
        public Visibility StateDescriptionVisibility {
            get { return _StateDescriptionVisibility; }
            set {
                _StateDescriptionVisibility = value;
                NotifyPropertyChanged("StateDescriptionVisibility");
            }
        }

        /// <summary>
        /// Counts whole weeks from the last use to the owning day's date by truncating integer
        /// division of the day count by 7, then reports a break when that is below
        /// DishRepetitionWeekCount. For example, 13 days gives 1 week, which breaks a count of 2,
        /// while 14 days gives 2 weeks and passes. A last use after the day's date yields negative
        /// weeks and so breaks any count of 0 or more. Parent and Parent.Parent must be non-null.
        /// </summary>
        public bool DishRepetitionRuleIsBroken()
        {
            bool ruleBroken = false;
            if (DishCalculationLastUse != DateTime.MinValue)
            {
                TimeSpan timeSpan = Parent.Parent.Date - DishCalculationLastUse;
                int weeks = timeSpan.Days / 7;
                if (weeks < this.DishRepetitionWeekCount)
                {
                    ruleBroken = true;
                }
            }
            return ruleBroken;
        }

        /// <summary>
        /// Sets colour and state text from DishRepetitionRuleIsBroken, recomputing the same
        /// truncated week count for the message. The date is formatted with the current culture's
        /// day and month names. The else branch resets the colour, empties StateDescription and
        /// hides the panel, but leaves StateDescriptionHeadline as it was.
        /// </summary>
        public void CheckDishRepetitionRuleAndSetColor()
        {
            if (DishRepetitionRuleIsBroken())
            {
                this.Color = RULE_BROKEN_COLOR_CODE;
                TimeSpan timeSpan = Parent.Parent.Date - DishCalculationLastUse;
                int weeks = timeSpan.Days / 7;
                StateDescriptionHeadline = "Wiederholungsregel verletzt";
                StateDescription = "Letze Verwendung am " + DishCalculationLastUse.ToString("dddd, dd. MMMM yyyy") +
                                    Environment.NewLine + "Wiederholung erst nach " + DishRepetitionWeekCount.ToString() + " Woche(n) erwünscht" +
                                    Environment.NewLine + "Letzte Verwendung liegt " + weeks.ToString() + " Woche(n) zurück";
                StateDescriptionVisibility = Visibility.Visible;
            }
            else {
                this.Color = DishplanMealComponent.DEFAULT_COLOR_CODE;
                this.StateDescription = "";
                this.StateDescriptionVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Portion counts raise PropertyChanged; the price fields beside them are plain
        /// auto-properties and do not.
        /// </summary>
        private int _PortionSize1Count { get; set; }
        public int PortionSize1Count
        {
            get { return _PortionSize1Count; }
            set
            {
                _PortionSize1Count = value;
                NotifyPropertyChanged("PortionSize1Count");
            }
        }
        public float PortionSize1Price { get; set; }

        private int _PortionSize2Count { get; set; }
        public int PortionSize2Count
        {
            get { return _PortionSize2Count; }
            set
            {
                _PortionSize2Count = value;
                NotifyPropertyChanged("PortionSize2Count");
            }
        }
        public float PortionSize2Price { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so other code can raise notifications for plain auto-properties such as
        /// MealComponentName, which have no notifying setter of their own.
        /// </summary>
        public void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// MealComponentName has no notifying setter, so its change is raised by hand here;
        /// DishCalculationId, the prices, the last use date and the colour are left unchanged.
        /// </summary>
        public void reset() {
            this.MealComponentName = null;
            this.NotifyPropertyChanged("MealComponentName");
            this.PortionSize1Count = 0;
            this.PortionSize2Count = 0;
        }

    }
}
