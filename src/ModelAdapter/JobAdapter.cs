/*
 * Moves job data between the server database and SQLite files exchanged with clients. GetData
 * fills a fresh copy of the template store with open jobs and locations, plus the order's lines,
 * tasks, labour, descriptors and items when an order is given, and returns the file's bytes.
 * ProcessPickings takes such a file back. It reads the pickings for the order, links each to an
 * existing or new job line, and inserts one actual per picking. Both methods work on a GUID-named
 * temp file that is deleted in a finally block.
 */
using System;
using OpenNETCF.ORM;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using DrateVex.Model;
using DrateVex.DbAdapter;
using IO = System.IO;

namespace DrateVex.ModelAdapter
{
    using log4net;
    using Config;

	class JobAdapter : BaseAdapter
    {
        internal JobAdapter(IDbAdapter a) : base(a) { }
        
        internal JobHeader[] GetOrders()
        {
            // Selects headers whose status is Open or InProgress and that still have at least one
            // Open line.
            string selectOpenPickings = @"
		                         
			                        (JobHeader.OrderStatus='Open' or JobHeader.OrderStatus = 'InProgress')  
                                    AND 
                                    (select count(*) from JobLines 
            	                        where 
                	                        JobLines.LineStatus = 'Open' AND 
	            	                        JobHeader.OrderNumber = JobLines.OrderNumber ) >0
    	                                    
            ";
            
            return Adapter.PopulateWithCondition<JobHeader>(selectOpenPickings);
        }

