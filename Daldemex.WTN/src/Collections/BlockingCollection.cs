using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Collections;

namespace Daldemex.WTN.Collections
{
    /// <summary>
    /// Unbounded FIFO queue. Take blocks while the queue is empty.
    /// </summary>
    public class BlockingCollection<T>
    {
        private Queue<T> _data;
        
        public BlockingCollection()
        {
            _data = new Queue<T>();
        }

        public void Add(T data)
        {
            lock (_data)
            {
                try
                {
                    _data.Enqueue(data);
                    // The pulse is sent only when the queue goes from empty to one item, and it
                    // wakes every waiter, so items added before a waiter dequeues are taken too.
                    if (_data.Count == 1)
                    {
                        Monitor.PulseAll(_data);
                    }
                }
                catch (ThreadInterruptedException)
                {

                }
            }
        }

        public T Take()
        {
            try
            {
                lock (_data)
                {
                    // The count is checked again after every wake-up before the dequeue.
                    while (_data.Count == 0)
                    {
                        Monitor.Wait(_data);
                    }
                    return _data.Dequeue();
                }
            }
            catch (ThreadInterruptedException)
            {
                // An interrupted wait returns default(T), so a caller cannot tell it apart from a
                // queued default value.
                return default(T);
            }
        }
    }
}
