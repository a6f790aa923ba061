/*
 * Reads and creates location master rows and hands out pallet numbers from the PALLETNO counter.
 * Pallet barcodes can be registered as locations of their own.
 */
using DrateVex.Model;
using DrateVex.DbAdapter;
using DrateVex.Utility;
using OpenNETCF.ORM;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace DrateVex.ModelAdapter
{
    class LocationAdapter : BaseAdapter
    {
        internal LocationAdapter(IDbAdapter a) : base(a)
        {
        }

        internal LocationMaster[] Get()
        {
            return Adapter.Populate<LocationMaster>();
        }

        internal long GeneratePalletNumber()
        {
            return GetCounter("PALLETNO");
        }

        public bool LocationExists(string barcode)
        {
            return GetLocation(barcode) != null;
        }

        /// <summary>
        /// Matches on location code alone, across all warehouses; when several warehouses share the
        /// code, the first row returned is used.
        /// </summary>
        public LocationMaster GetLocation(string barcode)
        {
            LocationMaster[] lms = Adapter.PopulateWithCondition<LocationMaster>("Locationcode = @p", CreateParameter("@p", barcode));
            if (lms.Length == 0) return null;
            return lms[0];
        }


        public LocationMaster Find(string warehouse, string location)
        {
            LocationMaster[] lms = Adapter.PopulateWithCondition<LocationMaster>("Locationcode = @l AND Warehousecode=@w", 
                CreateParameter("@l", location),                 
                CreateParameter("@w", warehouse));

            if (lms.Length == 0) return null;
            return lms[0];
        }

        /// <summary>
        /// Does nothing for non-pallet barcodes or codes already present in any warehouse;
        /// otherwise the barcode is inserted as a location in warehouse 'Main' with group 'PALLET'.
        /// </summary>
        public void CheckAndCreatePalletLocation(string barcode)
        {
            if (!Pallet.IsPalletBarcode(barcode)) return;
            if (LocationExists(barcode)) return;
            Adapter.ExecuteNonQuery("insert into LOCATIONMASTER ( WAREHOUSECODE,LOCATIONCODE, LOCATIONDESCRIPTION, LOCATIONGROUP) VALUES ('Main', @p, 'Pallet Location', 'PALLET')", CreateParameter("@p", barcode));
        }

        /// <summary>
        /// Takes one counter value per pallet, so a count of 3 gives three numbers; zero or a
        /// negative count gives an empty array.
        /// </summary>
        internal long[] AllocatePalletNumbers(int count)
        {
            List<long> pallets = new List<long>();
            for(int i=0; i < count; i++)
            {
                pallets.Add(GeneratePalletNumber());
            }
            return pallets.ToArray();
        }

    }
}
