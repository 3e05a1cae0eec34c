using System.Collections.Generic;

/// <summary>
/// Thread-safe class for dealing with access to a Disctionary collection from multiple threads
/// </summary>
public class SafeDictionary<TKey, TValue>
{
    private readonly object _padlock = new object();
    private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

    public bool tryGetValue(TKey key, out TValue value)
    {
        lock (_padlock)
        {
            return _dictionary.TryGetValue(key, out value);
        }
    }

    public TValue this[TKey key]
    {
        get { lock (_padlock) { return _dictionary[key]; } }
    }

    /// <summary>
    /// Exposing GetEnumerator lets callers use foreach over the key/value pairs, a copy taken under
    /// the lock, so an add from another thread does not break the loop.
    /// </summary>
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        lock (_padlock)
        {
            return new List<KeyValuePair<TKey, TValue>>(_dictionary).GetEnumerator();
        }
    }

    /// <summary>
    /// Adding a key that is already present is ignored, so the first value stored for a key is
    /// kept.
    /// </summary>
    public void add(TKey key, TValue value)
    {
        lock (_padlock)
        {
            if (_dictionary.ContainsKey(key))
            {
                return;
            }
            _dictionary.Add(key, value);
        }
    }
}
