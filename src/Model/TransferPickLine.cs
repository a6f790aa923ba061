/*
 * Maps a transfer pick record that adds a header id and a destination warehouse and location to
 * the base pick. IsTheSame first requires the other pick to be a TransferPickLine with the same
 * header and destination, then applies the base item-identity check. Merge adds another line's
 * quantity into this one. Duplicate gives a member-wise copy, and PrintFormated appends the
 * transfer fields to the base debug text.
 */
using OpenNETCF.ORM;
using System.Linq;
using System.Text;

namespace DrateVex.Model
{
    [Entity(KeyScheme = KeyScheme.Identity)]
    public class TransferPickLine : BasePick
    {
        [Field(AllowsNulls=false)]
        public double HeaderId { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string DestinationWarehouse { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string DestinationLocation { get; set; }

        public override bool IsTheSame(IPick n)
        {
            TransferPickLine m = n as TransferPickLine;
            // A pick of any other type returns false here instead of reaching the base comparison.
            if (m == null)
            {
                return false;
            }

            if (this.HeaderId != m.HeaderId)
            {
                return false;
            }

            if (this.DestinationWarehouse != m.DestinationWarehouse) 
            {
                return false;
            }

            if (this.DestinationLocation != m.DestinationLocation)
            {
                return false;
            }

            return base.IsTheSame(n);
        }

        /// <summary>
        /// Adds only n.Qty, e.g. 3 + 2 gives 5. Id, location and every other field of this line
        /// stay as they were.
        /// </summary>
        public void Merge(TransferPickLine n)
        {
            this.Qty += n.Qty;
        }

        public TransferPickLine Duplicate()
        {
            return this.Copy<TransferPickLine>();
        }

        /// <summary>
        /// Hides the base method rather than overriding it, so a call through a BasePick reference
        /// prints without the destination and header fields.
        /// </summary>
        internal string PrintFormated()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(base.PrintFormated());
            sb.AppendFormat(" DstW:{0} DstL:{1} HdrId:{2}", this.DestinationWarehouse, this.DestinationLocation, this.HeaderId);
            return sb.ToString();
        }
    }
}