        internal ItemMaster[] GetOrderItems(string order)
        {
            // Returns master items whose code appears as LINECODE on an Open line of the given
            // order.
            return Adapter.PopulateWithCondition<ItemMaster>(
                @"
                ItemCode in(
                    select distinct LINECODE
                        from JobLines
                    where 
                        JobLines.LineStatus = 'Open' 
                    AND 
                        JobLines.OrderNumber =@order)", CreateParameter("order",order));
        }

        internal JobLines[] GetOrderLines(string order)
        {
            string select = " JobLines.OrderNumber = @order ";

            return Adapter.PopulateWithCondition<JobLines>(select,CreateParameter("order", order));
        }

        /// <summary>
        /// Matches a picking to its line by order, code type, item code, line number and task. It
        /// returns null when no line matches, and the first match when several do.
        /// </summary>
        internal JobLines GetOrderLine(JobPickLines l)
        {
            string select = @" JobLines.OrderNumber = @order and 
                                  JobLines.CodeType = @codeType and
                                  JobLines.LineCOde = @lineCode and
                                  JobLines.LIneNumber = @lineNumber and
                                  JobLines.TaskName = @taskName ";
            return Adapter.PopulateWithCondition<JobLines>(select,
                    CreateParameter("order",l.OrderNumber),
                    CreateParameter("codeType",l.ItemType),
                    CreateParameter("lineCode",l.ItemCode),
                    CreateParameter("lineNumber",l.LineNumber),
                    CreateParameter("taskName",l.TaskName)).FirstOrDefault();
        }

        internal JobTasks[] GetJobTasks(string order)
        {
            string select = " JobTasks.OrderNumber = @order ";

            return Adapter.PopulateWithCondition<JobTasks>(select, CreateParameter("order", order));
        }
        
        internal JobLinesActuals[] GetJobLineActuals(string order)
        {
            string select = " JobLinesActuals.OrderNumber = @order ";

            return Adapter.PopulateWithCondition<DrateVex.Model.JobLinesActuals>(select, CreateParameter("order", order));
        }
        internal byte[] GetData(string order)
        {
            Logger.Debug("GetOpenPurchaseOrdersData");

            // These start as empty arrays so every BulkInsert below gets a non-null array even
            // when no order is given.
            ItemMaster[]        items = new ItemMaster[0];
            JobLines[]      lines = new JobLines[0];
            JobTasks[]      tasks = new JobTasks[0];
            JobLinesActuals[]   actuals = new JobLinesActuals[0];
            LabourMaster[]      labour = new LabourMaster[0];
            DescriptorMaster[]  descriptor = new DescriptorMaster[0];

            JobHeader[] jobs = GetOrders();

            // Without an order, only jobs and locations are written. Lines, tasks, labour,
            // descriptors and items stay empty.
            if (!string.IsNullOrEmpty(order))
            {
                lines = GetOrderLines(order);
                tasks = GetJobTasks(order);
                labour = (new LabourMasterAdapter(Adapter)).GetAll();
                descriptor = (new DescriptorMasterAdapter(Adapter)).GetAll();
            }
            Logger.Debug("Creating database");
			string tmp = IO.Path.Combine(IO.Path.GetTempPath(), IO.Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            // The file is deleted first because GetStore copies the template to this path, and the
            // copy fails on an existing file.
            if (IO.File.Exists(tmp)) IO.File.Delete(tmp);
            OpenNETCF.ORM.SQLiteDataStore store = GetStore(tmp);
          

            try
            {
                // All inserts share one transaction, so the store gets either every table or none.
                store.BeginTransaction();
        
                Logger.Debug("Insert jobs");
                store.BulkInsert(jobs);
           
                Logger.Debug ("Insert items");
                store.BulkInsert(items);
            
                Logger.Debug ("Insert lines");
                store.BulkInsert(lines);
            
                Logger.Debug ("Insert tasks");
                store.BulkInsert(tasks);
            
                Logger.Debug ("Insert actuals");
                store.BulkInsert(actuals);
           
                Logger.Debug ("Insert descriptors");
                store.BulkInsert(descriptor);
           
                Logger.Debug ("Insert labour");
                store.BulkInsert(labour);
            
                Logger.Debug ("Insert locations");
                store.BulkInsert((new LocationAdapter(Adapter)).Get());

                if (!string.IsNullOrEmpty(order))
                {
                    ItemMasterAdapter itemAdapter = new ItemMasterAdapter(Adapter);
                    store.BulkInsert(itemAdapter.GetAllItems());
                    // Runs after the items are inserted, so the item references are filled into a
                    // store that already holds them.
                    itemAdapter.FillItemReferences(store);
                }
            
                store.Commit();
                // The store is closed before the file is read. The Dispose in finally also covers
                // the case where an insert throws.
                store.Dispose();

				return Adapter.GetBytesFromFile(tmp);
            }
            finally
            {
                store.Dispose();
                // The temp file is removed on success and on failure.
                IO.File.Delete(tmp);
            }
        }

        internal void ProcessPickings(string order, byte[] data, string user)
        {
            //save the data locally for processing . This file is sent by a mini client
			string tmp = IO.Path.Combine(IO.Path.GetTempPath(), IO.Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
			// The uploaded bytes are written to a temp file so they can be opened as a SQLite
			// store.
			IO.File.WriteAllBytes(tmp, data);

            OpenNETCF.ORM.SQLiteDataStore store = new OpenNETCF.ORM.SQLiteDataStore(tmp) { ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Full };
         
            try
            {
				store.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());             
                // Brings the uploaded file's tables up to the model definitions before they are
                // queried.
                store.CreateOrUpdateStore();
            
                // ToArray reads all matching pickings before the store is closed. The loop and the
                // server inserts below then work only on these in-memory objects.
                JobPickLines[] pickings = store.Select<DrateVex.Model.JobPickLines>("OrderNumber", order, false).ToArray();
                store.Dispose();

                // This must run first: it sets HeaderId on pickings not yet linked to a line, and
                // CreateJobLineActuals writes HeaderId into HEADERSYSUNIQUEID.
                CreateLines(pickings, order);
            
                // Each picking gets exactly one actual, tied to the line id that CreateLines
                // assigned.
                foreach (var pl in pickings)
                    CreateJobLineActuals(pl);
            }
            finally
            {
                store.Dispose();
                IO.File.Delete(tmp);
            }
        }
        /// <summary>
        /// Works on the order's current lines plus any created during this call. Pickings whose
        /// HeaderId already equals a line's SysUniqueId are left alone. Others reuse a line with
        /// the same code type, item code and task; line number is not compared here. A new line is
        /// created only when none exists. Example: two pickings for item A on task T with no such
        /// line create one line, and both get its SysUniqueId. Pickings are changed in place.
        /// </summary>
        private void CreateLines(IEnumerable<JobPickLines> pickLines, string order)
        {
            
            List<JobLines> existingLines = new List<JobLines>(GetOrderLines(order));

            foreach (JobPickLines l in pickLines)
            {
                //skip lines already processed
                if (existingLines.Where(t => t.SysUniqueId == l.HeaderId).Any())
                    continue;
                else
                {
                    //look for an existing line with the same item and task
                    JobLines line = existingLines.Where(t => t.CodeType == l.ItemType &&
                                                          t.LineCode == l.ItemCode &&
                                                          t.TaskName == l.TaskName).FirstOrDefault();
                    //add new
                    if (line == null)
                    {
                        line = CreateJobOrderLine(l);
                        // Adding the new line to the list lets later pickings for the same item
                        // and task reuse it instead of creating duplicates.
                        existingLines.Add(line);
                    }
                    // The picking now points at the found or new line. This id becomes
                    // HEADERSYSUNIQUEID in its actual.
                    l.HeaderId = line.SysUniqueId;
                }
             
            }
        }

        private JobLines CreateJobOrderLine(JobPickLines l)
        {
            // New lines start Open with an ordered quantity of 0. They exist only to carry the
            // picked actuals.
            string insertSql = @"
                           INSERT INTO   JOBLINES ( ORDERNUMBER,  LINESTATUS,  CODETYPE,  LINECODE,  LINEDESCRIPTION,  LINEUNIT,  ORDERQTY, TASKNAME,LINENUMBER )  
                                            VALUES( @Order      , 'Open',      @CodeType, @LineCode, @LineDescription, @LineUnit, 0, @TaskName, @LineNumber  )";
            Adapter.ExecuteScallar(insertSql, CreateParameter("Order", l.OrderNumber),
                                        CreateParameter("CodeType",l.ItemType), 
                                        CreateParameter("LineCode",l.ItemCode),
                                        CreateParameter("LineDescription",l.ItemDescription),
                                        CreateParameter("LineUnit",l.ItemUnit),
                                        CreateParameter("TaskName",l.TaskName),
                                        CreateParameter("LineNumber",l.LineNumber));

            // Reads the inserted row back by order, type, code, line number and task to obtain its
            // SysUniqueId.
            return GetOrderLine(l);

        }

        private void CreateJobLineActuals(JobPickLines l)
        {

            // Inserts the actual with fixed values: charge style Chargeable, cost style Actual,
            // invoiced quantity 0 and OverrideLocations 0. HEADERSYSUNIQUEID comes from the
            // picking's HeaderId.
            string insertJobActualsSQL = @"
                            INSERT INTO  JOBLINESACTUALS
                            (
                                ORDERNUMBER,  CODETYPE,  LINECODE,  ACTUALUNIT,  ACTUALQTY,  ACTUALDATE,  ACTUALWAREHOUSE,  ACTUALLOCATION,
                                SERIALNO,  EXPIRYDATE,  BATCHNO,  REVISIONNO,  ITEMGRADE,  ITEMCOLOUR,  ITEMSIZE,
                                CHARGESTYLE,  EMPLOYEENAME,  TASKNAME,  
                                COSTSTYLE,
                                TOTALINVOICEDQTY,
                                CHARGEABLEQTY,
                                RECEIPTDESCRIPTION,  OVERRIDELOCATIONS,   HEADERSYSUNIQUEID
                                ) 
                            VALUES (
                               @Order,  @CodeType,  @LineCode,  @LineUnit,  @Qty ,  @PickDate,  @Warehouse,  @Location,
                               @Serial,   @ItemExpiry,  @ItemBatch,  @ItemRevision,   @ItemGrade,  @ItemColour,   @ItemSize,
                               'Chargeable',   @Employee,  @Task, 
                               'Actual',
                               0,
                               @Qty2,
                               @LineDescription,  0,   @LineId )
                        ";

            DbParameter[] p = { CreateParameter("Order",l.OrderNumber),
                                         CreateParameter("CodeType",l.ItemType), 
                                         CreateParameter("LineCode",l.ItemCode), 
                                         CreateParameter("LineUnit",l.ItemUnit),
                                         CreateParameter("Qty",l.Qty),
                                         CreateParameter("PickDate",l.PickDate),
                                         CreateParameter("Warehouse",l.Warehouse),
                                         CreateParameter("Location",l.Location),
                                         CreateParameter("Serial",l.SerialNo),
                                         CreateParameter("ItemExpiry",l.ExpiryDate),
                                         CreateParameter("ItemBatch",l.BatchNo),
                                         CreateParameter("ItemRevision",l.RevisionNo),
                                         CreateParameter("ItemGrade",l.ItemGrade),
                                         CreateParameter("ItemColour",l.ItemColour),
                                         CreateParameter("ItemSize",l.ItemSize),
                                         CreateParameter("Employee",l.Employee),
                                         CreateParameter("Task",l.TaskName),
                                         CreateParameter("Qty2",l.Qty),
                                         CreateParameter("LineDescription",l.ItemDescription),
                                         CreateParameter("LineId",l.HeaderId)
                                         };

            Adapter.ExecuteScallar(insertJobActualsSQL, p);
        }
    }
}
