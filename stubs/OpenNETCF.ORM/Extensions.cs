// Stand-in for OpenNETCF.ORM (not served by any registry), written from the program's callers
// (src/ModelAdapter, src/DbAdapter/FireBirdDbAdapter.cs, src/Repository): the store's helper methods.
using System;
using System.Collections.Generic;

namespace OpenNETCF.ORM
{
    public static class Extensions
    {
        /// <summary>Creates the file and the tables of every entity that are missing; adds missing columns.</summary>
        public static void CreateOrUpdateStore(this SQLiteDataStore store)
        {
            store.CreateOrUpdate();
        }

        /// <summary>Inserts every item; with insertReferences also the rows held in their Reference properties.</summary>
        public static void BulkInsert<T>(this SQLiteDataStore store, IEnumerable<T> items, bool insertReferences = false)
        {
            foreach (var item in items)
            {
                store.Insert(item);
                if (!insertReferences)
                    continue;
                foreach (var reference in store.Entities.ByType[item.GetType()].References)
                {
                    var rows = reference.PropertyInfo.GetValue(item, null) as System.Collections.IEnumerable;
                    if (rows != null)
                        foreach (var row in rows)
                            store.Insert(row);
                }
            }
        }

        /// <summary>The items as an array of elementType.</summary>
        public static object ConvertAll(List<object> items, Type elementType)
        {
            var array = Array.CreateInstance(elementType, items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(items[i], i);
            return array;
        }
    }
}
