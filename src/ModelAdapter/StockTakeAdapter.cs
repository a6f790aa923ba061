/*
 * Moves stock-count data between the main database and a portable SQLite file. GetData exports
 * every InProgress count header and its lines, together with all items and their references, into
 * a new temporary SQLite store and returns the file's bytes. ProcessPickings does the reverse for
 * one count: it reads StocktakePickLines from an uploaded file and checks that the count exists
 * and is still InProgress. It then merges each line into inventorycountlines, either adding to
 * matching rows or inserting a new one.
 */
using DrateVex.Model;
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenNETCF.ORM;
using DrateVex.DbAdapter;

namespace DrateVex.ModelAdapter
{
	internal class StockTakeAdapter: BaseAdapter
	{
		
		internal StockTakeAdapter(IDbAdapter a): base(a)
		{
			
		}
		
		/// <summary>
		/// All inserts run inside one SQLite transaction. The store is disposed before the file is
		/// read back, so the returned bytes hold the committed data, and the temporary file is
		/// deleted once read.
		/// </summary>
		public byte[] GetData(){
			StocktakeHeader[] headers = GetOpenStocktakeHeaders();
			
			StocktakeLine[] lines = GetOpenStocktakeLines();
			
			
			ItemMasterAdapter itemAdapter = new ItemMasterAdapter(Adapter);
			
            
			string tmp = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
			
			// Removes any existing file under the newly generated name, so no earlier file is
			// reused.
			if(File.Exists(tmp))
				File.Delete(tmp);
			
			SQLiteDataStore db = GetStore(tmp);
			
			db.BeginTransaction();
			
			db.BulkInsert(headers);
			
			db.BulkInsert(lines);
			
			db.BulkInsert(itemAdapter.GetAllItems());
			
			// Runs after the item insert and before Commit, inside the same transaction.
			itemAdapter.FillItemReferences(db);
			
			db.Commit();
			
			db.Dispose();
			
			byte[] data = Adapter.GetBytesFromFile(tmp);
			File.Delete(tmp);
			return data;
		}
		
		StocktakeHeader[] GetOpenStocktakeHeaders(){
			return Adapter.PopulateData<StocktakeHeader>("select * from inventorycounts where countstatus = 'InProgress'");
		}
		
		/// <summary>
		/// Uses the same InProgress filter as the headers, so the exported lines belong only to the
		/// exported headers.
		/// </summary>
		StocktakeLine[] GetOpenStocktakeLines(){
			return Adapter.PopulateData<StocktakeLine>("select * from inventorycountlines where countno in (select countno from inventorycounts where  countstatus = 'InProgress')");
		}
		
		/// <summary>
		/// Returns the first row with that count number, or null when none exists.
		/// </summary>
		StocktakeHeader GetStocktakeHeader(string countno){
			var head = Adapter.PopulateData<StocktakeHeader>("select * from inventorycounts where countno= @countno",
			                                           new DbParameter[]{
			                                         	CreateParameter("@countno", countno)
			                                           });
			if(head.Length > 0)
				return head[0];
			else
				return null;
		}
		
		/// <summary>
		/// The uploaded file is read in full and deleted before the count is checked, so the
		/// temporary file is gone even when the count is missing or closed. After that, the lines
		/// are merged one at a time in array order.
		/// </summary>
		internal void ProcessPickings(string countno, byte[] data, string user)
		{
			string tmp = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
			File.WriteAllBytes(tmp, data);
			SQLiteDataStore db = new SQLiteDataStore(tmp);
			StocktakePickLines[] dataToProcess;
			try {
				db.ConnectionBehavior = ConnectionBehavior.SharedOpenClose;
				db.DiscoverTypes(Assembly.GetExecutingAssembly());
				db.CreateOrUpdateStore();
				dataToProcess = db.Select<StocktakePickLines>().ToArray();
			} finally {
				db.Dispose();
				File.Delete(tmp);
			}
			
			StocktakeHeader head = GetStocktakeHeader(countno);
			if(head ==null)
				throw new Exception("Invalid stock count specified!");
			// The status must equal InProgress exactly; any other value, including a different
			// letter case, is reported as closed.
			if(head.CountStatus != "InProgress")
				throw new Exception("The stock count " + head.CountNo + " has already been closed!");
			
			foreach(var line in dataToProcess ){
				this.ProcessLine(line, head);
			}
		}
		
