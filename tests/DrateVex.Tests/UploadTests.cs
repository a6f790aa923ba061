using System;
using System.IO;
using System.Linq;
using DrateVex.Model;
using DrateVex.StockAdjust;
using OpenNETCF.ORM;
using Xunit;

namespace DrateVex.Tests
{
    /// <summary>
    /// UpdatePickings per module: the handheld's SQLite file, built from the pick-line models,
    /// booked into the ERP through the SOAP service.
    /// </summary>
    public class UploadTests
    {
        const string User = "Alice Smith";

        /// <summary>The handheld's file: one table per model type, holding the given rows.</summary>
        static byte[] Package(params object[] rows)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");
            using (var store = new OpenNETCF.ORM.SQLiteDataStore(file))
            {
                foreach (var type in rows.Select(r => r.GetType()).Distinct())
                    store.AddType(type);
                store.CreateOrUpdateStore();
                foreach (var row in rows)
                    store.Insert(row);
            }
            var bytes = File.ReadAllBytes(file);
            File.Delete(file);
            return bytes;
        }

        /// <summary>A pick of qty (unit Each) at Main:location, scanned now by the user.</summary>
        static T Pick<T>(T line, string order, string item, double qty, string location, string warehouse = "Main") where T : BasePick
        {
            line.OrderNumber = order; line.ItemCode = item; line.Qty = qty; line.ItemUnit = "Each";
            line.Warehouse = warehouse; line.Location = location; line.PickDate = DateTime.Now;
            line.Employee = User; line.Bcr = "SN12345678";
            return line;
        }

        static T Move<T>(T line, string order, string item, double qty, string from, string to, string fromWarehouse = "Main") where T : TransferPickLine
        {
            Pick(line, order, item, qty, from, fromWarehouse);
            line.DestinationWarehouse = "Main"; line.DestinationLocation = to;
            return line;
        }

        static string Upload(Erp erp, string type, string order, byte[] data, string settings = "")
        {
            var web = WebHost.Instance;
            web.WriteSettings(erp.Settings(settings));
            var token = web.RegisterSession("SN12345678", User);
            return web.Soap("UpdatePickings", "token", token, "type", type, "order", order, "param11", "", "param22", "", "data", data);
        }

        static double Stock(Erp erp, string item, string location, string warehouse = "Main")
        {
            return Convert.ToDouble(erp.Scalar("select coalesce(sum(INVENTORYQTY), 0) from INVENTORY where ITEMCODE = @p0 and WAREHOUSECODE = @p1 and LOCATIONCODE = @p2", item, warehouse, location));
        }

        static int Count(Erp erp, string table, string where = "1 = 1", params object[] values)
        {
            return Convert.ToInt32(erp.Scalar("select count(*) from " + table + " where " + where, values));
        }

        [Fact]
        public void ReceiptBooksPurchaseOrderLineIntoStock()
        {
            using (var erp = new Erp())
            {
                // Line 1 of PO1001 received in two places, one a new pallet location; a pick of
                // another order in the same file is not booked.
                var data = Package(
                    Pick(new ReceivalPickLines { LineNumber = 1 }, "PO1001", "WIDGET-100", 40, "A-01-01"),
                    Pick(new ReceivalPickLines { LineNumber = 1 }, "PO1001", "WIDGET-100", 15, "PL000002"),
                    Pick(new ReceivalPickLines { LineNumber = 1 }, "PO9999", "WIDGET-100", 99, "A-01-01"));
                Assert.Equal("OK", Upload(erp, "PurchasePickStore", "PO1001", data, "PalletMatchPattern=^PL[0-9]{6}$\n"));

                Assert.Equal("Updated", erp.Scalar("select RECEIPTSTATUS from PURCHASERECEIPTS where ORDERNUMBER = 'PO1001'"));
                Assert.Equal(55.0, erp.Scalar("select RECEIPTQTY from PURCHASERECEIPTLINES where LINENUMBER = 1"));
                Assert.Equal(2, Count(erp, "PURCHASERECEIPTALLOCATIONS", "LINECODE = 'WIDGET-100' and RECEIPTQTY > 0"));
                Assert.Equal(1, Count(erp, "LOCATIONMASTER", "LOCATIONCODE = 'PL000002' and LOCATIONGROUP = 'PALLET'"));
                Assert.Equal(45.0, Stock(erp, "WIDGET-100", "A-01-01"));
                Assert.Equal(15.0, Stock(erp, "WIDGET-100", "PL000002"));
                Assert.Equal(45.0, erp.Scalar("select REMAININGQTY from PURCHASELINES where SYSUNIQUEID = 2001"));
            }
        }

