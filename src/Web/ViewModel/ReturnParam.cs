/*
 * A single name and value pair, both strings.
 */
using System.Web;

namespace DrateVex.Web.ViewModel
{
    public class ReturnParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
