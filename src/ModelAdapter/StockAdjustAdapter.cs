/*
 * Posts a batch of handheld stock-adjustment picks into the main database as one inventory
 * adjustment order, with one audit log row for each pick. The picks arrive as the bytes of a
 * SQLite file. ProcessPickings reads every StockAdjustPick from that file and then calls the other
 * methods in a fixed order: CreateAdjustmentOrder once, ProcessPick once per line,
 * ProcessAdjustmentOrder once, and finally PostUpdateAdjustmentLog for each log id that
 * ProcessPick returned. The log ids are collected first so that the after-quantity is filled in
 * only once the order has been marked Updated. Every main-database step goes through the
 * IDbAdapter held by BaseAdapter.
 */
using DrateVex.Model;
using DrateVex.StockAdjust;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenNETCF.ORM;
using DrateVex.DbAdapter;

namespace DrateVex.ModelAdapter
{
	internal class StockAdjustAdapter: BaseAdapter
	{
		
		
		internal StockAdjustAdapter(IDbAdapter a): base(a)
		{
			
		}
		
		/// <summary>
		/// Expects data to be a complete SQLite database image. The temporary file gets a fresh
		/// GUID name, so two calls never write the same file, and the finally block removes it
		/// whether or not processing succeeds.
		/// </summary>
		internal void ProcessPickings(byte[] data, string user)
		{
			string tmp = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
			File.WriteAllBytes(tmp, data);
			SQLiteDataStore db = new SQLiteDataStore(tmp);
			try {
				// The ORM maps the entity types found in this assembly onto the file's tables
				// before anything is selected.
				db.ConnectionBehavior = ConnectionBehavior.SharedOpenClose;
				db.DiscoverTypes(Assembly.GetExecutingAssembly());
				db.CreateOrUpdateStore();
			
				// The rows are copied into an array and the store is disposed at once, so the
				// SQLite file is not in use while the main database is written.
				StockAdjustPick[] dataToProcess = db.Select<StockAdjustPick>().ToArray();
				db.Dispose();
				// The order reference comes from the first pick's employee. With no picks, First
				// throws InvalidOperationException, so an empty file creates no order and writes
				// nothing.
				long order = CreateAdjustmentOrder(dataToProcess.First());
			
				// Holds the SYSUNIQUEID of each log row in pick order, as the double that
				// ProcessPick returns.
				List<double> references = new List<double>();
				foreach(StockAdjustPick line in dataToProcess){
					references.Add(ProcessPick(line,order));
				}
				// The status becomes Updated only after every line has been inserted. A pick that
				// throws earlier, such as one with an unknown item, leaves the order InProgress
				// with the lines inserted before it.
				ProcessAdjustmentOrder(order);
				// The after-quantity fill-in runs after the status change, so each log row records
				// ITEMMASTER.ONHANDQTY as it reads at that point.
				foreach(double reference in references){
					PostUpdateAdjustmentLog(reference);
				}
			} finally {
				// Also reached when a step above throws; a second Dispose does nothing.
				db.Dispose();
				File.Delete(tmp);
			}
		}
		
		/// <summary>
		/// Allocates the next adjustment number from the INVENTORYADJUSTNO generator and inserts
		/// the order header as InProgress, dated to the server's current date. anyLine supplies
		/// only the employee for the reference text.
		/// </summary>
		long CreateAdjustmentOrder(StockAdjustPick anyLine){
			object oNewOrder =  Adapter.ExecuteScallar( "SELECT GEN_ID(INVENTORYADJUSTNO, 1) AS NEW_VALUE FROM RDB$DATABASE ",
			                                           new DbParameter[0]);
			
			// This is a direct unbox: the scalar must come back as a boxed Int64, otherwise the
			// cast throws InvalidCastException.
			long newOrder = (long)oNewOrder;
			
			string query = "  INSERT INTO \r\n" +
                              "                              INVENTORYADJUSTMENTS( ADJUSTMENTNO, ADJUSTMENTREFERENCE, ADJUSTMENTSTATUS,  ADJUSTMENTDATE) \r\n" +
                            "                            VALUES (@ID, @REFERENCE, 'InProgress', Cast('today' as Date) )";
			// For example, employee E01 gives the reference "BCR Adjust by E01", the same text
			// that ProcessPick writes into each log row.
			DbParameter[] pp = new DbParameter[]{
				CreateParameter("@ID", newOrder),
                CreateParameter("@REFERENCE", "BCR Adjust by " + anyLine.Employee)
			};
			Adapter.ExecuteNonQuery(query, pp);
			return newOrder;
			
		}
		
