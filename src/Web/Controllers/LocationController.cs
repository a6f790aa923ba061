/*
 * Provides web pages to list, edit, export and bulk-import location settings held by an ILocations
 * store obtained from Resolver. Records are identified by a hash from Utility.Hash, and every
 * lookup reloads the full list with GetAll(true) and matches on that hash. Edits and imports copy
 * a fixed set of fields onto the stored LocationMaster and save it back.
 */
namespace DrateVex.Web.Controllers {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Mime;
    using System.Web;
    using System.Web.Mvc;

    using DrateVex.Model;
    using DrateVex.Services;
    using DrateVex.Web.Helper;
    using DrateVex.Web.ViewModel;

    [Authorize]
    public class LocationController: Controller {
        private ILocations store;

        public LocationController() {
            store = Resolver.Resolve<ILocations>();
        }
        
        //
        // GET: /Location/
        public ActionResult Index() {
            var locations = store.GetAll(true).Select(t => new LocationViewModel(t)).ToList();
            return View(locations);
        }

        //
        // GET: /Location/Edit/5
        public ActionResult Edit(string id = null) {
            // The id parameter is matched against the hash of each stored Location, so a null or
            // unknown id finds nothing and returns 404.
            LocationMaster locationMaster = store.GetAll(true).Where(t => Utility.Hash.Calculate(t.Location) == id).FirstOrDefault();
            if(locationMaster == null) {
                return HttpNotFound();
            }

            ViewBag.LocationFlags = Extensions.ToSelectListAll(LocationFlags.User | LocationFlags.Zone); 
            return View(new LocationViewModel(locationMaster));
        }

        //
        // POST: /Location/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(LocationViewModel item) {
            if(ModelState.IsValid) {
                Save(item);
                return RedirectToAction("Index");
            }
            return View(item);
        }

        // GET: /Location/Export
        public ActionResult Export() {
            // The CSV is written to an in-memory stream, flushed, then rewound to position zero so
            // that File streams it from the start. Without the rewind the response body would be
            // empty.
            var tw = new StreamWriter(new MemoryStream());
            var cd = new ContentDisposition() { FileName = "locations.csv", Inline = false };
            Response.AppendHeader("Content-Disposition", cd.ToString());

            var data = store.GetAll(true).Select(t => new LocationViewModel(t));
            new CsvExport<LocationViewModel>().Write(tw, data, ",");
            tw.Flush();
            tw.BaseStream.Position = 0;
            return File(tw.BaseStream, "text/csv");
        }

        private string ImportLocationFile(HttpPostedFileBase FileUpload) {
            var importedRecords = new List<LocationViewModel>();
            var csvImport = new CsvImport<LocationViewModel>();
            var validRecords = new List<LocationViewModel>();
            var invalidRecordCounter = 0; 
            var updated = 0;
            try {
                // Every parsed row is collected first, and matching and field copying happen only
                // after the whole file has been read.
                csvImport.Import(new StreamReader(FileUpload.InputStream), (record, columnFields) => { 
                        importedRecords.Add(record); 
                     });

                var data = store.GetAll(true).Select(t1 => new LocationViewModel(t1)).ToList();

                // Any id read from the file is overwritten by the hash of MakeLocation(warehouse,
                // location), and matching below compares it with each stored view model's Id.
                importedRecords.ForEach(t1 => { t1.Id = Utility.Hash.Calculate(LocationHelper.MakeLocation(t1.Warehouse, t1.Location)); });

                foreach(var record in importedRecords) {
                    var rec = data.Where(t1 => t1.Id == record.Id).FirstOrDefault();
                    // Rows with no stored match are only counted and never inserted, and the count
                    // is reported in the result message.
                    if(rec == null) {
                        invalidRecordCounter++;
                        continue;
                    }

                    // Only the properties listed in csvImport.propertyNames are copied from the
                    // imported row onto the matched stored view model, so all other properties
                    // keep their stored values.
                    foreach(var field in csvImport.propertyNames.Keys) {
                        var prop = typeof(LocationViewModel).GetProperty(field);
                        prop.SetValue(rec, prop.GetValue(record, null), null);
                    }
                    validRecords.Add(rec);
                }
            } catch(Exception e) {
                // Any parse or match failure is rethrown with a readable message that Import shows
                // through TempData. Nothing has been saved at this point.
                throw new Exception(String.Format("An error occurred processing file.\nError:{0}", e.Message));
            }

            try {
                // updated counts only the records that Save found different and actually wrote, so
                // a file of unchanged rows reports zero.
                updated += Save(validRecords);
            } catch (Exception e) {
                throw new Exception(String.Format("An error occurred while saving imported data. \nError:{0}", e.Message));
            }

            if (invalidRecordCounter > 0)
            {
                // For example, 10 rows with 3 unmatched and 2 unchanged give "Imported 5
                // record(s). 3 record(s) ...".
                return String.Format("Imported {0} record(s). {1} record(s) is/are not in the list and could not be imported (no matching warehouse/location).", updated, invalidRecordCounter);
            }

            return String.Format("Imported {0} record(s).", updated);


        }

        private bool IsEqual(LocationViewModel t, LocationViewModel record) {
            return t.Warehouse.Trim() == record.Warehouse.Trim() && t.Location.Trim() == record.Location.Trim();
        }

        // POST: /Location/Import
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Import(HttpPostedFileBase file) {
            // A missing or zero-length upload is rejected with an error message. In every case the
            // user is redirected to the index, where TempData carries the outcome.
            if(file != null && file.ContentLength > 0) {
                try {
                    TempData["success"] = ImportLocationFile(file);
                } catch(Exception e) {
                    TempData["error"] = e.Message;
                }
            }
            else {
                TempData["error"] = "Invalid request. Please select a valid file";
            }
            return RedirectToAction("Index");
        }


        internal void Save(LocationViewModel model) {

            // Finds the stored record by the same hash of Location that Edit uses. Only the ignore
            // flag, flags, barcode, physical location, sequence and dimensions are overwritten.
            var locationMaster = store.GetAll(true).Where(t => Utility.Hash.Calculate(t.Location) == model.Id).FirstOrDefault();
            locationMaster.Ignore = model.Ignore;
            locationMaster.Flags = model.Flags;
            locationMaster.Barcode = model.Barcode;
            locationMaster.PhysicalLocation = model.PhysicalLocation;
            locationMaster.Sequence = model.Sequence;

            locationMaster.Height = model.Height;
            locationMaster.Width = model.Width;
            locationMaster.Depth = model.Depth;
            
            store.Save(new[] { locationMaster });
        }

        private int Save(IEnumerable<LocationViewModel> models) {
            var data = store.GetAll(true);
            List<LocationMaster> results = new List<LocationMaster>();
            foreach(var model in models) {
                var locationMaster = data.Where(t => Utility.Hash.Calculate(t.Location) == model.Id).FirstOrDefault();

                if(!model.Equals(locationMaster)) {   // same values? no need to save.
                    locationMaster.Ignore = model.Ignore;
                    locationMaster.Flags = model.Flags;
                    locationMaster.Barcode = model.Barcode;
                    locationMaster.PhysicalLocation = model.PhysicalLocation;
                    locationMaster.Sequence = model.Sequence;
                    
                    locationMaster.Height = model.Height;
                    locationMaster.Width = model.Width;
                    locationMaster.Depth = model.Depth;
                    results.Add(locationMaster);
                }
            }
            // All changed records go to the store in one Save call, and their count is what the
            // import reports.
            store.Save(results);
            return results.Count;
        }
    }
}
