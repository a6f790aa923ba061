/*
 * Records the user, update time and state of a transaction by id.
 */
namespace DrateVex.Model
{
    using System;
    using OpenNETCF.ORM;

    [Entity(KeyScheme.None)]
    public class TransactionLocking
    {
        /// <summary>
        /// State holds one of these values: 0 in progress, 1 success, 2 failed.
        /// </summary>
        public const int IN_PROGRESS = 0;
        public const int SUCCESS = 1;
        public const int FAILED = 2;

        [Field(Length = 100, AllowsNulls = false, RequireUniqueValue = true, IsPrimaryKey = true)]
        public string TransactionId { get; set; }

        [Field(Length = 50, AllowsNulls = false)]
        public string OrderUser { get; set; }

        [Field]
        public DateTime Updated { get; set; }

        [Field(AllowsNulls = false)]
        public int State { get; set; }
    }
}
