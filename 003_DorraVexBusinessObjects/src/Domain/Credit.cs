/*
 * Holds one dated credit entry: how many outputs of an OutputType were counted and what they cost.
 */
using System;

namespace DorraVexBusinessObjects.Domain
{
    public class Credit
    {
        public virtual int Id { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual OutputType OutputType { get; set; }
        public virtual int OutputCount { get; set; }
        public virtual Single OutputCosts { get; set; }
    }
}