		/// <summary>
		/// Marks the order header Updated, matching it by the number that CreateAdjustmentOrder
		/// returned.
		/// </summary>
		void ProcessAdjustmentOrder(long order){
			string query = "UPDATE INVENTORYADJUSTMENTS a SET a.ADJUSTMENTSTATUS = 'Updated' where a.ADJUSTMENTNO = @r ";
			Adapter.ExecuteNonQuery(query, new DbParameter[]{
			                       	CreateParameter("@r", order)
			                        
			                       });
		}
		
		/// <summary>
		/// Checks the item, inserts one adjustment line into the order, then writes a matching
		/// audit row. It returns that row's new SYSUNIQUEID so the caller can fill in the
		/// after-quantity later.
		/// </summary>
		double ProcessPick(StockAdjustPick line, long order){
			var item = new ItemMasterAdapter(Adapter).Find(line.ItemCode);
			// An unknown item code stops the whole batch at this pick.
			if(item == null){
				throw new Exception("Err: Invalid item Id");
			}
			
			// Every line is an ADD of the picked quantity, costed at the item's LastCost, and
			// LINENOTES is always NULL.
			const string CREATE_LINE = @" INSERT INTO INVENTORYADJUSTLINES(
                        ADJUSTMENTNO,
                        ITEMCODE,                     
                        WAREHOUSECODE,
                        LOCATION,                     
                        ITEMDESCRIPTION,
                        UNIT,
                        ADJUSTMENTTYPE,
                        ADJUSTMENTQTY,
                        ADJUSTMENTCOST,
                        SERIALNO,
                        EXPIRYDATE,
                        BATCHNO,
                        REVISIONNO,
                        ITEMGRADE,
                        ITEMCOLOUR,
                        ITEMSIZE,
                        LINENOTES
                    )  VALUES (
                            @ADJUSTMENTNO,
                            @ITEMCODE, 
                            @WAREHOUSECODE, 
                            @LOCATIONCODE, 
                            @ITEMDESCRIPTION,
                            @UNIT, 
                            @ADJUSTTYPE, 
                            @QTY, 
                            @ADJUSTCOST,    
                            @SERIALNO, 
                            @EXPIRYDATE, 
                            @BATCHNO, 
                            @REVISIONNO, 
                            @ITEMGRADE, 
                            @ITEMCOLOUR, 
                            @ITEMSIZE, 
                            NULL);
            ";
            
            DbParameter[] lineParameters = new DbParameter[]{
				CreateParameter("@ADJUSTMENTNO", order),
                CreateParameter("@ITEMCODE",line.ItemCode ),
                CreateParameter("@WAREHOUSECODE", line.Warehouse),
                CreateParameter("@LOCATIONCODE", line.Location),
                CreateParameter("@ITEMDESCRIPTION", item.ItemDescription),
                CreateParameter("@UNIT", line.ItemUnit),
                CreateParameter("@ADJUSTTYPE", "ADD"),
                CreateParameter("@QTY", line.Qty),
                CreateParameter("@ADJUSTCOST", item.LastCost),
                CreateParameter("@SERIALNO", line.SerialNo),
                CreateParameter("@EXPIRYDATE",line.ExpiryDate ),
                CreateParameter("@BATCHNO", line.BatchNo),
                CreateParameter("@REVISIONNO", line.RevisionNo),
                CreateParameter("@ITEMGRADE", line.ItemGrade),
                CreateParameter("@ITEMCOLOUR", line.ItemColour),
                CreateParameter("@ITEMSIZE", line.ItemSize),
            };
            Adapter.ExecuteNonQuery(CREATE_LINE, lineParameters);
            
            
            // A separate generator, SYSUNIQUEID, numbers the log row, independent of the
            // adjustment number.
            object oLogId =  Adapter.ExecuteScallar( "SELECT GEN_ID(SYSUNIQUEID, 1) AS NEW_VALUE FROM RDB$DATABASE ",
			                                           new DbParameter[0]);
			
			// Unboxed as long, then widened to double, the type that PostUpdateAdjustmentLog binds
			// to @r.
			double logId = (long)oLogId;
			
