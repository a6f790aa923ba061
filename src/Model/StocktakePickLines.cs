/*
 * Stocktake pick table: BasePick fields with an ORM-generated identity key.
 */
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    [Entity(KeyScheme.Identity)]
    public class StocktakePickLines : BasePick
    {
    }
}
