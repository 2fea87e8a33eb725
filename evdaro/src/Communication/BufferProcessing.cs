using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using evdaro.Assorted;

namespace evdaro.Communication
{
    /// <summary>
    /// Turns a stream of serialized objects, each followed by Communication.Delimiter, back into
    /// objects; bytes of an object not yet complete are kept for the next call.
    /// </summary>
    public class BufferProcessing
    {
        private readonly BinaryFormatter serializer = new BinaryFormatter { Binder = new ReceivedTypesBinder() };
        private byte[] held = new byte[0];

        public byte[] ReceiveBuffer { get; set; } = new byte[65536];

        public IEnumerable<object> GetAllObjects(int count)
        {
            return DeserializeStream(count);
        }

        /// <summary>
        /// Adds the first count bytes of ReceiveBuffer and gives each object now complete. The
        /// delimiter may occur inside an object: a chunk that does not deserialize is joined with
        /// the next one.
        /// </summary>
        public IEnumerable<object> DeserializeStream(int count)
        {
            byte[] received = new byte[count];
            System.Array.Copy(ReceiveBuffer, received, count);
            held = ArrayExtensions.ConcatArrays(held, received);

            List<object> objects = new List<object>();
            int start = 0;
            foreach (int index in held.Locate(Communication.Delimiter))
            {
                if (index < start)
                    continue;
                try
                {
                    objects.Add(serializer.Deserialize(new MemoryStream(held, start, index - start)));
                    start = index + Communication.Delimiter.Length;
                }
                catch (System.Exception)
                {
                }
            }
            held = held.GetElementsFromEnd(start);
            return objects;
        }

        public byte[] GetSerializedObject(object obj)
        {
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, obj);
            stream.Write(Communication.Delimiter, 0, Communication.Delimiter.Length);
            return stream.ToArray();
        }
    }
}
