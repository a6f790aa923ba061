/*
 * Hands out increasing integers for each named generator, with the counters kept in the local
 * store. A generator seen for the first time is created at 1000, so its first call returns 1001
 * and the next returns 1002.
 */
using System;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.Services;


namespace DrateVex.Repository
{
    public class GeneratorStore : IGenerator
    {
        private SQLiteDataStore GetStore()
        {
            var store = new SQLiteDataStore(AppInfo.LocalStoreFileName);
            store.AddType(typeof(Generator));
            store.CreateOrUpdateStore();
            return store;
        }
        public int GetGenerator(string generator)
        {
            using (var store = GetStore())
            {
                var item = store.Select<Generator>(generator);
                if (item == null)
                {
                    store.Insert(new Generator { GeneratorId = generator, Counter = 1000, LastUpdated = DateTime.Now });
                }

                // The row is read again after the insert, so both paths share the same increment
                // and update.
                item = store.Select<Generator>(generator);
                item.Counter++;
                store.Update(item);
                return item.Counter;
            }
        }
    }
}
