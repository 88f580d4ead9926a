using System;

namespace DorraVexBusinessObjects.Domain
{
    /// <summary>
    /// A cost type that the amount of a receipt is split into; OrderPosition sets display order.
    /// </summary>
    public class InputType
    {
        public virtual int Id { get; set; }
        public virtual String Name { get; set; }
        public virtual String ShortName { get; set; }
        public virtual int OrderPosition { get; set; }
    }
}
