/*
 * A plain supplier entity: each member is a virtual auto-property without validation, so values,
 * null included, are kept as set.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    /// <summary>
    /// A supplier of articles and the issuer of receipts.
    /// </summary>
    public class Supplier
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        /// <summary>
        /// Kept apart from Name; nothing here fills one from the other.
        /// </summary>
        public virtual String CompanyName { get; set; }
        public virtual String Street { get; set; }
        public virtual String Zipcode { get; set; }
        public virtual String City { get; set; }
        public virtual String Country { get; set; }
        public virtual String ContactPerson { get; set; }
        public virtual String Phone { get; set; }
        public virtual String Fax { get; set; }
        public virtual String Email { get; set; }
        public virtual String Comment { get; set; }
    }
}
