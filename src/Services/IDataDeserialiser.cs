/*
 * Adds to IDataReader a step that takes the raw bytes and a Cleanup step.
 */
using DrateVex.Interfaces.Model.IO;

namespace DrateVex.Services
{
    public interface IDataDeserialiser : IDataReader
    {
        void Initialise(byte[] data);

        void Cleanup();
    }
}
