/*
 * Exchanges scan-pack data between the main database, reached through Adapter, and portable
 * temporary store files. GetData fills a new store with the deliveries still awaiting packing.
 * When one delivery is selected, it also adds that delivery's open lines, their item masters, its
 * cartons and the picked stock not yet packed, then returns the file's bytes. ProcessPickings
 * reads scanned pick lines back from such bytes, and ProcessLines writes them as pack rows and,
 * when configured, carton assignments. GetOrderData computes what remains to pack from pickings
 * minus existing packs, so it serves both for the export and for checking whether a delivery is
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DrateVex.Model;
using OpenNETCF.ORM;

namespace DrateVex.ModelAdapter
{
    /// <summary>
    /// All database access goes through the Adapter passed to the base class, and statements are
    /// parameterised through CreateParameter.
    /// </summary>
    internal class ScanPackAdapter : BaseAdapter
    {
        internal ScanPackAdapter(DbAdapter.IDbAdapter a) : base(a)
        {
        }

        /// <summary>
        /// Selects headers in InPicking status whose picking is Complete and packing is not, and
        /// that have at least one Picked item-code line with a positive delivery quantity, ordered
        /// by delivery number; every GetData result carries this list whether or not a delivery is
        /// selected.
        /// </summary>
        public ScanPackHeader[] GetUnpackedSalesDeliveries()
        {
            return Adapter.PopulateData<ScanPackHeader>(@"
                SELECT SALESDELIVERYHEADER.* FROM SALESDELIVERYHEADER  
                    where  (DELIVERYSTATUS = 'InPicking')  
                            AND((select count(*) from SALESDELLINES where SALESDELIVERYHEADER.DeliveryNo= SALESDELLINES.DeliveryNo AND  SALESDELLINES.DeliveryQty > 0.0000 AND SALESDELLINES.LineStatus = 'Picked' AND SALESDELLINES.CodeType = 'Item Code') > 0)                        
                            --AND(SALESDELIVERYHEADER.OrderNumber IN (select SALESHEADER.OrderNumber from SALESHEADER where  (SALESHEADER.ORDERSTATUS  = 'InProgress')))
                    AND( PICKEDSTATUS = 'Complete')                            
                    AND( PACKEDSTATUS <> 'Complete')
                    order by deliveryno ASC
                ");
        }


        /// <summary>
        /// Both delivery number and order number must match; zero-quantity lines and rows whose
        /// CodeType is not Item Code are left out.
        /// </summary>
        public ScanPackLine[] GetOrderLines(string order, int deliveryid)
        {
            return Adapter.PopulateData<ScanPackLine>(
                @"SELECT * from SALESDELLINES where deliveryno = @id  and  OrderNumber = @order and DeliveryQty > 0 AND CodeType = 'Item Code'", CreateParameter("@id", deliveryid), CreateParameter("@order", order));
        }

        /// <summary>
        /// Unlike the lines query, this has no quantity or status filter, so every picking row of
        /// the delivery comes back.
        /// </summary>
        public ScanPackLinePickings[] GetOrderPickings(string order, int deliveryid)
        {
            return Adapter.PopulateData<ScanPackLinePickings>(
                @"SELECT * from SALESDELLINESPICKED where deliveryno = @id  and  OrderNumber = @order", CreateParameter("@id", deliveryid), CreateParameter("@order", order));
        }

        /// <summary>
        /// Reads the rows AddLine inserts, so packs recorded by earlier ProcessLines calls count
        /// toward what is already packed.
        /// </summary>
        public ScanPackLinePacks[] GetOrderPacks(string order, int deliveryid)
        {
            return Adapter.PopulateData<ScanPackLinePacks>(
                @"SELECT * from OSTDEF_BCR_SCANPACK where deliveryno = @id  and  OrderNo = @order", CreateParameter("@id", deliveryid), CreateParameter("@order", order));
        }

        /// <summary>
        /// Absolute tolerance of 0.0001: 5.00005 and 5 count as equal, 5.001 and 5 do not.
        /// </summary>
        public bool AlmostEquals(double double1, double double2)
        {
            return Math.Abs(double1 - double2) <= 0.0001;
        }

        public Carton[] GetCartonsForOpenSalesDeliveries(int deliveryid)
        {
            return Adapter.PopulateData<Carton>( @"
                  select * from OSTDEF_CARTONS where DeliveryNo = @id ", CreateParameter("@id", deliveryid));
        }

        /// <summary>
        /// Merges unpacked pickings that share item code, serial, expiry, batch, revision, grade,
        /// colour, size and pick unit into one inventory row with summed quantity; for example,
        /// pickings of 3 and 2 from the same batch give one row of 5, while a different batch gives
        /// its own row.
        /// </summary>
        IEnumerable<Inventory> CreateInventory(IEnumerable<ScanPackLinePickings> pickings)
        {
           // The query is deferred; GetOrderData materialises it with ToArray, so PickedQty is
           // read after it has been reduced to the unpacked remainder.
           return (from x in pickings
                    group x
                        by new
                        {
                            x.LineCode,
                            x.SerialNo,
                            x.ExpiryDate,
                            x.BatchNo,
                            x.RevisionNo,
                            x.ItemGrade,
                            x.ItemColour,
                            x.ItemSize,
                            x.PickUnit
                        }
                    into x
                    select new Inventory
                        {
                            ItemCode = x.Key.LineCode,
                            SerialNo = x.Key.SerialNo,
                            ExpiryDate = x.Key.ExpiryDate,
                            BatchNo = x.Key.BatchNo,
                            RevisionNo = x.Key.RevisionNo,
                            ItemGrade = x.Key.ItemGrade,
                            ItemColour = x.Key.ItemColour,
                            ItemSize = x.Key.ItemSize,
                            InventoryUnit = x.Key.PickUnit,
                            InventoryQty = x.ToList().Sum(y => y.PickedQty)
                        });

        }

        /// <summary>
        /// A null or empty order name exports only the delivery headers; a name that parses to a
        /// nonzero delivery id also exports that delivery's detail.
        /// </summary>
        public byte[] GetData(string fullorderid)
        {
            var items = new ItemMaster[] {};
            var lines = new ScanPackLine[] {};
            var inventory = new Inventory[] {};
            // A GUID file name in the temp folder keeps concurrent exports from sharing a file.
            var dbpath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            var deliveryid = 0;
            var orderId = "";

            if (!string.IsNullOrEmpty(fullorderid))
            {
                SalesDeliveryHeader.ParseFullOrderName(fullorderid, out orderId, out deliveryid);
            }

            var deliveries = GetUnpackedSalesDeliveries();

            // A delivery id of 0 skips all per-delivery queries, so items, lines and inventory
            // stay as empty arrays.
            if (deliveryid != 0)
            {

                GetOrderData(orderId, deliveryid, out lines, out inventory);

                var itemAdapter = new ItemMasterAdapter(Adapter);

                // Item masters are fetched only for the distinct item codes of lines that still
                // have quantity left to pack.
                items =
                    itemAdapter
                        .GetItems(lines.Select(l => l.LineCode).Distinct()
                        )
                        .ToArray();
            }
            // Removes any leftover file at the path before the store is created there.
            if (File.Exists(dbpath)) File.Delete(dbpath);

            var store = GetStore(dbpath);
            // All inserts run in one transaction; the store is committed and disposed before the
            // bytes are read, so the file is complete and released when it is read back.
            store.BeginTransaction();
            
            store.BulkInsert(deliveries);
            store.BulkInsert(items);
            store.BulkInsert(lines);

            if (deliveryid != 0)
                store.BulkInsert(GetCartonsForOpenSalesDeliveries(deliveryid));

            var itemMasterAdapter = new ItemMasterAdapter(Adapter);
            // Writes item reference data into the same store while the transaction is still open,
            // so it is committed together with the rest.
            itemMasterAdapter.FillItemReferencesNoInventory(store, items);

            store.BulkInsert(inventory);
            store.Commit();
            store.Dispose();
            
            var r = Adapter.GetBytesFromFile(dbpath);

            // The temporary file is deleted only after its bytes are in memory.
            File.Delete(dbpath);
            return r;
            
        }

        /// <summary>
        /// For each line, sums the quantities picked and packed to set RequiredQty, keeps only
        /// lines with something left, and collects the unpacked remainder of each picking as
        /// inventory.
        /// </summary>
        void GetOrderData(string orderid, int deliveryid, out ScanPackLine[] lines, out Inventory[] inventory)
        {
            var unpacked = new List<ScanPackLinePickings>();

            lines = GetOrderLines(orderid, deliveryid);

            // Pickings are keyed by HeaderSysUniqueId, which is matched against a line's
            // SysUniqueId, tying each picking to its delivery line.
            var pickings =
                GetOrderPickings(orderid, deliveryid)
                    .GroupBy(p => p.HeaderSysUniqueId)
                    .ToDictionary(g => g.Key, g => g.ToArray());

            // Packs are keyed by PickSysId, which is matched against a picking's SysUniqueId,
            // tying each pack row to the picking it was scanned from.
            var packs =
                GetOrderPacks(orderid, deliveryid)
                    .GroupBy(p => p.PickSysId)
                    .ToDictionary(g => g.Key, g => g.ToArray());

            double picked;
            double packed;
            double packedQty;

            foreach (var line in lines)
            {
                picked = 0;
                packed = 0;

                // A line with no picking row keyed by its SysUniqueId has nothing picked, so
                // nothing to pack.
                foreach (var p in pickings.ContainsKey(line.SysUniqueId) ? pickings[line.SysUniqueId] : new ScanPackLinePickings[0])
                {
                    picked += p.PickedQty;
                    // Reset for each picking so the unpacked check below compares this picking
                    // only with its own packs.
                    packedQty = 0;

                    if (packs.ContainsKey(p.SysUniqueId))
                    {
                        packedQty = packs[p.SysUniqueId].Sum(pack => pack.Qty);
                        packed += packedQty;
                    }

                    // A picking that is not fully packed is kept, with PickedQty reduced to what
                    // is left; for example, picked 10 and packed 4 leaves 6. Fully packed pickings
                    // are dropped from inventory.
                    if (!AlmostEquals(packedQty , p.PickedQty))
                    {
                        p.PickedQty = p.PickedQty - packedQty;
                        unpacked.Add(p);
                    }

                }

                // Remaining quantity is total picked minus total packed over all pickings of the
                // line, e.g. pickings 10 and 5 with 10 packed give 5; totals that are AlmostEquals
                // leave 0.
                line.RequiredQty = AlmostEquals(picked, packed) ? 0 : picked - packed;

            }


            // Lines that are fully packed, or whose packed quantity exceeds the picked quantity (a
            // negative remainder), are removed.
            lines = lines.Where(l => l.RequiredQty > 0).ToArray();

            inventory = CreateInventory(unpacked).ToArray();

        }

        /// <summary>
        /// Writes the uploaded bytes to a temporary file and opens it as a SQLite store. It reads
        /// the pick lines for the order and passes them to ProcessLines, which updates the main
        /// database.
        /// </summary>
        internal void ProcessPickings(string fullorderid, byte[] data, string user)
        {
            string orderid;
            int deliveryid;
            ScanPackPickLines[] linepicks;

            SalesDeliveryHeader.ParseFullOrderName(fullorderid, out orderid, out deliveryid);
            
            var dbpath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            File.WriteAllBytes(dbpath, data);

            var store = new SQLiteDataStore(dbpath) {ConnectionBehavior = ConnectionBehavior.Cached};
            try
            {
                // Types are registered and the store is created or updated first, so the entity
                // tables exist and match before Select reads them.
                store.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());
                store.CreateOrUpdateStore();

                // Only OrderNumber filters the rows; the delivery id is passed on to ProcessLines
                // separately.
                linepicks = store.Select<ScanPackPickLines>("OrderNumber", orderid, false).ToArray();
                ProcessLines(linepicks, orderid, deliveryid, user);
            }
            finally
            {
                // The finally block disposes the store and deletes the file even when ProcessLines
                // throws, but only after any database writes have already been made.
                store.Dispose();
                File.Delete(dbpath);
            }
        }

        /// <summary>
        /// Checks that the delivery exists and can take packing, inserts one pack row per line, and
        /// optionally records carton contents. It then recomputes what remains to mark the delivery
        /// packed, and marks it shipped when that setting is on.
        /// </summary>
        void ProcessLines(ScanPackPickLines[] lines, string orderid, int deliveryid, string user)
        {
            
            var order =
                Adapter.PopulateData<SalesDeliveryHeader>("select * from SalesDeliveryHeader where DeliveryNo=@delno",
                                                          CreateParameter("@delno", deliveryid));

            // The header is looked up by delivery number alone, and anything other than exactly
            // one match is rejected.
            if (order.Length != 1)
            {
                throw new Exception("Invalid delivery order specified!");
            }

            // Only InPicking or Planned deliveries accept pack entries; every other status stops
            // the work before anything is inserted.
            if (order[0].DeliveryStatus != "InPicking" && order[0].DeliveryStatus != "Planned")
            {
                throw new Exception("The specified order is not available for packing! \nStatus:" +
                                    order[0].DeliveryStatus);
            }

            foreach (var line in lines)
            {
                try
                {
                    AddLine(line);
                }
                catch (Exception e)
                {
                    // A database error whose message starts with ORDERLINECLOSEDFORENTRIES becomes
                    // a message naming the item and line; any other error is rethrown unchanged
                    // with throw, which keeps its stack trace.
                    if (e.Message.StartsWith("ORDERLINECLOSEDFORENTRIES"))
                    {
                        throw new Exception(string.Format("Unable to process item {0} Line number {1} as it has already been processed!\nIt could be that somebody else already processed it!", line.ItemCode, line.LineNumber));
                    }
                    throw;
                }
            }

            if (Config.ProgramSettings.Instance.ScanPack_UseCartonLabels)
            {
                UpdateCartons(lines);
            }

            // Runs after the inserts, so the new pack rows already count as packed when
            // GetOrderData recomputes the remaining quantities.
            if (IsOrderPacked(orderid, deliveryid))
            {
                MarkOrderAsPacked(orderid, deliveryid, user);
            }

            // Runs whenever the setting is on, whether or not the check above found the delivery
            // fully packed.
            if (Config.ProgramSettings.Instance.ScanPack_MarkOrderAsShipped)
            {
                MarkOrderAsShipped(orderid, deliveryid, user);
            }

        }

        /// <summary>
        /// True when GetOrderData leaves no line with a positive remaining quantity; the inventory
        /// result is ignored.
        /// </summary>
        bool IsOrderPacked(string orderid, int deliveryid )
        {
            ScanPackLine[] lines;
            Inventory[] inventory;
            GetOrderData(orderid, deliveryid, out lines, out inventory);

            return lines.Count() == 0;
        } 

        /// <summary>
        /// Each scanned pick line becomes one pack row, and its PICKSYSID is what GetOrderData
        /// later matches against a picking's SysUniqueId.
        /// </summary>
        void AddLine(ScanPackPickLines line)
        {
            var qry = @"
                INSERT INTO  OSTDEF_BCR_SCANPACK
                        (ORDERNO,  DELIVERYNO,  LINECODE,  LINESYSID,  ENTRYTYPE,  EMPLOYEE,  BCR,  PICKID,  QTY,  PICKSYSID,  CARTON ) 
                VALUES  (@ORDERNO,  @DELIVERYNO,  @LINECODE,  @LINESYSID,  @ENTRYTYPE,  @EMPLOYEE,  @BCR,  @PICKID,  @QTY,  @PICKSYSID,  @CARTON);";

            // Debug.WriteLine is conditional on DEBUG, so this only logs the SQL text in debug
            // builds.
            System.Diagnostics.Debug.WriteLine(qry);

            Adapter.ExecuteNonQuery(qry
                                    ,
                                    CreateParameter("@ORDERNO", line.OrderNumber),
                                    CreateParameter("@DELIVERYNO", line.DeliveryNo),
                                    CreateParameter("@LINECODE", line.ItemCode),
                                    CreateParameter("@LINESYSID", line.LineSysId),
                                    CreateParameter("@ENTRYTYPE", line.PickEntry),
                                    CreateParameter("@EMPLOYEE", line.Employee),
                                    CreateParameter("@BCR", line.Bcr),
                                    CreateParameter("@PICKID", line.Id),
                                    CreateParameter("@QTY", line.Qty),
                                    CreateParameter("@PICKSYSID", line.PickSysId),
                                    CreateParameter("@CARTON", line.Carton)
                );


        }


        void MarkOrderAsShipped(string orderid, int deliveryid, string user)
        {
            var shipqry = @"update SALESDELIVERYHEADER set DELIVERYSTATUS = 'Shipped' where ORDERNUMBER=@o and DELIVERYNO=@d";

            Adapter.ExecuteNonQuery(shipqry
                                    ,
                                    CreateParameter("@o", orderid),
                                    CreateParameter("@d", deliveryid)
                );
        }

        /// <summary>
        /// Sets PackedStatus to Complete and stamps the packer and the server's local time on the
        /// header matching both order and delivery.
        /// </summary>
        void MarkOrderAsPacked(string orderid, int deliveryid, string user)
        {
            var updateheadqry = @"update SALESDELIVERYHEADER set PackedStatus = 'Complete' , PackedBy = @packer, PackedDateAndTime=@packed where ORDERNUMBER=@o and DELIVERYNO=@d";

            Adapter.ExecuteNonQuery(updateheadqry
                                    ,
                                    CreateParameter("@packer", user),
                                    CreateParameter("@packed", DateTime.Now),
                                    CreateParameter("@o", orderid),
                                    CreateParameter("@d", deliveryid)
                );
        }

     

        void UpdateCartons(IEnumerable<ScanPackPickLines> lines)
        {
            var cartons = new Dictionary<string, List<ScanPackPickLines>>();

            foreach (var line in lines)
            {
                // A null Carton value makes the dictionary lookup throw an ArgumentNullException.
                if(!cartons.ContainsKey(line.Carton))
                {
                    cartons[line.Carton] = new List<ScanPackPickLines>();
                }

                cartons[line.Carton].Add(line);
            }

            foreach (var sscc in cartons.Keys)
            {
                // Reset for each carton, so the same delivery line packed into two cartons gets a
                // row in each.
                var done = new HashSet<double>();
                
                foreach (var line in cartons[sscc])
                {
                    if (done.Contains(line.LineSysId)) continue;

                    var totqty = cartons[sscc].Where(t => t.LineSysId == line.LineSysId).Sum(t => t.Qty);
                    done.Add(line.LineSysId);

                    // CARTONNO is the value Carton.Parse returns for the code, zero-padded to at
                    // least eight digits, while the full code goes in SSCCNO.
                    var parms = new[]
                                    {
                                        CreateParameter("@DELLINESYSID", line.LineSysId),
                                        CreateParameter("@LINECODE", line.ItemCode),
                                        CreateParameter("@CARTONNO", string.Format("{0:D8}",Carton.Parse(sscc))),
                                        CreateParameter("@CARTONQTY", totqty ),
                                        CreateParameter("@DELIVERYNO", line.DeliveryNo),
                                        CreateParameter("@ORDERNO", line.OrderNumber),
                                        CreateParameter("@PICKCONFSENT", 0),
                                        CreateParameter("@SSCCNO", sscc),
                                        CreateParameter("@TIEBREAKER", "")
                                    };
                    
                    Adapter.ExecuteNonQuery(@"
                                    INSERT INTO   OSTDEF_CARTONASSIGN(  DELLINESYSID,  LINECODE,  CARTONNO,  CARTONQTY,  DELIVERYNO,  ORDERNO,  PICKCONFSENT,  SSCCNO,  TIEBREAKER) 
                                    VALUES (  @DELLINESYSID,  @LINECODE,  @CARTONNO,  @CARTONQTY,  @DELIVERYNO,  @ORDERNO,  @PICKCONFSENT,  @SSCCNO,  @TIEBREAKER);    ",

                     parms);
                }

            }


        }

        /// <summary>
        /// Updates actual volume and weight on the delivery header, each only when its text is
        /// non-empty.
        /// </summary>
        internal void UpdateOrderVolumetricInfo(VolumeInfo v)
        {
            string orderid;
            int deliveryid;

            SalesDeliveryHeader.ParseFullOrderName(v.OrderNo, out orderid, out deliveryid); 

            if (!string.IsNullOrEmpty(v.Volume))
            {
                var orderqry = @"update SALESDELIVERYHEADER set ActualVolume = @volume where ORDERNUMBER=@o and DELIVERYNO=@d";
                
                // double.Parse uses the current culture and throws on text it cannot parse, so an
                // invalid volume stops the method before the weight is written.
                Adapter.ExecuteNonQuery(orderqry
                                        ,
                                        CreateParameter("@volume", double.Parse(v.Volume)),
                                        CreateParameter("@o", orderid),
                                        CreateParameter("@d", deliveryid)
                    );
            }

            if (!string.IsNullOrEmpty(v.Weight))
            {
                var qry = @"update SALESDELIVERYHEADER set ActualWeight = @weight where ORDERNUMBER=@o and DELIVERYNO=@d";

                Adapter.ExecuteNonQuery(qry
                                        ,
                                        CreateParameter("@weight", double.Parse(v.Weight)),
                                        CreateParameter("@o", orderid),
                                        CreateParameter("@d", deliveryid)
                    );
            }
        }

        /// <summary>
        /// Exercises a headers-only export, a single-delivery export, and a ProcessLines call with
        /// a hand-built pick line, which writes to the real database.
        /// </summary>
        public void Test()
        {
            GetData("");
            GetData("DO81018(67402)");
            var line = new ScanPackPickLines()
                           {
                               DeliveryNo = 67402,
                               OrderNumber = "DO81018",
                               ItemUnit = "Each",
                               LineNumber = 10,
                               ItemCode = "MESSAGE",
                               Qty = 1,
                               LineSysId = 26830333,
                               PickSysId = 27098452,
                               Id = 34,
                               Carton = "00123456780123456789",
                               PickEntry = "M",
                               Bcr = "1234677889987",
                               Employee = "GEORGE"
                           };
            
            ProcessLines(new ScanPackPickLines[] {line}, "DO81018", 67402, "GEORGE2");
        }
    }
}
