/*
 * Describes a substance flagged on articles, typed by SubstanceType, and derives display labels
 * that prefer the short name and fall back to the full name or the Id.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    public class CriticalSubstance
    {
        /// <summary>
        /// Values compared against SubstanceType.
        /// </summary>
        public static int ADDITIVE_TYPE = 0;
        public static int ALLERGEN_TYPE = 1;

        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual int SubstanceType { get; set; }
        private String _ShortName;

        public virtual string ShortName
        {
            get { return _ShortName; }
            // Null or empty input is stored as "", so after any assignment the getter never
            // returns null; it is null only while never set.
            set { _ShortName = string.IsNullOrEmpty(value) ? "" : value; }
        }

        public virtual string IdOrShortName
        {
            get
            {
                if (ShortName != null && ShortName.Length > 0)
                    return ShortName;
                else
                    return this.Id.ToString() ?? "";
            }
        }

        public virtual string ShortOrFullName
        {
            get
            {
                if (ShortName != null && ShortName.Length > 0)
                    return ShortName;
                else
                    return Name;
            }
        }

        public virtual string NameWithShortName
        {
            get
            {
                // e.g. Name "Egg" with ShortName "E" gives "Egg (E)"; a null Name concatenates as
                // empty, giving " (E)".
                if (ShortName != null && ShortName.Length > 0)
                    return Name + " (" + ShortName + ")";
                else
                    return Name;
            }
        }
    }
}
