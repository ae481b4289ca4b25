using System;
using System.IO;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Turns an object into a stream and a server's response back into an object.
    /// </summary>
    public interface ISerializer
    {
        void serialize(Object obj, Stream stream);
        Object deserialize(Stream stream);
    }
}
