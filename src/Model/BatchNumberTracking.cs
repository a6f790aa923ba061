/*
 * Stores one batch text, up to 255 characters, per order id of at most 20 characters, which is the
 * unique primary key.
 */
namespace DrateVex.Model
{
    using OpenNETCF.ORM;

    [Entity(KeyScheme.None)]
    public class BatchNumberTracking
    {
        [Field(Length = 20, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string OrderId { get; set; }

        [Field(Length = 255)]
        public string BatchDictionary { get; set; }
    }
}