        static DispatchPickLines DispatchPick(string item, double qty, double lineId, double salesLineId, string unit = "Each")
        {
            var l = Pick(new DispatchPickLines { DeliveryNo = 7001, HeaderId = lineId, SalesLineId = salesLineId, Category = "<<DEFAULT>>" }, "SO5001", item, qty, "A-01-01");
            l.ItemUnit = unit;
            return l;
        }

        [Fact]
        public void DispatchBooksPickingsAndCompletesTheDelivery()
        {
            using (var erp = new Erp())
            {
                var widget = DispatchPick("WIDGET-100", 10, 4301, 4101);
                var bolt = DispatchPick("BOLT-M8", 1, 4302, 4102, "Box");
                widget.Carton = bolt.Carton = "00193000000000056781";
                Assert.Equal("OK", Upload(erp, "DispatchPickStore", "SO5001(7001)", Package(widget, bolt), "[DISPATCH]\nDispatch_AutoPickDescriptorLines=True\nDispatch_PackingMode=1\n"));

                Assert.Equal(2, Count(erp, "SALESDELLINESPICKED", "DELIVERYNO = 7001 and CODETYPE = 'Item Code'"));
                Assert.Equal("Picked", erp.Scalar("select LINESTATUS from SALESDELLINES where SYSUNIQUEID = 4303"));
                Assert.Equal(2, Count(erp, "OSTDEF_BCR_PICKINGS", "DELIVERYNO = 7001 and EMPLOYEE = @p0", User));
                Assert.Equal("Picked", erp.Scalar("select LINESTATUS from SALESDELLINES where SYSUNIQUEID = 4301"));
                Assert.Equal("Complete", erp.Scalar("select PICKEDSTATUS from SALESDELIVERYHEADER where DELIVERYNO = 7001"));
                Assert.Equal(User, erp.Scalar("select PICKEDBY from SALESDELIVERYHEADER where DELIVERYNO = 7001"));
                Assert.Equal("True", erp.Scalar("select ADDITIONALFIELD_17 from SALESDELIVERYHEADER where DELIVERYNO = 7001"));
                Assert.Equal(2, Count(erp, "OSTDEF_CARTONASSIGN", "DELIVERYNO = 7001 and CARTONNO = '00005678' and SSCCNO = '00193000000000056781'"));
            }
        }

        [Fact]
        public void DispatchOfPartOfTheDeliveryLeavesItIncomplete()
        {
            using (var erp = new Erp())
            {
                Assert.Equal("OK", Upload(erp, "DispatchPickStore", "SO5001(7001)", Package(DispatchPick("WIDGET-100", 4, 4301, 4101))));

                Assert.Equal(6.0, erp.Scalar("select REMAININGQTY from SALESDELLINES where SYSUNIQUEID = 4301"));
                Assert.Equal("Incomplete", erp.Scalar("select PICKEDSTATUS from SALESDELIVERYHEADER where DELIVERYNO = 7001"));
            }
        }

        [Fact]
        public void DispatchOfAClosedLineIsRefusedAndBooksNothing()
        {
            using (var erp = new Erp())
            {
                var data = Package(DispatchPick("WIDGET-100", 10, 4301, 4101));
                Assert.Equal("OK", Upload(erp, "DispatchPickStore", "SO5001(7001)", data));

                Assert.StartsWith("ERROR:Unable to process item WIDGET-100", Upload(erp, "DispatchPickStore", "SO5001(7001)", data));
                Assert.Equal(1, Count(erp, "SALESDELLINESPICKED", "DELIVERYNO = 7001"));
                Assert.Equal(1, Count(erp, "OSTDEF_BCR_PICKINGS", "DELIVERYNO = 7001"));
            }
        }

