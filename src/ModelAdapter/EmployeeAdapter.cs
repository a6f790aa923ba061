/*
 * Loads active employee resources, optionally narrowed to the given departments and names, sorted
 * by name.
 */
using DrateVex.Model;
using DrateVex.DbAdapter;
using DrateVex.Utility;
using System;
using System.Data.Common;

namespace DrateVex.ModelAdapter
{
    class EmployeeAdapter : BaseAdapter
    {
        internal EmployeeAdapter(IDbAdapter a) : base(a)
        {
        }


        internal ResourceMaster[] Get(string[] departments, string[] users)
        {
            string sqlWhere = "";

            
            string val = DbUtil.CreateMultiSelectionOptionalFilter("DEPARTMENTCODE", departments);
            sqlWhere += val;

            val = DbUtil.CreateMultiSelectionOptionalFilter("RESOURCENAME", users);
            sqlWhere += val;

            // The two optional filters are spliced in at %FILTERS%, ahead of the order by, so they
            // follow the fixed conditions; the '**NonAlloc**' resource is excluded whatever
            // filters are given.
            string sql = "RESOURCETYPE = 'Employee' and RESOURCESTATUS = 'Active' and RESOURCENAME <> '**NonAlloc**'  %FILTERS%    order by RESOURCENAME".Replace("%FILTERS%",sqlWhere);
            return Adapter.PopulateWithCondition<ResourceMaster>(sql);
        }
    }
}
