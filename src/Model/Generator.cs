/*
 * Stores a named integer counter with the time it was last updated, keyed by a generator id of up
 * to 100 characters.
 */
namespace DrateVex.Model
{
    using System;
    using OpenNETCF.ORM;

    [Entity(KeyScheme.None)]
    public class Generator
    {
        [Field(Length = 100, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string GeneratorId { get; set; }

        [Field]
        public int Counter { get; set; }

        [Field]
        public DateTime LastUpdated { get; set; }
    }
}