        [Fact]
        public void DispatchWithAutoPickSplitsAPickOverBatchesOldestFirst()
        {
            using (var erp = new Erp())
            {
                erp.Run("INSERT INTO SALESDELLINES VALUES ('SO5001', 7001, 4, 'Item Code', 'MILK-1L', 'Milk 1 litre', 'Each', 30, 30, 30, 0, 'Planned', 4104, 4304, CURRENT_DATE + 2, NULL);" +
                        "INSERT INTO INVENTORY (SYSUNIQUEID, ITEMCODE, WAREHOUSECODE, LOCATIONCODE, INVENTORYUNIT, INVENTORYQTY, BATCHNO, EXPIRYDATE) VALUES (109, 'MILK-1L', 'Main', 'A-01-02', 'Each', 10, 'B1002', '2030-03-31');");
                var milk = DispatchPick("MILK-1L", 30, 4304, 4104);
                milk.Location = "A-01-02";
                milk.Carton = "00193000000000056781";
                Assert.Equal("OK", Upload(erp, "DispatchPickStore", "SO5001(7001)", Package(milk), "[DISPATCH]\nDispatch_AutoPickBatch=True\nDispatch_AutoPickExpiryDate=True\nDispatch_PackingMode=1\nDispatch_GroupPickedLines=False\n"));

                Assert.Equal(24.0, erp.Scalar("select PICKEDQTY from SALESDELLINESPICKED where DELIVERYNO = 7001 and BATCHNO = 'B1001' and EXPIRYDATE = '2030-01-31'"));
                Assert.Equal(6.0, erp.Scalar("select PICKEDQTY from SALESDELLINESPICKED where DELIVERYNO = 7001 and BATCHNO = 'B1002' and EXPIRYDATE = '2030-03-31'"));
                Assert.Equal(30.0, erp.Scalar("select PICKEDQTY from OSTDEF_BCR_PICKINGS where DELIVERYNO = 7001 and LINECODE = 'MILK-1L'"));
                Assert.Equal(30.0, erp.Scalar("select CARTONQTY from OSTDEF_CARTONASSIGN where DELIVERYNO = 7001 and LINECODE = 'MILK-1L'"));
            }
        }

        static ScanPackPickLines Pack(string item, double qty, double lineId, double pickId)
        {
            return Pick(new ScanPackPickLines { DeliveryNo = 7002, LineSysId = lineId, PickSysId = pickId, PickEntry = "S" }, "SO5002", item, qty, "A-01-01");
        }

        [Fact]
        public void ScanPackBooksPacksAndMarksTheDeliveryPacked()
        {
            using (var erp = new Erp())
            {
                // Both lines packed into one carton: one carton row per line.
                var milk = Pack("MILK-1L", 12, 4311, 4411);
                var widget = Pack("WIDGET-100", 2, 4312, 4412);
                milk.Carton = widget.Carton = "00193000000000012348";
                Assert.Equal("OK", Upload(erp, "ScanPackPickStore", "SO5002(7002)", Package(milk, widget), "[SCANPACK]\nScanPack_UseCartonLabels=True\n"));

                Assert.Equal(2, Count(erp, "OSTDEF_BCR_SCANPACK", "DELIVERYNO = 7002 and EMPLOYEE = @p0", User));
                Assert.Equal(12.0, erp.Scalar("select QTY from OSTDEF_BCR_SCANPACK where PICKSYSID = 4411"));
                Assert.Equal(2, Count(erp, "OSTDEF_CARTONASSIGN", "DELIVERYNO = 7002 and CARTONNO = '00001234' and SSCCNO = '00193000000000012348'"));
                Assert.Equal("Complete", erp.Scalar("select PACKEDSTATUS from SALESDELIVERYHEADER where DELIVERYNO = 7002"));
                Assert.Equal(User, erp.Scalar("select PACKEDBY from SALESDELIVERYHEADER where DELIVERYNO = 7002"));
            }
        }

