// Stand-in for the InShop engine: its CacheManager, a plain in-memory cache keyed by type, key and the
// numeric context (profile, language, ...). Priority, expiry, cache-type and memory-type arguments are taken and not used.
using System;
using System.Collections.Concurrent;

namespace Quaretix.InShop
{
    public class CacheManager
    {
        public static class Common
        {
            public enum CacheItemPriority { Low, Default, High, NotRemovable }
        }

        public class PermanentMemoryType { }

        readonly ConcurrentDictionary<string, object> _Items = new ConcurrentDictionary<string, object>();

        static string Key(string type, string key, int a, int b, int c, int d, int e)
        {
            return string.Join("|", type, key, a, b, c, d, e);
        }

        public void Add(string type, string key, object value, int a, int b, int c, int d, int e, params object[] settings)
        {
            _Items[Key(type, key, a, b, c, d, e)] = value;
        }

        public object Get(string type, string key, int a, int b, int c, int d, int e)
        {
            object value;
            return _Items.TryGetValue(Key(type, key, a, b, c, d, e), out value) ? value : null;
        }

        /// <summary>An item from the memory of the given type (PermanentMemoryType, ...): one memory here.</summary>
        public object Get(string type, string key, int a, int b, int c, int d, int e, Type memoryType)
        {
            return Get(type, key, a, b, c, d, e);
        }

        public void Remove(string type, string key, int a, int b, int c, int d, int e)
        {
            object value;
            _Items.TryRemove(Key(type, key, a, b, c, d, e), out value);
        }

        public void Clear() { _Items.Clear(); }
    }
}

namespace Quaretix.Framework
{
    public class CacheManager
    {
        public enum EnumPriority { cpLow, cpNormal, cpHigh }
    }
}
