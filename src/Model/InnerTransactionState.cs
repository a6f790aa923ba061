/*
 * Stores a state text of up to 2048 characters per transaction id, both required.
 */
namespace DrateVex.Model
{
    using OpenNETCF.ORM;

    [Entity(KeyScheme.None)]
    public class InnerTransactionState
    {
        [Field(Length = 100, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string TransactionId { get; set; }

        [Field(Length = 2048, AllowsNulls = false)]
        public string State { get; set; }
    }
}
