using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// Wrapper class for supporting the thread safe dictionary operations.
    /// </summary>
    /// <typeparam name="Tkey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class GenericSyncDictionary<Tkey, TValue> where Tkey : class where TValue : class
    {
        /// <summary>
        /// Dictionary to hold the entities.
        /// </summary>
        private readonly Dictionary<Tkey, TValue> _genericSyncDictionary;

        /// <summary>
        /// Synchronization object.
        /// </summary>
        private object _locker = new object();

        /// <summary>
        /// This is default constructor for the class.
        /// </summary>
        public GenericSyncDictionary()
        {
            // Every access below goes through _locker; the inner dictionary is never exposed.
            _genericSyncDictionary = new Dictionary<Tkey, TValue>();
        }

        /// <summary>
        /// Adds the new entry to the dictionary.
        /// Adds only if the key does not exist.
        /// </summary>
        /// <param name="key">Key of the entry.</param>
        /// <param name="value">Value of the entry.</param>
        public void Add(Tkey key, TValue value)
        {
            lock (_locker)
            {
                // A duplicate key keeps its first value without throwing, unlike SetValue, which
                // overwrites. A null key throws ArgumentNullException from Dictionary.
                if (!_genericSyncDictionary.ContainsKey(key))
                {
                    _genericSyncDictionary.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Checks whether the key exists.
        /// </summary>
        /// <param name="key">Key to check.</param>
        /// <returns>True only if the key exists.</returns>
        public bool ContainsKey(Tkey key)
        {
            lock (_locker)
            {
                // The result can be stale as soon as the lock is released. A ContainsKey followed
                // by GetValue is not atomic.
                return _genericSyncDictionary.ContainsKey(key);
            }
        }

        /// <summary>
        /// Gets the value based on the key.
        /// If does not exist, return default value.
        /// </summary>
        /// <param name="key">Key of the entry.</param>
        public TValue GetValue(Tkey key)
        {
            lock (_locker)
            {
                TValue value;
                value = null;

                if (_genericSyncDictionary.TryGetValue(key, out value))
                {
                    return value;
                }
                else
                {
                    // TValue is a class, so default is null. A missing key and a stored null
                    // return the same value.
                    return default(TValue);
                }
            }
        }

        /// <summary>
        /// Sets the value based on the key.
        /// If does not exist, add the key.
        /// </summary>
        /// <param name="key">Key of the entry.</param>
        /// <param name="value">Value of the entry.</param>
        public void SetValue(Tkey key, TValue value)
        {
            lock (_locker)
            {
                // Insert or overwrite in one locked step.
                if (_genericSyncDictionary.ContainsKey(key))
                {
                    _genericSyncDictionary[key] = value;
                }
                else
                {
                    _genericSyncDictionary.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Clears the dictionary.
        /// </summary>
        public void Clear()
        {
            lock (_locker)
            {
                _genericSyncDictionary.Clear();
            }
        }
    }
}
