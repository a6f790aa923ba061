/*
 * Reads active descriptor master rows, or finds one row by a value that may be either its code or
 * its barcode.
 */
using DrateVex.Model;
using DrateVex.DbAdapter;
using DrateVex.Utility;
using System.Data.Common;
using System.Linq;

namespace DrateVex.ModelAdapter
{
    class DescriptorMasterAdapter : BaseAdapter
    {
        internal DescriptorMasterAdapter(IDbAdapter a) : base(a)
        {
        }

        internal DescriptorMaster[] GetAll()
        {
            return Adapter.PopulateWithCondition<DescriptorMaster>("DescriptorStatus = 'Active'");
        }


        internal DescriptorMaster Find(string item)
        {
            // The input is bound to both parameters; the first matching row wins, and null means
            // nothing matched.
            return Adapter.PopulateWithCondition<DescriptorMaster>(
                "DescriptorCode = @item OR DescriptorBarcode = @barcode",
                CreateParameter("@item", item), CreateParameter("@barcode", item)).FirstOrDefault();
        }
    }
}
