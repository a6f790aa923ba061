/*
 * Finds a location by barcode or location, lists locations with or without inactive ones, and
 * saves a batch.
 */
using System.Collections.Generic;
using DrateVex.Model;

namespace DrateVex.Services
{
    interface ILocations
    {
        LocationMaster FindByBarcodeOrLocation(string barcode);

        IList<LocationMaster> GetAll(bool includeInactive);

        void Save(IEnumerable<LocationMaster> locations);
    }
}
