// Stand-in for the InShop engine: cache settings and the locks of its Misc.Cache namespace.
using System.Threading;

namespace Quaretix.InShop.Misc.Cache
{
    public enum CachePriority { Low = 1, Normal = 3, High = 5, NotRemovable = 9 }

    public enum CacheType { InMemory, Permanent, INCLUDE_USER_LANGUAGE }

    /// <summary>A flag shared between threads.</summary>
    public class LockBool
    {
        int _Value;
        public LockBool(bool value) { Bool = value; }
        public bool Bool { get { return Interlocked.CompareExchange(ref _Value, 0, 0) == 1; } set { Interlocked.Exchange(ref _Value, value ? 1 : 0); } }
    }

    /// <summary>A lock taken without waiting: a second run is refused while the first one runs.</summary>
    public class RunLock
    {
        int _Locked;
        public bool TryLock() { return Interlocked.CompareExchange(ref _Locked, 1, 0) == 0; }
        public void Unlock() { Interlocked.Exchange(ref _Locked, 0); }
        public bool IsLocked() { return Interlocked.CompareExchange(ref _Locked, 0, 0) == 1; }
    }
}

namespace Quaretix.InShop.GlobalConstants
{
    /// <summary>Where a template stands in the page (the names of the template usage types).</summary>
    public enum TemplatePosition { LAYOUT, MAINBAR, Main, LEFTBAR, RIGHTBAR, API, OUTAPP }

    public enum infrastructureError { NONE = 0, INTERNAL_ERROR = 500 }
}