			const string CREATE_LOG =    
						@"INSERT INTO OSTDEF_BCR_INV_ADJUSTMENTS (
                            ITEMCODE, 
                            WAREHOUSECODE, 
                            LOCATIONCODE, 
                            INVENTORYUNIT, 
                            INVENTORYQTY, 
                            SERIALNO, 
                            EXPIRYDATE, 
                            BATCHNO, 
                            REVISIONNO, 
                            ITEMGRADE, 
                            ITEMCOLOUR, 
                            ITEMSIZE, 
                            ADJUSTSOURCE, 
                            ADJUSTTYPE, 
                            ADJUSTREFERENCE, 
                            ADJUSTMENTDATE,
                            TRANSACTIONTYPE,
                            TYPEDVALUE,
                            PREQTYONHAND,
                            AFTQTYONHAND,
                            EMPLOYEE,
                            BCR,
                            SYSUNIQUEID,
                            LASTCOST, 
                            STANDARDCOST, 
                            AVERAGECOST
                            ) 
                            VALUES (
                            @ITEMCODE, 
                            @WAREHOUSECODE, 
                            @LOCATIONCODE, 
                            @INVENTORYUNIT, 
                            @INVENTORYQTY, 
                            @SERIALNO, 
                            @EXPIRYDATE, 
                            @BATCHNO, 
                            @REVISIONNO, 
                            @ITEMGRADE, 
                            @ITEMCOLOUR, 
                            @ITEMSIZE, 
                            @ADJUSTSOURCE, 
                            @ADJUSTTYPE, 
                            @ADJUSTREFERENCE, 
                            @ADJUSTMENTDATE,
                            @TRANSACTIONTYPE,
                            @TYPEDVALUE,
                            @PREQTYONHAND,
                            @AFTQTYONHAND,
                            @EMPLOYEE,
                            @BCR,
                            @SYSUNIQUEID,
                            @LASTCOST, 
                            @STANDARDCOST, 
                            @AVERAGECOST 
                            );";
            // PREQTYONHAND takes line.OriginalQty. AFTQTYONHAND starts at 0 until
            // PostUpdateAdjustmentLog overwrites it, and TYPEDVALUE repeats the picked quantity.
            // The log date is the pick's own PickDate, whereas the order header uses the server
            // date.
            DbParameter[] pp = new DbParameter[]{
				CreateParameter("@ITEMCODE", line.ItemCode),
				CreateParameter("@WAREHOUSECODE", line.Warehouse),
				CreateParameter("@LOCATIONCODE", line.Location),
				CreateParameter("@INVENTORYUNIT", line.ItemUnit),
				CreateParameter("@INVENTORYQTY", line.Qty),
				CreateParameter("@SERIALNO", line.SerialNo),
				CreateParameter("@EXPIRYDATE", line.ExpiryDate),
				CreateParameter("@BATCHNO", line.BatchNo),
				CreateParameter("@REVISIONNO", line.RevisionNo),
				CreateParameter("@ITEMGRADE", line.ItemGrade),
				CreateParameter("@ITEMCOLOUR", line.ItemColour),
				CreateParameter("@ITEMSIZE", line.ItemSize),
				CreateParameter("@ADJUSTSOURCE", "ADJUSTMENT"),
				CreateParameter("@ADJUSTTYPE", "ADD"),
				CreateParameter("@ADJUSTREFERENCE", "BCR Adjust by " + line.Employee),
				CreateParameter("@ADJUSTMENTDATE", line.PickDate),
				CreateParameter("@TRANSACTIONTYPE", "Inventory"),
				CreateParameter("@TYPEDVALUE", line.Qty),
				CreateParameter("@PREQTYONHAND", line.OriginalQty),
				CreateParameter("@AFTQTYONHAND", 0d),
				CreateParameter("@EMPLOYEE", line.Employee),
				CreateParameter("@BCR", line.Bcr),
				CreateParameter("@SYSUNIQUEID", logId),
				CreateParameter("@LASTCOST", item.LastCost),
				CreateParameter("@STANDARDCOST", 0),
				CreateParameter("@AVERAGECOST", item.AverageCost)
                
            };
            
            Adapter.ExecuteNonQuery(CREATE_LOG, pp);
            
            return logId;
            
		}
		
		/// <summary>
		/// Copies the item's current ONHANDQTY from ITEMMASTER into the log row's AFTQTYONHAND,
		/// finding the row by the id ProcessPick returned. If no ITEMMASTER row has that item code,
		/// the subquery yields NULL and AFTQTYONHAND becomes NULL.
		/// </summary>
		void PostUpdateAdjustmentLog(double reference){
			string query = "UPDATE OSTDEF_BCR_INV_ADJUSTMENTS a SET a.AFTQTYONHAND = (select b.ONHANDQTY from ITEMMASTER b where b.itemcode = a.itemcode) where a.SYSUNIQUEID = @r ";
			Adapter.ExecuteNonQuery(query, new DbParameter[]{
			                       	CreateParameter("@r", reference)
			                        
			                       });
		}
		
	}
}
