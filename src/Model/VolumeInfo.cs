/*
 * Holds an order's volume and weight as strings; carries no Entity attribute.
 */
namespace DrateVex.Model
{
    public class VolumeInfo
    {
        public string OrderNo { get; set; }

        public string Volume { get; set; }

        public string Weight { get; set; }
    }
}
