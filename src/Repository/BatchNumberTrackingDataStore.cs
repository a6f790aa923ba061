/*
 * Keeps one batch-counter string per order id in a SQLite file named by AppInfo, reading and
 * upserting BatchNumberTracking records.
 */
namespace DrateVex.Repository {
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
 
    using OpenNETCF.ORM;
    
    using DrateVex.Model;
    using DrateVex.Config;

    public class BatchNumberTrackingDataStore{

        /// <summary>
        /// Each call opens a new store and creates or updates its schema, so the caller must
        /// dispose it, as Find and Update do with using.
        /// </summary>
        SQLiteDataStore GetStore() {
            var store = new SQLiteDataStore(AppInfo.BatchTrackingFileName);
            store.AddType<BatchNumberTracking>();
            store.CreateOrUpdateStore();

            return store;
        }

        public string Find(string order) {
            using (var store = GetStore()) {
                var data = store.Select<BatchNumberTracking>(order);
                // A missing record yields an empty string rather than null.
                return data == null ? "" : data.BatchDictionary;
            }
        }

        public void Update(string order, string values) {
            using (var store = GetStore()) {
                var data = store.Select<BatchNumberTracking>(order);
                if (data != null) {
                    data.BatchDictionary = values;
                    store.Update(data);
                }
                else {
                    store.Insert(new BatchNumberTracking() { OrderId = order, BatchDictionary = values });
                }
            }
        }
    }
}
