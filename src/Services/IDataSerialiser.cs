using System.Collections;
using System.Collections.Generic;

namespace DrateVex.Services
{
    /// <summary>
    /// Provides mechanism for serialising collected data.
    /// </summary>
    public interface IDataSerialiser
    {
        /// <summary>
        /// Turns the rows collected by IDataCollector into a single byte payload.
        /// </summary>
        byte[] Serialise(IList<IList> collection);
    }    
}