		/// <summary>
		/// Adds the picked quantity to every matching count row. For a pick of 5, a row at CountQty
		/// NULL becomes 5 and a row at 3 becomes 8. Count, item, warehouse, location and unit must
		/// match exactly. Each of the seven optional attributes matches when the stored value is
		/// NULL or equals the pick's value. A pick with a NULL attribute does not match a row that
		/// holds a value there, since comparing with NULL is never true in SQL.
		/// </summary>
		void ProcessLine(StocktakePickLines line, StocktakeHeader header){
			const string qUpdate = @"
                            update inventorycountlines 
                                SET 
                                    CountQty= COALESCE(CountQty,0) + @CountQty , CountEntered=1
                                WHERE
                                    CountNo       =@CountNo         AND
                                    ItemCode      =@ItemCode        AND 
                                    WarehouseCode =@WarehouseCode   AND
                                    LocationCode  =@LocationCode    AND
                                    CountUnit     =@CountUnit       AND
                                    (SerialNo   is null or SerialNo   = @SerialNo)        AND
                                    (ExpiryDate is null or ExpiryDate = @ExpiryDate)      AND
                                    (BatchNo    is null or BatchNo    = @BatchNo)         AND
                                    (RevisionNo is null or RevisionNo = @RevisionNo)      AND
                                    (ItemGrade  is null or ItemGrade  = @ItemGrade)       AND
                                    (ItemColour is null or ItemColour = @ItemColour)      AND
                                    (ItemSize   is null or ItemSize   = @ItemSize)     
                                ";
			const string qCreate = @"
                            insert into inventorycountlines(
                                            CountQty,
                                            CountNo,
                                            ItemCode,
                                            WarehouseCode,
                                            LocationCode,
                                            CountUnit,
                                            SerialNo,
                                            ExpiryDate,
                                            BatchNo,
                                            RevisionNo,
                                            ItemGrade,
                                            ItemColour,
                                            ItemSize,
                                            CountEntered
                                            )
                            VALUES(         @CountQty,
                                            @CountNo,
                                            @ItemCode,
                                            @WarehouseCode,
                                            @LocationCode,
                                            @CountUnit,
                                            @SerialNo,
                                            @ExpiryDate,
                                            @BatchNo,
                                            @RevisionNo,
                                            @ItemGrade,
                                            @ItemColour,
                                            @ItemSize,
                                            1
                                            )";
			// Holds the thirteen values named in both the update and the insert.
			DbParameter[] pp = new DbParameter[]{
				CreateParameter("@CountQty", line.Qty),
				CreateParameter("@CountNo", header.CountNo),
				CreateParameter("@ItemCode", line.ItemCode),
				CreateParameter("@WarehouseCode", line.Warehouse),
				CreateParameter("@LocationCode", line.Location),
				CreateParameter("@CountUnit", line.ItemUnit),
				CreateParameter("@SerialNo", line.SerialNo),
				CreateParameter("@ExpiryDate", line.ExpiryDate),
				CreateParameter("@BatchNo", line.BatchNo),
				CreateParameter("@RevisionNo", line.RevisionNo),
				CreateParameter("@ItemGrade", line.ItemGrade),
				CreateParameter("@ItemColour", line.ItemColour),
				CreateParameter("@ItemSize", line.ItemSize),
				
			};
			// Inserts only when no row was updated, with copies of the same parameters (a
			// parameter belongs to one command). A new row is marked CountEntered=1.
			if(Adapter.ExecuteNonQuery(qUpdate,pp)==0){
			    // An insert that affects no row throws, which stops the remaining lines from being
			    // merged.
			    if(Adapter.ExecuteNonQuery(qCreate,pp.Select(p => CreateParameter(p.ParameterName, p.Value)).ToArray()) == 0)
			        throw new Exception("Can't insert count line");
			}
		}
	}
}
