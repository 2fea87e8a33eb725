/*
 * Contract for a producer/consumer store: TryAdd and TryTake report success as a bool, and ToArray
 * and CopyTo copy the items out.
 */
using System.Collections;
using System.Collections.Generic;

namespace Daldemex.WTN.Collections
{
    public interface IProducerConsumerCollection<T> : IEnumerable<T>, IEnumerable, ICollection
    {
        void CopyTo(T[] array, int index);
        bool TryAdd(T item);
        bool TryTake(out T item);
        T[] ToArray();
    }
}
