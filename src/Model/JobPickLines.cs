/*
 * Maps a job pick record: a base pick plus task name, optional task sequence, header id, item type
 * and description. It adds no matching rules, so comparisons fall back to BasePick's item-identity
 * check.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    #region Sql Table Mapping
    [Entity(KeyScheme = KeyScheme.Identity)]
    public class JobPickLines : BasePick
    {
        [Field(Length = 20, AllowsNulls = false)]
        public string TaskName { get; set; }
        [Field(AllowsNulls = true)]
        public int? TaskSequence { get; set; }
        [Field(AllowsNulls = false)]
        public double HeaderId { get; set; }
        [Field(Length = 20, AllowsNulls = false)]
        public string ItemType { get; set; }
        [Field(Length = 100, AllowsNulls = true)]
        public string ItemDescription { get; set; }
    }
    #endregion
}
