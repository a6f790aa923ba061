/*
 * Stores each transaction's processing state and user, plus a saved list of inner states, in the
 * local store, with both keyed by the transaction id. Set refuses to start a transaction twice.
 * The inner-state methods turn a collection into one ';'-joined string and back, and they swallow
 * every exception, so a failed read or write never reaches the caller.
 */
using System;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.Interfaces.Model;
using DrateVex.Services;


namespace DrateVex.Repository
{
    public class TransactionStore : ITransaction
    {
        private SQLiteDataStore CreateStore()
        {
            var store = new SQLiteDataStore(AppInfo.LocalStoreFileName);

            store.AddType(typeof(TransactionLocking));
            store.AddType(typeof(InnerTransactionState));
            store.CreateOrUpdateStore();

            return store;
        }

        public void Set(string transactionId, int state, string user)
        {
            using (var store = CreateStore())
            {
                var entity = store.Select<TransactionLocking>(transactionId);
                if (entity == null)
                {
                    // The first Set for an id stores any state as given, including IN_PROGRESS,
                    // without checks.
                    store.Insert(new TransactionLocking { OrderUser = user, TransactionId = transactionId, State = state, Updated = DateTime.Now });
                }
                else
                {
                    // IN_PROGRESS starts work on a transaction. Starting again while the row is
                    // still IN_PROGRESS or already SUCCESS is refused, and every other state change
                    // overwrites the row.
                    if (state == TransactionLocking.IN_PROGRESS && entity.State == TransactionLocking.IN_PROGRESS)
                        throw new Exception("Same transaction already in progress...");

                    if (state == TransactionLocking.IN_PROGRESS && entity.State == TransactionLocking.SUCCESS)
                        throw new Exception("Transaction already processed. Please reset picking and refresh order.");

                    entity.State = state;
                    entity.OrderUser = user;
                    entity.Updated = DateTime.Now;
                    store.Update(entity);
                }
            }
        }

        public void ReadInnerState(string transactionId, IInternalStateCollection states)
        {
            try
            {
                using (var store = CreateStore())
                {
                    var item = store.Select<InnerTransactionState>(transactionId);
                    if (item != null)
                    {
                        // Empty entries are kept, so a stored empty string adds one empty entry.
                        // An entry that itself contains ';' comes back split into pieces.
                        var entries = (item.State ?? "").Split(';');
                        foreach(var entry in entries)
                            states.Add(entry);
                    }
                }
            }
            catch { }
        }

        public void SetInnerState(string transactionId, IInternalStateCollection states)
        {
            try
            {
                using (var store = CreateStore())
                {
                    // This method only inserts. ClearInnerState is the method that removes a row
                    // stored earlier under the same id.
                    store.Insert(new InnerTransactionState { TransactionId = transactionId, State = string.Join(";", states.Get()) });
                }
            }
            catch { }
        }

        public void ClearInnerState(string transactionId)
        {
            try
            {
                using (var store = CreateStore())
                {
                    // The row is deleted by key, and any failure is ignored.
                    store.Delete<InnerTransactionState>(transactionId);
                }
            }
            catch { }
        }
    }
}
