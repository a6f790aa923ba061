/*
 * Declares an empty internal class that has no members or behaviour.
 */
namespace DrateVex.Services
{
  class DrateVexMemoryCaching
  {
  }
}