        [Fact]
        public void ScanPackOfPartOfTheDeliveryLeavesItUnpacked()
        {
            using (var erp = new Erp())
            {
                Assert.Equal("OK", Upload(erp, "ScanPackPickStore", "SO5002(7002)", Package(Pack("MILK-1L", 12, 4311, 4411))));

                Assert.Equal(1, Count(erp, "OSTDEF_BCR_SCANPACK", "DELIVERYNO = 7002"));
                Assert.Equal("Incomplete", erp.Scalar("select PACKEDSTATUS from SALESDELIVERYHEADER where DELIVERYNO = 7002"));

                // The rest in three packs, whose sum as doubles falls a hair short of the 2 picked.
                Assert.Equal("OK", Upload(erp, "ScanPackPickStore", "SO5002(7002)", Package(Pack("WIDGET-100", 0.6, 4312, 4412), Pack("WIDGET-100", 0.7, 4312, 4412), Pack("WIDGET-100", 0.7, 4312, 4412))));
                Assert.Equal("Complete", erp.Scalar("select PACKEDSTATUS from SALESDELIVERYHEADER where DELIVERYNO = 7002"));
            }
        }

        [Fact]
        public void TransferMovesStock()
        {
            using (var erp = new Erp())
            {
                // Only the lines marked TRANSACTION_RESULT are the device's result.
                var data = Package(
                    Move(new TransferPickLine(), "TRANSACTION_RESULT", "WIDGET-100", 10, "B-01-01", "A-01-01"),
                    Move(new TransferPickLine(), "OTHER", "WIDGET-100", 7, "B-01-01", "A-01-01"));
                Assert.Equal("OK", Upload(erp, "TransferPickStore", "", data));

                Assert.Equal("Updated", erp.Scalar("select TRANSFERSTATUS from INVENTORYTRANSFERS where TRANSFERREFERENCE = @p0", "Transfer by " + User));
                Assert.Equal(1, Count(erp, "INVENTORYTRANSLINES", "INVENTORYSYSUNIQUEID = 102 and INVENTORYONHANDQTY = 50 and TRANSFERQTY = 10"));
                Assert.Equal(40.0, Stock(erp, "WIDGET-100", "B-01-01"));
                Assert.Equal(15.0, Stock(erp, "WIDGET-100", "A-01-01"));
            }
        }

        [Fact]
        public void TransferBelowZeroIsRefusedWhenPreventedButAllOnHandMayGo()
        {
            using (var erp = new Erp())
            {
                var data = Package(Move(new TransferPickLine(), "TRANSACTION_RESULT", "WIDGET-100", 60, "B-01-01", "A-01-01"));
                Assert.StartsWith("ERROR:Transfer Cancelled, negative qty prevention", Upload(erp, "TransferPickStore", "", data, "[TRANSFER]\nTransfer_PreventNegativeQuantity=True\n"));

                Assert.Equal(0, Count(erp, "INVENTORYTRANSFERS"));
                Assert.Equal(50.0, Stock(erp, "WIDGET-100", "B-01-01"));

                // All that is on hand may go.
                data = Package(Move(new TransferPickLine(), "TRANSACTION_RESULT", "WIDGET-100", 50, "B-01-01", "A-01-01"));
                Assert.Equal("OK", Upload(erp, "TransferPickStore", "", data, "[TRANSFER]\nTransfer_PreventNegativeQuantity=True\n"));
                Assert.Equal(0.0, Stock(erp, "WIDGET-100", "B-01-01"));
            }
        }

        [Fact]
        public void PutAwayMovesBatchStock()
        {
            using (var erp = new Erp())
            {
                var line = Move(new TransferPickLine(), "PUTAWAY", "MILK-1L", 6, "B-01-01", "A-01-02");
                line.BatchNo = "B1002"; line.ExpiryDate = new DateTime(2030, 3, 31);
                Assert.Equal("OK", Upload(erp, "PutAwayPickStore", "", Package(line)));

                Assert.Equal("Updated", erp.Scalar("select TRANSFERSTATUS from INVENTORYTRANSFERS where TRANSFERREFERENCE = @p0", "PutAway by " + User));
                Assert.Equal(30.0, Stock(erp, "MILK-1L", "B-01-01"));
                Assert.Equal(6.0, erp.Scalar("select INVENTORYQTY from INVENTORY where ITEMCODE = 'MILK-1L' and LOCATIONCODE = 'A-01-02' and BATCHNO = 'B1002'"));
            }
        }

        [Fact]
        public void ConsolidationMovesStockToStaging()
        {
            using (var erp = new Erp())
            {
                var data = Package(Move(new ConsolidationPickLine(), "2301251030", "WIDGET-100", 5, "A-01-01", "STAGING"));
                Assert.Equal("OK", Upload(erp, "ConsolidationPickStore", "", data));

                Assert.Equal("Updated", erp.Scalar("select TRANSFERSTATUS from INVENTORYTRANSFERS where TRANSFERREFERENCE = @p0", "ConPick by " + User));
                Assert.Equal(0.0, Stock(erp, "WIDGET-100", "A-01-01"));
                Assert.Equal(5.0, Stock(erp, "WIDGET-100", "STAGING"));
            }
        }

