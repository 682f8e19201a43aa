using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLNOTEC.Support
{
  /// <summary>Producer/consumer queue: one worker thread hands each item, in order, to onDequeued.</summary>
  public class PCQueue<T> : IDisposable
  {
    public Action<T> onDequeued;

    private readonly Queue<T> _items = new Queue<T>();
    private readonly int _capacity;
    private bool _disposed;

    public PCQueue(string name, ThreadPriority priority, int capacity)
    {
      _capacity = capacity;
      new Thread(work) { IsBackground = true, Name = name, Priority = priority }.Start();
    }

    public bool TryEnqueue(T item)
    {
      lock (_items)
      {
        if (_disposed || _items.Count >= _capacity) return false;
        _items.Enqueue(item);
        Monitor.Pulse(_items);
        return true;
      }
    }
    public void Dispose()
    {
      lock (_items)
      {
        _disposed = true;
        Monitor.PulseAll(_items);
      }
    }
    private void work()
    {
      while (true)
      {
        T item;
        lock (_items)
        {
          while (_items.Count == 0 && !_disposed) Monitor.Wait(_items);
          if (_disposed) return;
          item = _items.Dequeue();
        }
        onDequeued?.Invoke(item);
      }
    }
  }
}
