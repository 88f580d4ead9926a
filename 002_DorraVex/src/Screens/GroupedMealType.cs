/*
 * Plain data holder for a meal type: an id, a name and a category string, with two static headline
 * texts. The properties read and write their fields without checks.
 */
using System;

using DorraVexBusinessObjects.Persistence;

namespace DorraVex.Screens
{
    public class GroupedMealType
    {
        /// <summary>
        /// Static and not readonly, so any code can reassign these headline texts at runtime.
        /// </summary>
        public static String MEALTYPE_GROUP_HEADLINE = "Gruppenpläne";
        public static String MEALTYPE_SINGLE_HEADLINE = "Einzelpläne";

        private int _Id;
        private String _Name;
        private String _Category;

        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public String Category
        {
            get { return _Category; }
            set { _Category = value; }
        }

    }
}