        [Fact]
        public void ReplenishCollectDeliverAndReturnEachBookTheirOwnLines()
        {
            using (var erp = new Erp())
            {
                var data = Package(
                    Move(new TransferPickLine(), "REPLENISH-COLLECT", "WIDGET-100", 20, "O-01", "REPLEN", "Overflow"),
                    Move(new TransferPickLine(), "REPLENISH-DELIVER", "WIDGET-100", 15, "REPLEN", "A-01-01"),
                    Move(new TransferPickLine(), "REPLENISH-RETURN", "WIDGET-100", 5, "REPLEN", "B-01-01"));

                Assert.Equal("OK", Upload(erp, "ReplenishPickStore", "", data));
                Assert.Equal(0.0, Stock(erp, "WIDGET-100", "O-01", "Overflow"));
                Assert.Equal(20.0, Stock(erp, "WIDGET-100", "REPLEN"));

                Assert.Equal("OK", Upload(erp, "ReplenishDeliveryStore", "", data));
                Assert.Equal(20.0, Stock(erp, "WIDGET-100", "A-01-01"));

                Assert.Equal("OK", Upload(erp, "ReplenishReturnPickStore", "", data));
                Assert.Equal(0.0, Stock(erp, "WIDGET-100", "REPLEN"));
                Assert.Equal(55.0, Stock(erp, "WIDGET-100", "B-01-01"));
                Assert.Equal(3, Count(erp, "INVENTORYTRANSFERS", "TRANSFERSTATUS = 'Updated'"));
            }
        }

        [Fact]
        public void ReplenishCollectTakesBatchAndExpiryFromStockWhenAutoPicked()
        {
            using (var erp = new Erp())
            {
                var data = Package(Move(new TransferPickLine(), "REPLENISH-COLLECT", "MILK-1L", 10, "B-01-01", "REPLEN"));
                Assert.Equal("OK", Upload(erp, "ReplenishPickStore", "", data, "[REPLENISH]\nReplenish_AutoPickBatch=True\nReplenish_AutoPickExpiryDate=True\n"));

                Assert.Equal("B1002", erp.Scalar("select BATCHNO from INVENTORYTRANSLINES"));
                Assert.Equal(26.0, Stock(erp, "MILK-1L", "B-01-01"));
                Assert.Equal(10.0, erp.Scalar("select INVENTORYQTY from INVENTORY where ITEMCODE = 'MILK-1L' and LOCATIONCODE = 'REPLEN' and BATCHNO = 'B1002'"));
            }
        }

        [Fact]
        public void StocktakeAddsCountsToTheCount()
        {
            using (var erp = new Erp())
            {
                // One line of the count is counted; a T-shirt found on B-01-01 adds a line.
                var tshirt = Pick(new StocktakePickLines(), "6001", "TSHIRT", 9, "B-01-01");
                tshirt.ItemColour = "RED"; tshirt.ItemSize = "M";
                var data = Package(Pick(new StocktakePickLines(), "6001", "WIDGET-100", 4, "A-01-01"), tshirt);
                Assert.Equal("OK", Upload(erp, "StocktakePickStore", "6001", data));

                Assert.Equal(4.0, erp.Scalar("select COUNTQTY from INVENTORYCOUNTLINES where COUNTNO = 6001 and ITEMCODE = 'WIDGET-100' and COUNTENTERED = 1"));
                Assert.Equal(9.0, erp.Scalar("select COUNTQTY from INVENTORYCOUNTLINES where COUNTNO = 6001 and ITEMCODE = 'TSHIRT' and ITEMCOLOUR = 'RED' and COUNTENTERED = 1"));
            }
        }

