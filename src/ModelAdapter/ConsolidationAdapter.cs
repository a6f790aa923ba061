/*
 * Moves consolidation work to and from a portable SQLite file. GetData works out which items
 * planned sales deliveries still need beyond the stock already at the configured destination
 * location. It writes a header, the matching item master rows and those lines into a temporary
 * store and returns the file's bytes. ProcessPickings takes such a file back and reads its pick
 * lines. It then books them as one transfer.
 */
using System;
using OpenNETCF.ORM;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using DrateVex.DbAdapter;
using DrateVex.Model;
using DrateVex.Config;

namespace DrateVex.ModelAdapter
{
	class ConsolidationAdapter : BaseAdapter
	{
		internal ConsolidationAdapter(IDbAdapter adapter) : base(adapter) { }

		/// <summary>
		/// The order number is the current time formatted as ddMMyyHHmm. It has minute precision,
		/// so two calls in the same minute produce the same number.
		/// </summary>
		public ConsolidationHeader[] GetHeader()
		{
			DrateVex.Model.ConsolidationHeader header = new DrateVex.Model.ConsolidationHeader
			{
				OrderNumber = DateTime.Now.ToString("ddMMyyHHmm")

			};
			return new[] { header };
		}

		public ConsolidationLines[] GetLines()
		{
			// The configured location text is decoded into warehouse and location codes, then
			// looked up to confirm it exists before any query runs.
			var dstloc = LocationMaster.Decode(ProgramSettings.Instance.Consolidation_Dst_Location);
			dstloc = new LocationAdapter(this.Adapter).Find(dstloc.WarehouseCode, dstloc.LocationCode);
			if (dstloc == null)
			{
				throw new Exception("Invalid consolidation destination location specified. Loc:" + ProgramSettings.Instance.Consolidation_Dst_Location);
			}



			// Sums remaining quantity per item over Planned item-code lines whose delivery is
			// Planned/InPicking and whose order is Planned/InProgress. It then subtracts the stock
			// held at the destination location, counting 0 when none is held. With 10 remaining
			// and 4 staged, RequiredQty is 6. With 12 staged, the HAVING clause drops the item.
			return Adapter.PopulateData<ConsolidationLines>(@"
                         select LineCode,LineDescription,LineUnit,sum(REMAININGQTY) as RequiredQty2, 
                          COALESCE(max(staging.INVENTORYQTY),0) as StagingQty,
                          IIF(    sum(REMAININGQTY) - COALESCE(max(staging.INVENTORYQTY),0)   <0,0,  ( sum(REMAININGQTY)) - COALESCE(max(staging.INVENTORYQTY),0) ) as RequiredQty
  
                         from SALESDELLINES 
 		                        left join (select ITEMCODE, sum(INVENTORYQTY) as INVENTORYQTY from inventory where locationcode = @location1 and warehousecode = @warehouse1 group by ITEMCODE) STAGING on SALESDELLINES.linecode = STAGING.ITEMCODE
                         where 
                                                SALESDELLINES.LineStatus = 'Planned' AND 
                                                SALESDELLINES.CodeType = 'Item Code' AND
                                                SALESDELLINES.DeliveryNo IN (select SALESDELIVERYHEADER.DeliveryNo from SALESDELIVERYHEADER where  (SALESDELIVERYHEADER.DELIVERYSTATUS = 'Planned' or SALESDELIVERYHEADER.DELIVERYSTATUS = 'InPicking'))   AND
                                                SALESDELLINES.OrderNumber IN (select SALESHEADER.OrderNumber from SALESHEADER where  (SALESHEADER.ORDERSTATUS = 'Planned' or SALESHEADER.ORDERSTATUS  = 'InProgress'))   
                        group by linecode,linedescription,lineunit                    
                        having ( sum(REMAININGQTY)  > COALESCE(max(staging.INVENTORYQTY),0)) 
            ",
				CreateParameter("@location1", dstloc.LocationCode),
				CreateParameter("@location2", dstloc.LocationCode),
				CreateParameter("@warehouse1", dstloc.WarehouseCode),
				CreateParameter("@warehouse2", dstloc.WarehouseCode)
			);
		}

		public byte[] GetData()
		{
			string tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));

			var itemcodes = new List<string>();

			var headers = GetHeader();
			var lines = GetLines();

			// Every line gets the single header's order number so it links to that header. The
			// item codes are gathered so that only the items on these lines are exported.
			foreach (var l in lines)
			{
				l.OrderNumber = headers[0].OrderNumber;
				itemcodes.Add(l.LineCode);
			}

			var items = new ItemMasterAdapter(this.Adapter).GetItems(itemcodes.ToArray());

			if (System.IO.File.Exists(tmp)) System.IO.File.Delete(tmp);
			var store = GetStore(tmp);
			try
			{
				store.BeginTransaction();

				// Headers, items and lines are inserted inside one transaction. Item references
				// are filled afterwards, before the commit.
				store.BulkInsert(headers, false);
				store.BulkInsert(items, false);
				store.BulkInsert(lines);



				new ItemMasterAdapter(this.Adapter).FillItemReferences(store, items, false);


				store.Commit();
				// The store is closed before its file is read into bytes. The finally block
				// removes the temporary file whether or not the export succeeded.
				store.Dispose();

				return this.Adapter.GetBytesFromFile(tmp);
			}
			finally
			{
				store.Dispose();
				System.IO.File.Delete(tmp);
			}

		}

		internal void ProcessPickings(byte[] data, string user)
		{
			string tmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
			System.IO.File.WriteAllBytes(tmp, data);

			OpenNETCF.ORM.SQLiteDataStore store = new OpenNETCF.ORM.SQLiteDataStore(tmp);
			try
			{
				store.ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Persistent;
				// The entity types of this assembly are registered, and the schema is created or
				// updated. This way the Select works even when the incoming file lacks a table.
				store.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());

				OpenNETCF.ORM.Extensions.CreateOrUpdateStore(store);
				// The pick lines are materialised into an array so the store can be closed before
				// any transfer work starts.
				var lines = store.Select<DrateVex.Model.ConsolidationPickLine>().ToArray();
				store.Dispose();

				TransferAdapter transferAdapter = new TransferAdapter(base.Adapter);
				long transferId = transferAdapter.CreateTransfer("ConPick by " + user);
				{
					// All lines are validated for negative quantities before any pick is
					// processed. The transfer is closed only after every line has been applied.
					transferAdapter.ValidateNegativeQuantity(lines, false, false);

					foreach (var l in lines)
					{
						transferAdapter.ProcessPick(l, transferId);
					}

					transferAdapter.CloseTransfer(transferId);
				}
			}
			finally
			{
				store.Dispose();
				System.IO.File.Delete(tmp);
			}
		}
	}
}
