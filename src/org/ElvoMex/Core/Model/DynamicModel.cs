/*
 * Holds named values of any type and raises a change event through its own EventManager. Reads and
 * writes of the dictionary lock on it, but events are raised after the lock is released, on the
 * caller's thread. Get converts the stored value with ValueConverter.TryConvert and returns the
 * default when the key is absent or the conversion fails.
 */
using System.Collections.Generic;

namespace org.ElvoMex.Core.Model
{
    /// <summary>
    /// Named values with change events: Set raises "On{key}Changed" with the new value when it
    /// differs from the stored one, Refresh raises it always. Numbers convert on read.
    /// </summary>
    public class DynamicModel
    {
        private readonly Dictionary<string, object> _values;

        public EventManager EventManager { get; } = new EventManager();

        public DynamicModel() : this(null)
        {
        }

        public DynamicModel(Dictionary<string, object> values)
        {
            // Copies the given dictionary, so later edits to the caller's dictionary don't reach
            // the model.
            _values = values != null ? new Dictionary<string, object>(values) : new Dictionary<string, object>();
        }

        public T Get<T>(string key) => Get(key, default(T));

        public T Get<T>(string key, T defaultValue)
        {
            object value;
            lock (_values)
            {
                if (!_values.TryGetValue(key, out value)) return defaultValue;
            }
            return ValueConverter.TryConvert<T>(value, out var result) ? result : defaultValue;
        }

        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public List<T> GetList<T>(string key, List<T> defaultValue) => Get(key, defaultValue);

        public void Set(string key, object value)
        {
            object old;
            lock (_values)
            {
                _values.TryGetValue(key, out old);
                _values[key] = value;
            }
            // Equals compares boxed values, so setting 5 over 5 raises nothing, while an int 5
            // over a long 5 raises an event because the types differ; setting null on a new key
            // raises nothing.
            if (!Equals(old, value))
            {
                EventManager.Invoke(Constants.OnChanged(key), value);
            }
        }

        public void Refresh(string key)
        {
            EventManager.Invoke(Constants.OnChanged(key), Get<object>(key));
        }
    }
}
