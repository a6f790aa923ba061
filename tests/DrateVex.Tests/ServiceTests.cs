/*
 * Runs the hosted web program end to end against sample ERP data. Most tests start a fresh Erp,
 * write its settings INI into the hosted program, and register a session token directly, so no
 * Login call is needed. GetData answers are base64-decoded and unzipped when zipped. Each is then
 * written to a temp SQLite file and queried through Rows, so results compare as pipe-joined
 * strings. Other web methods go through WebHost.Soap, and their effect is read back with
 * Erp.Scalar. Label tests also need a print server on port 8734, which is found or started once
 * per test run.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// The scanner downloads (GetData per module) and the other web methods, called through the
    /// hosted program on the sample ERP rows.
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// Device serial carried by every session from Start; the service names the device's client
        /// file after it, which ClientFile reads back.
        /// </summary>
        const string Serial = "SN12345678";
        /// <summary>
        /// Default extra INI text: the consolidation destination and replenish location. Tests that
        /// pass their own text replace it, so those sections are then absent.
        /// </summary>
        const string Settings = "[CONSOLIDATION]\nConsolidation_Dst_Location=Main:STAGING\n[REPLENISH]\nReplenish_Location=Main:REPLEN\n";

        /// <summary>
        /// Every test shares the one hosted program, so settings written by one test stay in force
        /// until the next Start rewrites them.
        /// </summary>
        static WebHost Web { get { return WebHost.Instance; } }

        /// <summary>
        /// A fresh ERP with the sample rows, the service pointed at it, and a session of Alice Smith.
        /// </summary>
        static Erp Start(out string token, string more = Settings, string user = "Alice Smith")
        {
            // A new database per test, so rows inserted or changed by one test never reach
            // another.
            var erp = new Erp();
            // The INI built from this ERP plus the extra text becomes the service settings, which
            // points the service at the fresh database.
            Web.WriteSettings(erp.Settings(more));
            // The session is put straight into application state, skipping Login and its licence
            // check. A null user leaves the session without an operator.
            token = Web.RegisterSession(Serial, user);
            return erp;
        }

        /// <summary>
        /// The order argument defaults to empty, which puts the modules that take one into list
        /// mode.
        /// </summary>
        static byte[] GetData(string token, string type, string order = "")
        {
            // Errors also come back base64-encoded, as the bytes of "ERROR:..." text, so tests
            // decode those bytes as ASCII instead of opening them.
            return Convert.FromBase64String(Web.Soap("GetData", "token", token, "type", type, "order", order));
        }

        /// <summary>
        /// The scanner package that GetData returned (a zip with one entry "data.dat", or the SQLite
        /// file itself), opened as a SQLite database.
        /// </summary>
        static SQLiteConnection Open(byte[] data)
        {
            // A leading "PK" marks a zip archive. Anything else is taken as the bare SQLite file,
            // which CompressDataTransfer=False produces.
            if (data[0] == 'P' && data[1] == 'K')
                using (var zip = new ZipArchive(new MemoryStream(data)))
                {
                    // The archive must hold exactly one entry, named data.dat, or the test fails
                    // here.
                    Assert.Equal(new[] { "data.dat" }, zip.Entries.Select(e => e.FullName));
                    var ms = new MemoryStream();
                    using (var s = zip.Entries[0].Open()) s.CopyTo(ms);
                    data = ms.ToArray();
                }
            // Fails early with a clear message when the bytes are error text rather than a
            // database.
            Assert.StartsWith("SQLite format 3", Encoding.ASCII.GetString(data, 0, 15));
            // A unique temp file per call, so two packages opened in one test don't collide.
            var file = Path.Combine(Path.GetTempPath(), "dratevex-pkg-" + Guid.NewGuid().ToString("N") + ".db");
            File.WriteAllBytes(file, data);
            var c = new SQLiteConnection("Data Source=" + file);
            c.Open();
            // The connection is returned open; callers dispose it through using.
            return c;
        }

        /// <summary>
        /// The rows of a query, each as its values joined with '|', in the order of the query.
        /// </summary>
        static string[] Rows(SQLiteConnection c, string sql)
        {
            var result = new List<string>();
            using (var cmd = new SQLiteCommand(sql, c))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    result.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture))));
            return result.ToArray();
        }

        static string[] Items(SQLiteConnection c)
        {
            // Sorted item codes, used to check that each package carries just the items its own
            // rows refer to.
            return Rows(c, "select ItemCode from ItemMaster order by ItemCode");
        }

        static string ClientFile(string serial)
        {
            // The service keeps one file per device serial in the settings folder; tests look in
            // it for "LastAction=" and "User=" lines.
            return Path.Combine(Web.SettingsFolder, serial + ".client");
        }

        // ---- GetData, one per module ----

        [Fact]
        public void ReceiveDownloadHoldsTheOpenPurchaseOrders()
        {
            string token;
            using (Start(out token))
            using (var c = Open(GetData(token, "ReceiveDbStore")))
            {
                // Only the open purchase order is packaged, with its two lines and their
                // allocations.
                Assert.Equal(new[] { "PO1001|Open" }, Rows(c, "select OrderNumber, OrderStatus from PurchaseHeader"));
                Assert.Equal(new[] { "1|WIDGET-100|100", "2|MILK-1L|48" }, Rows(c, "select LineNumber, LineCode, RemainingQty from PurchaseLines order by LineNumber"));
                Assert.Equal(2, Rows(c, "select * from PurchaseAllocations").Length);
                Assert.Equal(new[] { "MILK-1L", "WIDGET-100" }, Items(c));
                // The location list comes in full, nine rows in the sample data.
                Assert.Equal(9, Rows(c, "select * from LocationMaster").Length);
                // GetData records the module last downloaded in the device's client file.
                Assert.Contains("LastAction=ReceiveDbStore", File.ReadAllText(ClientFile(Serial)));
            }
        }

        [Fact]
        public void DispatchDownloadListsOpenDeliveriesAndHoldsOneDeliveryLines()
        {
            string token;
            using (Start(out token))
            {
                using (var c = Open(GetData(token, "DispatchDbStore")))
                {
                    // List mode: delivery headers only, with no lines.
                    Assert.Equal(new[] { "SO5001|7001" }, Rows(c, "select OrderNumber, DeliveryNo from SalesDeliveryHeader"));
                    Assert.Empty(Rows(c, "select * from SalesDelLines"));
                }
                // "SO5001(7001)" is the order number with its delivery number in parentheses; it
                // selects that one delivery and its lines.
                using (var c = Open(GetData(token, "DispatchDbStore", "SO5001(7001)")))
                {
                    Assert.Equal(new[] { "WIDGET-100|Each|10", "BOLT-M8|Box|1" }, Rows(c, "select LineCode, LineUnit, RemainingQty from SalesDelLines order by LineNumber"));
                    Assert.Equal(2, Rows(c, "select * from LineCategory").Length);
                    Assert.Equal(new[] { "BOLT-M8", "WIDGET-100" }, Items(c));
                }
                // An order without the "(delivery)" part is refused with error text instead of a
                // package.
                Assert.Equal("ERROR:Invalid order specified SO5001", Encoding.ASCII.GetString(GetData(token, "DispatchDbStore", "SO5001")));
            }
        }

        [Fact]
        public void ConsolidationDownloadHoldsOneHeaderAndTheOutstandingItems()
        {
            string token;
            using (var erp = Start(out token))
            {
                // Two stock rows at Main:STAGING, the consolidation destination from Settings,
                // adding up to 3 + 1 = 4 units of WIDGET-100.
                erp.Run("INSERT INTO INVENTORY (ITEMCODE, WAREHOUSECODE, LOCATIONCODE, INVENTORYUNIT, INVENTORYQTY) VALUES ('WIDGET-100', 'Main', 'STAGING', 'Each', 3);" +
                        "INSERT INTO INVENTORY (ITEMCODE, WAREHOUSECODE, LOCATIONCODE, INVENTORYUNIT, INVENTORYQTY) VALUES ('WIDGET-100', 'Main', 'STAGING', 'Each', 1);");
                using (var c = Open(GetData(token, "ConsolidationDbStore")))
                {
                    // Single() asserts there is exactly one header. Its number comes from the
                    // service, so the expected lines are built from it.
                    var header = Rows(c, "select OrderNumber from ConsolidationHeader").Single();
                    // StagingQty sums the destination stock: WIDGET-100 gets 3 + 1 = 4, while
                    // BOLT-M8 has no staging stock and gets 0.
                    Assert.Equal(new[] { header + "|BOLT-M8|1|0", header + "|WIDGET-100|6|4" },
                        Rows(c, "select OrderNumber, LineCode, RequiredQty, StagingQty from ConsolidationLines order by LineCode"));
                    Assert.Equal(new[] { "BOLT-M8", "WIDGET-100" }, Items(c));
                }
            }
        }

        [Fact]
        public void ConsolidationDownloadNeedsAnExistingDestination()
        {
            string token;
            // The destination Main:NOWHERE is not in the location master, so GetData answers with
            // error text that names it.
            using (Start(out token, "[CONSOLIDATION]\nConsolidation_Dst_Location=Main:NOWHERE\n"))
                Assert.Equal("ERROR:Invalid consolidation destination location specified. Loc:Main:NOWHERE", Encoding.ASCII.GetString(GetData(token, "ConsolidationDbStore")));
        }

        [Fact]
        public void TransferDownloadHoldsTheStockOfOneLocationOrOfAll()
        {
            string token;
            using (var erp = Start(out token))
            {
                // For transfers the order argument is "warehouse:location" and selects the stock
                // of that one location.
                using (var c = Open(GetData(token, "TransferDbStore", "Main:A-01-01")))
                {
                    Assert.Equal(new[] { "WIDGET-100|Main|A-01-01|5" }, Rows(c, "select ItemCode, WarehouseCode, LocationCode, InventoryQty from Inventory"));
                    Assert.Equal(new[] { "WIDGET-100" }, Items(c));
                }
                // An empty order packages the stock of every location, eight rows in the sample
                // data.
                using (var c = Open(GetData(token, "TransferDbStore", "")))
                {
                    Assert.Equal(8, Rows(c, "select * from Inventory").Length);
                    Assert.Equal(new[] { "BOLT-M8", "MILK-1L", "TSHIRT", "WIDGET-100" }, Items(c));
                }
                // This replaces the whole INI mid-test; the session lives in application state, so
                // the token stays valid. WarehouseVisibility=Main limits stock to that warehouse.
                Web.WriteSettings(erp.Settings("WarehouseVisibility=Main\n"));
                using (var c = Open(GetData(token, "TransferDbStore", "")))
                    Assert.Equal(new[] { "Main" }, Rows(c, "select distinct WarehouseCode from Inventory"));
            }
        }

        [Fact]
        public void GeneralDownloadHoldsActiveEmployeesAndLocationsUncompressedWhenAsked()
        {
            string token;
            // CompressDataTransfer=False makes GetData return the bare SQLite file rather than a
            // zip.
            using (Start(out token, "CompressDataTransfer=False\n"))
            {
                var data = GetData(token, "GeneralDbStore");
                Assert.NotEqual((byte)'P', data[0]);
                using (var c = Open(data))
                {
                    // Only active employees are packaged, with their names and employee numbers.
                    Assert.Equal(new[] { "Alice Smith|E001", "Bob Jones|E002" }, Rows(c, "select ResourceName, ResourceNumber from ResourceMaster order by ResourceName"));
                    Assert.Equal(9, Rows(c, "select * from LocationMaster").Length);
                }
            }
        }

        [Fact]
        public void PutAwayDownloadHoldsTheStockOfTheLocation()
        {
            string token;
            using (Start(out token))
            using (var c = Open(GetData(token, "PutAwayDbStore", "Main:B-01-01")))
            {
                // Put-away has a single fixed header rather than one per order.
                Assert.Equal(new[] { "PUTAWAY" }, Rows(c, "select OrderNumber from PutAwayHeader"));
                // Rows without a batch show an empty BatchNo.
                Assert.Equal(new[] { "MILK-1L|B-01-01|36|B1002", "TSHIRT|B-01-01|10|", "WIDGET-100|B-01-01|50|" },
                    Rows(c, "select ItemCode, LocationCode, InventoryQty, BatchNo from PutAwayLine order by ItemCode"));
                Assert.Equal(new[] { "MILK-1L", "TSHIRT", "WIDGET-100" }, Items(c));
            }
        }

        [Fact]
        public void StocktakeDownloadHoldsTheCountsInProgress()
        {
            string token;
            using (Start(out token))
            using (var c = Open(GetData(token, "StocktakeDbStore")))
            {
                // Only counts whose status is InProgress are packaged.
                Assert.Equal(new[] { "6001|InProgress" }, Rows(c, "select CountNo, CountStatus from StocktakeHeader"));
                Assert.Equal(new[] { "BOLT-M8|500", "MILK-1L|24", "WIDGET-100|5" }, Rows(c, "select ItemCode, SystemQty from StocktakeLine where CountNo = 6001 order by ItemCode"));
                // The package carries four items in all.
                Assert.Equal(4, Items(c).Length);
            }
        }

        [Fact]
        public void StockAdjustDownloadHoldsTheScannedItem()
        {
            string token;
            using (Start(out token))
            {
                // For stock adjust the order argument is a scanned barcode. Here it resolves to
                // BOLT-M8.
                using (var c = Open(GetData(token, "StockAdjustDbStore", "9300000000030")))
                {
                    Assert.Equal(new[] { "BOLT-M8" }, Items(c));
                    // Every unit of the scanned item comes with its conversion factor.
                    Assert.Equal(new[] { "BOLT-M8|Box|100", "BOLT-M8|Each|1" }, Rows(c, "select ItemCode, ToUnit, ConversionFactor from ItemUnits order by ToUnit"));
                }
                // An unknown barcode gets error text that repeats the barcode after a newline.
                Assert.Equal("ERROR:Can not find the item!\nB/C:0000", Encoding.ASCII.GetString(GetData(token, "StockAdjustDbStore", "0000")));
            }
        }

        [Fact]
        public void ScanPackDownloadListsPickedDeliveriesAndHoldsWhatIsLeftToPack()
        {
            string token;
            using (var erp = Start(out token))
            {
                // A third line, not picked, has nothing to pack.
                erp.Run("INSERT INTO SALESDELLINES VALUES ('SO5002', 7002, 3, 'Item Code', 'BOLT-M8', 'Bolt M8 x 40', 'Box', 1, 1, 1, 1, 'Planned', 4113, 4313, CURRENT_DATE + 1, NULL);");
                using (var c = Open(GetData(token, "ScanPackDbStore")))
                {
                    // Only the picked delivery is listed; the list holds no lines.
                    Assert.Equal(new[] { "SO5002|7002" }, Rows(c, "select OrderNumber, DeliveryNo from ScanPackHeader"));
                    Assert.Empty(Rows(c, "select * from ScanPackLine"));
                }
                using (var c = Open(GetData(token, "ScanPackDbStore", "SO5002(7002)")))
                {
                    // RequiredQty is what is still left to pack on each line.
                    Assert.Equal(new[] { "MILK-1L|12", "WIDGET-100|2" }, Rows(c, "select LineCode, RequiredQty from ScanPackLine order by LineCode"));
                    // The delivery's picked stock comes along, with its batch where it has one.
                    Assert.Equal(new[] { "MILK-1L|12|B1001", "WIDGET-100|2|" }, Rows(c, "select ItemCode, InventoryQty, BatchNo from Inventory order by ItemCode"));
                    Assert.Equal(new[] { "MILK-1L", "WIDGET-100" }, Items(c));
                }
            }
        }

        [Fact]
        public void JobDownloadListsOpenJobsAndHoldsOneJobLines()
        {
            string token;
            using (Start(out token))
            {
                using (var c = Open(GetData(token, "JobDbStore")))
                {
                    Assert.Equal(new[] { "JOB3001|Open" }, Rows(c, "select OrderNumber, OrderStatus from JobHeader"));
                    Assert.Empty(Rows(c, "select * from JobLines"));
                }
                // Jobs take a plain order number, with no delivery part.
                using (var c = Open(GetData(token, "JobDbStore", "JOB3001")))
                {
                    Assert.Equal(new[] { "BOLT-M8|40", "LAB-ASSY|2" }, Rows(c, "select LineCode, OrderQty from JobLines order by LineNumber"));
                    // The job's tasks, labour codes and descriptors are packaged in their own
                    // tables.
                    Assert.Equal(new[] { "ASSEMBLY", "PACKING" }, Rows(c, "select TaskName from JobTasks order by TaskSequence"));
                    Assert.Equal(new[] { "LAB-ASSY", "LAB-PACK" }, Rows(c, "select LabourCode from LabourMaster order by LabourCode"));
                    Assert.Equal(new[] { "FREIGHT", "NOTE" }, Rows(c, "select DescriptorCode from DescriptorMaster order by DescriptorCode"));
                }
            }
        }

        [Fact]
        public void ReplenishDownloadHoldsTheItemsBelowTheirAlertLevel()
        {
            string token;
            using (Start(out token))
            using (var c = Open(GetData(token, "ReplenishDbStore")))
            {
                Assert.Equal(new[] { "REPLENISH-COLLECT" }, Rows(c, "select OrderNumber from ReplenishHeader"));
                // WIDGET-100 is the only line. It carries its alert level, its total stock and
                // location values from the sample data.
                Assert.Equal(new[] { "WIDGET-100|20|55|5|B-01-01" }, Rows(c, "select Item, AlertLevel, SOH_Total, SOH_Default, Loc1 from ReplenishLine"));
                Assert.Equal(new[] { "WIDGET-100" }, Items(c));
            }
        }

        [Fact]
        public void ReplenishDeliveryDownloadHoldsTheStockOfTheLocation()
        {
            string token;
            using (Start(out token))
            using (var c = Open(GetData(token, "ReplenishDbDeliveryStore", "Main:A-01-02")))
            {
                // Same "warehouse:location" argument as transfers; only that location's stock is
                // packaged.
                Assert.Equal(new[] { "BOLT-M8|500", "MILK-1L|24" }, Rows(c, "select ItemCode, InventoryQty from Inventory order by ItemCode"));
                Assert.Equal(new[] { "BOLT-M8", "MILK-1L" }, Items(c));
            }
        }

        [Fact]
        public void GetDataRefusesAnUnknownTypeAndAMissingSession()
        {
            string token;
            using (Start(out token))
            {
                // A module type the service doesn't know gets error text rather than a package.
                Assert.Equal("ERROR:Invalid Order Type!", Encoding.ASCII.GetString(GetData(token, "ReplenishReturnDbStore")));
                // A token with no registered session must log in first.
                Assert.Equal("ERROR:LOGIN_REQUIRED", Encoding.ASCII.GetString(GetData(Guid.NewGuid().ToString(), "GeneralDbStore")));
            }
        }

        // ---- Device login and operator ----

        [Fact]
        public void LoginIsRefusedForWantOfLicenceUnits()
        {
            // Login is called directly here, with a serial that has no client file; no Start is
            // used.
            using (var erp = new Erp(false))
            {
                Web.WriteSettings(erp.Settings());
                // The parameters are one ';'-separated list of KEY=value pairs.
                Assert.Equal("ERROR:Exceeded number of licences!",
                    Web.Soap("Login", "parameters", "SERIALNO=SN99990001;APPNAME=Scanner;VERSION=" + Config.AppInfo.Version + ";HWMODEL=TEST"));
                // The refused device must leave no client file behind.
                Assert.False(File.Exists(ClientFile("SN99990001")));
            }
        }

        [Fact]
        public void LoginChecksTheDeviceAndItsVersionFirst()
        {
            // The version is parsed so the test can build a client version one minor step higher.
            var v = new Version(Config.AppInfo.Version);
            // APPNAME and HWMODEL are missing, so the device check refuses the call before the
            // version is looked at, even though the version matches.
            Assert.Equal("ERROR:Invalid device connected!", Web.Soap("Login", "parameters", "SERIALNO=SN99990001;VERSION=" + v));
            Assert.Equal("ERROR:Client and server have mismatched version numbers. Please contact administrator!\n" + v + " != " + v.Major + "." + (v.Minor + 1) + ".0.0",
                Web.Soap("Login", "parameters", "SERIALNO=SN99990001;APPNAME=Scanner;VERSION=" + v.Major + "." + (v.Minor + 1) + ".0.0;HWMODEL=TEST"));
        }

        [Fact]
        public void SetUserNamesTheOperatorOfTheDeviceAndSession()
        {
            string token;
            // The session starts with no operator, so the name can only come from SetUser.
            using (var erp = Start(out token, user: null))
            {
                Assert.Equal("OK", Web.Soap("SetUser", "token", token, "employee", "Bob Jones"));
                Assert.Contains("User=Bob Jones", File.ReadAllText(ClientFile(Serial)));
                // A lock taken after SetUser is recorded under the operator it set.
                Assert.Equal("OK", Web.Soap("AcquireLock", "token", token, "ordertype", "SO", "order", "SO5001", "category", "DISPATCH"));
                Assert.Equal("Bob Jones", erp.Scalar("select EMPLOYEE from OSTDEF_BCR_INTERLOCK_ORDERS where ORDERNO = @p0", "SO5001"));
            }
        }

        // ---- Order locks ----

        [Fact]
        public void AcquireLockRecordsTheOperatorThatIsLockedReports()
        {
            string token;
            using (var erp = Start(out token))
            {
                // IsLocked answers with the name of the operator holding the lock, or an empty
                // string when there is none.
                Func<string, string> isLocked = category => Web.Soap("IsLocked", "token", token, "ordertype", "SO", "orderid", "SO5001", "param1", 0, "category", category);
                Assert.Equal("", isLocked("DISPATCH"));
                Assert.Equal("OK", Web.Soap("AcquireLock", "token", token, "ordertype", "SO", "order", "SO5001", "category", "DISPATCH"));
                Assert.Equal("Alice Smith", isLocked("DISPATCH"));
                // Locks are kept per category, so the same order is free under another one.
                Assert.Equal("", isLocked("SCANPACK"));
                // The lock row also records the device serial, and delivery 0 because the order
                // was given without a delivery.
                Assert.Equal(Serial + "|0", erp.Scalar("select BCR || '|' || DELIVERYNO from OSTDEF_BCR_INTERLOCK_ORDERS where ORDERNO = @p0 and CATEGORY = @p1", "SO5001", "DISPATCH"));
            }
        }

        // ---- Pallet move and order volume ----

        [Fact]
        public void PutPalletMovesThePalletStockToTheLocation()
        {
            string token;
            using (var erp = Start(out token))
            {
                // The pallet number is used as a location code that holds stock. PutPallet moves
                // that stock to the given location.
                Assert.Equal("OK", Web.Soap("PutPallet", "token", token, "data", "<PalletStore><Pallet>PL000001</Pallet><Location>A-01-02</Location></PalletStore>"));
                // The move is booked as one transfer with status Updated, from the pallet to
                // A-01-02, for 200 units.
                Assert.Equal("Updated|PL000001|A-01-02|200", erp.Scalar("select t.TRANSFERSTATUS || '|' || l.FROMLOCATION || '|' || l.TOLOCATION || '|' || cast(l.TRANSFERQTY as integer) from INVENTORYTRANSFERS t join INVENTORYTRANSLINES l on l.TRANSFERNO = t.TRANSFERNO"));
                // 700 = the 500 BOLT-M8 already at A-01-02 + the 200 moved off the pallet.
                Assert.Equal(700.0, erp.Scalar("select sum(INVENTORYQTY) from INVENTORY where ITEMCODE = 'BOLT-M8' and LOCATIONCODE = @p0", "A-01-02"));
                // coalesce gives 0 when the pallet location has no rows left.
                Assert.Equal(0.0, erp.Scalar("select coalesce(sum(INVENTORYQTY), 0) from INVENTORY where LOCATIONCODE = @p0", "PL000001"));
                // Once emptied, the pallet can't be put away again.
                Assert.Equal("ERROR:There is no inventory associated with the pallet.",
                    Web.Soap("PutPallet", "token", token, "data", "<PalletStore><Pallet>PL000001</Pallet><Location>A-01-02</Location></PalletStore>"));
            }
        }

        [Fact]
        public void UpdateOrderVolumetricInfoSetsTheDeliveryVolumeAndWeight()
        {
            string token;
            using (var erp = Start(out token))
            {
                // OrderNo uses the "order(delivery)" form; volume and weight go onto that
                // delivery's header.
                Assert.Equal("OK", Web.Soap("UpdateOrderVolumetricInfo", "token", token, "data", "<VolumeInfo><OrderNo>SO5001(7001)</OrderNo><Volume>1.5</Volume><Weight>12.25</Weight></VolumeInfo>"));
                Assert.Equal(1.5, erp.Scalar("select ACTUALVOLUME from SALESDELIVERYHEADER where DELIVERYNO = 7001"));
                Assert.Equal(12.25, erp.Scalar("select ACTUALWEIGHT from SALESDELIVERYHEADER where DELIVERYNO = 7001"));
            }
        }

        // ---- Barcodes and items ----

        [Fact]
        public void ValidBarcodeKnowsItemCodesAndBothKindsOfBarcode()
        {
            string token;
            using (Start(out token))
            {
                // An item code and two barcodes. 9300000000016 resolves to WIDGET-100 and
                // 9300000000030 to BOLT-M8, as FindItem and the stock adjust download show.
                foreach (var known in new[] { "WIDGET-100", "9300000000016", "9300000000030" })
                    Assert.Equal("1", Web.Soap("ValidBarcode", "token", token, "barcode", known));
                Assert.Equal("0", Web.Soap("ValidBarcode", "token", token, "barcode", "0000"));
            }
        }

        [Fact]
        public void FindItemAnswersTheItemOrNoForAnUnknownBarcode()
        {
            string token;
            using (Start(out token))
            {
                // The item comes back as XML text; the test only checks its ItemCode element.
                Assert.Contains("<ItemCode>WIDGET-100</ItemCode>", Web.Soap("FindItem", "token", token, "barcode", "9300000000016"));
                Assert.Equal("NO", Web.Soap("FindItem", "token", token, "barcode", "0000"));
            }
        }

        // ---- Server date and scanner update ----

        [Fact]
        public void GetDateIsTheServerTime()
        {
            // GetDate needs no token. It answers an OLE Automation date as invariant-culture text,
            // accepted within a minute of the test clock.
            var date = double.Parse(Web.Soap("GetDate"), CultureInfo.InvariantCulture);
            Assert.InRange(DateTime.FromOADate(date), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ScannerUpdateIsOfferedWhenBothFilesAreThere()
        {
            string token;
            using (Start(out token))
            {
                // The update files sit in the service's settings folder; finally removes them, so
                // later tests see no update on offer.
                var info = Path.Combine(Web.SettingsFolder, "ScannerUpdate.txt");
                var cab = Path.Combine(Web.SettingsFolder, "ScannerUpdate.cab");
                try
                {
                    File.WriteAllText(info, "VERSION=2.2.5.0");
                    // The info file alone is not enough; with no .cab file the answer is empty.
                    Assert.Equal("", Web.Soap("GetScannerUpdateInfo", "token", token));
                    File.WriteAllBytes(cab, new byte[] { 77, 83, 67, 70, 0, 1 });
                    Assert.Equal("VERSION=2.2.5.0", Web.Soap("GetScannerUpdateInfo", "token", token));
                    // GetScannerUpdate answers with the .cab bytes in base64.
                    Assert.Equal(new byte[] { 77, 83, 67, 70, 0, 1 }, Convert.FromBase64String(Web.Soap("GetScannerUpdate", "token", token)));
                }
                finally
                {
                    File.Delete(info);
                    File.Delete(cab);
                }
            }
        }

        // ---- Labels ----

        [Fact]
        public void TestPrintCartonLabelDrawsACartonNumber()
        {
            string token;
            using (var erp = Start(out token))
            {
                // Needs no token. gen_id with a step of 0 reads the generator without moving it,
                // so it must equal the number just drawn.
                var n = long.Parse(Web.Soap("TestPrintCartonLabel"));
                Assert.Equal(n, erp.Scalar("select gen_id(CARTONNO, 0) from RDB$DATABASE"));
            }
        }

        [Fact]
        public void PrintLabelCartonMakesCartonsAndSendsThemToThePrintServer()
        {
            string token;
            // Adds a [PRINTING] section with the company prefix used for the carton labels.
            using (var erp = Start(out token, Settings + "[PRINTING]\nSSCC_CompanyPrefix=9312345\n"))
            {
                // The print server must be up before printing, or the jobs have nowhere to go.
                PrintServer.Ensure();
                var result = Web.Soap("PrintLabel", "token", token, "labeltype", "CARTON", "quantity", 2, "fullorderid", "SO5001(7001)", "notUsed", 0);
                // n occurrences of "<Carton>" split the text into n + 1 parts, so 2 cartons give 3
                // parts.
                Assert.Equal(2, result.Split(new[] { "<Carton>" }, StringSplitOptions.None).Length - 1);
                Assert.Equal(2, Convert.ToInt32(erp.Scalar("select count(*) from OSTDEF_CARTONS where ORDERNO = 'SO5001' and DELIVERYNO = 7001")));
                var job = PrintServer.Job("CARTON_Corner_Store");
                Assert.Contains("<ORDERNO>SO5001</ORDERNO>", job);
                // The label text holds the configured company prefix and the first carton serial.
                Assert.Contains("(00) 09312345 000000001 ", job);
            }
        }

        [Fact]
        public void PrintLabelPalletDrawsPalletNumbersAndSendsThemToThePrintServer()
        {
            string token;
            using (var erp = Start(out token))
            {
                PrintServer.Ensure();
                // Pallet labels need no order. On a fresh database, three labels move the
                // generator from 0 to 3.
                Assert.Equal("OK", Web.Soap("PrintLabel", "token", token, "labeltype", "PALLET", "quantity", 3, "fullorderid", "", "notUsed", 0));
                // 3L because Scalar returns the generator value as a long.
                Assert.Equal(3L, erp.Scalar("select gen_id(PALLETNO, 0) from RDB$DATABASE"));
                Assert.Contains("<PALLETID>3</PALLETID>", PrintServer.Job("PALLET_LABELS"));
            }
        }

        /// <summary>
        /// The print server stand-in on the address Web.config names: the one already running, or one
        /// started for these tests and stopped when the test run ends. (No xunit fixture: the hosted
        /// program's WCF client loads every type of this assembly, and xunit.core is not beside it.)
        /// </summary>
        static class PrintServer
        {
            /// <summary>
            /// The shell process is kept with its standard input open; the server it launched lives
            /// until that input closes.
            /// </summary>
            static Process started;
            /// <summary>
            /// Jobs folder, resolved once and then reused for every later call.
            /// </summary>
            static string folder;
            /// <summary>
            /// Set when the class is first used; Job ignores any file written before this, with one
            /// second of slack.
            /// </summary>
            static readonly DateTime since = DateTime.Now;

            static string Folder
            {
                get
                {
                    // The first call decides: use the server already on the port, or start one.
                    if (folder != null) return folder;
                    if (Listening())
                        folder = Running();
                    else
                    {
                        // A fresh jobs folder for the server started here.
                        folder = Path.Combine(Path.GetTempPath(), "dratevex-print-" + Guid.NewGuid().ToString("N"));
                        // Path of the built print service executable under the repository root.
                        var exe = Path.Combine(Erp.Root, "stubs/PrintService/bin/Debug/net48/PrintService.exe");
                        // The shell stops the server it started once this process ends and its input closes.
                        started = Process.Start(new ProcessStartInfo("sh", "-c \"mono '" + exe + "' http://127.0.0.1:8734/PrintService '" + folder + "' </dev/null >/dev/null 2>&1 & read x; kill $!\"")
                        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true });
                        // Waits up to 100 × 200 ms = 20 s for the port to answer. The folder is
                        // returned either way, and a server that never came up shows as a missing
                        // job in Job.
                        for (var i = 0; i < 100 && !Listening(); i++) System.Threading.Thread.Sleep(200);
                    }
                    return folder;
                }
            }

            static bool Listening()
            {
                // A connection that succeeds means something is listening on the port.
                try { using (new TcpClient("127.0.0.1", 8734)) return true; }
                catch (SocketException) { return false; }
            }

            /// <summary>
            /// The jobs folder of the stand-in already running: the folder its command line names,
            /// else its default "jobs" beside it.
            /// </summary>
            static string Running()
            {
                // Walks the process entries under /proc; each cmdline file holds the process
                // arguments separated by NUL bytes.
                foreach (var dir in Directory.GetDirectories("/proc"))
                {
                    string[] args;
                    // Entries that vanish or can't be read are skipped.
                    try { args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0'); }
                    catch (Exception) { continue; }
                    // Finds the executable's argument, which follows the mono host in the command
                    // line.
                    var i = Array.FindIndex(args, a => a.EndsWith("PrintService.exe"));
                    // Skips processes without PrintService.exe and those given a URL on another
                    // port. A missing or empty URL argument means the default address and counts
                    // as a match.
                    if (i < 0 || (args.Length > i + 1 && args[i + 1].Length > 0 && !args[i + 1].Contains(":8734/"))) continue;
                    if (args.Length > i + 2 && args[i + 2].Length > 0)
                        return Path.Combine(dir, "cwd", args[i + 2]);
                    // With no folder argument, the jobs folder is "jobs" beside the executable.
                    return Path.Combine(Path.GetDirectoryName(args[i]), "jobs");
                }
                throw new Exception("Port 8734 is taken by something other than the print service stand-in");
            }

            /// <summary>
            /// The XML of the newest job whose name holds tag, received since these tests started.
            /// </summary>
            public static string Job(string tag)
            {
                // Job files end in tag + ".xml"; of those written since the run began, the newest
                // is taken.
                var file = new DirectoryInfo(Folder).GetFiles("*" + tag + ".xml").Where(f => f.LastWriteTime >= since.AddSeconds(-1))
                    .OrderBy(f => f.LastWriteTime).LastOrDefault();
                // Fails with the folder searched, so a print server that never came up is easy to
                // spot.
                Assert.True(file != null, "no print job " + tag + " in " + Folder);
                return File.ReadAllText(file.FullName);
            }

            /// <summary>
            /// Reading Folder finds or starts the server.
            /// </summary>
            public static void Ensure() { Assert.NotNull(Folder); }
        }
    }
}
