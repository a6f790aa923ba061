/*
 * Reads active labour master rows, or finds one row by a value that may be either its code or its
 * barcode.
 */
using DrateVex.Model;
using DrateVex.DbAdapter;
using DrateVex.Utility;
using System.Data.Common;
using System.Linq;

namespace DrateVex.ModelAdapter
{
    class LabourMasterAdapter : BaseAdapter
    {
        internal LabourMasterAdapter(IDbAdapter a) : base(a)
        {
        }

        internal LabourMaster[] GetAll()
        {
           return Adapter.PopulateWithCondition<LabourMaster>("LabourStatus = 'Active'");
        }


        internal LabourMaster Find(string item)
        {
            // The input is bound to both parameters; the first matching row wins, and null means
            // nothing matched.
            return Adapter.PopulateWithCondition<LabourMaster>(
                "LabourCode = @item OR LabourBarcode = @barcode",
                CreateParameter("@item", item), CreateParameter("@barcode", item)).FirstOrDefault();
        }
    }
}
