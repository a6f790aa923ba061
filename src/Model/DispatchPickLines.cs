/*
 * Maps a dispatch pick record that adds delivery, header, sales line, carton, category and
 * required and remaining quantities to the base pick. Its two matching rules extend the base
 * item-identity check with delivery and header, one of them also by carton.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
	#region Sql Table Mapping
	[Entity(KeyScheme = KeyScheme.Identity)]
	public class DispatchPickLines : BasePick
	{
        [Field(AllowsNulls = false)]
        public int DeliveryNo { get; set; }

        [Field(AllowsNulls = false)]
        public double HeaderId { get; set; }

        [Field(AllowsNulls = false)]
        public double SalesLineId { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string Carton { get; set; }

        [Field(Length = 20, AllowsNulls = true)]
        public string Category { get; set; }

        [Field(AllowsNulls = true)]
        public double RequiredQty { get; set; }

        [Field(AllowsNulls = true)]
        public double RemainingQty { get; set; }

        /// <summary>
        /// SalesLineId, Category, RequiredQty and RemainingQty do not take part, so lines that
        /// differ only in these are treated as the same.
        /// </summary>
        public override bool IsTheSame(IPick pick)
        {
            // "as" yields null for any other IPick type, and base.IsTheSame then reads properties
            // from it and throws. Callers must pass a DispatchPickLines.
            var m = pick as DispatchPickLines;

            if (!base.IsTheSame(m))
            {
                return false;
            }

            if(this.DeliveryNo != m.DeliveryNo)
            {
                return false;
            }

            if(this.Carton != m.Carton)
            {
                return false;
            }

            if(this.HeaderId != m.HeaderId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drops the carton check, so picks of the same lot, delivery and header match even when
        /// packed into different cartons. It has the same need for a DispatchPickLines argument.
        /// </summary>
        public bool IsTheSameIgnoreCarton(IPick pick)
        {
            var m = pick as DispatchPickLines;

            if (!base.IsTheSame(m))
            {
                return false;
            }

            if (this.DeliveryNo != m.DeliveryNo)
            {
                return false;
            }

            if (this.HeaderId != m.HeaderId)
            {
                return false;
            }

            return true;
        }

        public DispatchPickLines Duplicate()
        {
            return this.Copy<DispatchPickLines>();
        }
    }
	#endregion
}
