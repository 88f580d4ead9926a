/*
 * A plain data holder for the own company: every member is a virtual auto-property with no checks,
 * so any value, null or empty strings included, is stored exactly as given.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    /// <summary>
    /// The own company and its licence data; the application always reads the row with Id 1.
    /// </summary>
    public class Mandator
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual String Street { get; set; }
        public virtual String Zipcode { get; set; }
        public virtual String City { get; set; }
        public virtual String Country { get; set; }
        public virtual String ContactPerson { get; set; }
        public virtual String Phone { get; set; }
        public virtual String Fax { get; set; }
        public virtual String Email { get; set; }
        public virtual String LogoFilename { get; set; }
        public virtual String ProductKey { get; set; }
        public virtual String ProductNumber { get; set; }
        public virtual String ReleaseYear { get; set; }
        /// <summary>
        /// Held as a string, not a DateTime, so no date format is enforced here.
        /// </summary>
        public virtual String DateOfInstallation { get; set; }
        /// <summary>
        /// A plain int with no range check; nothing here keeps it between 1 and 12.
        /// </summary>
        public virtual int StartMonthForStatistics { get; set; }
    }
}