        [Fact]
        public void StocktakeOfAClosedCountIsRefused()
        {
            using (var erp = new Erp())
            {
                erp.Run("UPDATE INVENTORYCOUNTS SET COUNTSTATUS = 'Updated' WHERE COUNTNO = 6001;");
                var data = Package(Pick(new StocktakePickLines(), "6001", "WIDGET-100", 4, "A-01-01"));
                Assert.Equal("ERROR:The stock count 6001 has already been closed!", Upload(erp, "StocktakePickStore", "6001", data));

                Assert.Equal(0, Count(erp, "INVENTORYCOUNTLINES", "COUNTENTERED = 1"));
            }
        }

        [Fact]
        public void StockAdjustBooksAnAdjustmentAndLogsIt()
        {
            using (var erp = new Erp())
            {
                var line = Pick(new StockAdjustPick { OriginalQty = 5 }, "", "WIDGET-100", 3, "A-01-01");
                Assert.Equal("OK", Upload(erp, "StockAdjustStore", "", Package(line)));

                Assert.Equal("Updated", erp.Scalar("select ADJUSTMENTSTATUS from INVENTORYADJUSTMENTS where ADJUSTMENTREFERENCE = @p0", "BCR Adjust by " + User));
                Assert.Equal(3.0, erp.Scalar("select ADJUSTMENTQTY from INVENTORYADJUSTLINES where ITEMCODE = 'WIDGET-100' and ADJUSTMENTTYPE = 'ADD'"));
                Assert.Equal(5.0, erp.Scalar("select PREQTYONHAND from OSTDEF_BCR_INV_ADJUSTMENTS where ITEMCODE = 'WIDGET-100'"));
                Assert.Equal(78.0, erp.Scalar("select AFTQTYONHAND from OSTDEF_BCR_INV_ADJUSTMENTS where ITEMCODE = 'WIDGET-100'"));
                Assert.Equal(8.0, Stock(erp, "WIDGET-100", "A-01-01"));
            }
        }

        static JobPickLines JobPick(string type, string code, double qty, double lineId, int lineNumber, string task)
        {
            return Pick(new JobPickLines { ItemType = type, HeaderId = lineId, LineNumber = lineNumber, TaskName = task, ItemDescription = code }, "JOB3001", code, qty, "A-01-02");
        }

        [Fact]
        public void JobBooksActualsAgainstItsLines()
        {
            using (var erp = new Erp())
            {
                // Bolts against line 5001; packing labour twice with no line yet: one new line
                // takes both actuals.
                var data = Package(
                    JobPick("Item Code", "BOLT-M8", 10, 5001, 1, "ASSEMBLY"),
                    JobPick("Labour Code", "LAB-PACK", 1, 0, 3, "PACKING"),
                    JobPick("Labour Code", "LAB-PACK", 0.5, 0, 3, "PACKING"));
                Assert.Equal("OK", Upload(erp, "JobPickStore", "JOB3001", data));

                Assert.Equal(10.0, erp.Scalar("select ACTUALQTY from JOBLINESACTUALS where HEADERSYSUNIQUEID = 5001 and EMPLOYEENAME = @p0", User));
                var newLine = erp.Scalar("select SYSUNIQUEID from JOBLINES where LINECODE = 'LAB-PACK' and TASKNAME = 'PACKING'");
                Assert.Equal(1, Count(erp, "JOBLINES", "LINECODE = 'LAB-PACK'"));
                Assert.Equal(2, Count(erp, "JOBLINESACTUALS", "HEADERSYSUNIQUEID = @p0", newLine));
            }
        }

        [Fact]
        public void UnknownPickingTypeIsRefused()
        {
            using (var erp = new Erp())
                Assert.Equal("ERROR:Invalid picking type!", Upload(erp, "NoSuchStore", "", Package(new TransferPickLine { ItemCode = "X" })));
        }

        [Fact]
        public void UploadWithoutSessionNeedsLogin()
        {
            using (var erp = new Erp())
            {
                var web = WebHost.Instance;
                web.WriteSettings(erp.Settings());
                var data = Package(Move(new TransferPickLine(), "TRANSACTION_RESULT", "WIDGET-100", 10, "B-01-01", "A-01-01"));
                Assert.Equal("ERROR:LOGIN_REQUIRED", web.Soap("UpdatePickings", "token", Guid.NewGuid().ToString(), "type", "TransferPickStore", "order", "", "param11", "", "param22", "", "data", data));
                Assert.Equal(0, Count(erp, "INVENTORYTRANSFERS"));
            }
        }
    }
}
