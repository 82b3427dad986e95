// Stand-in for UICoreFramework.Util.Singleton<T> (the maker's UI library, not served by any registry).
namespace UICoreFramework.Util
{
    /// <summary>One lazily created instance per type, reached through the inherited static Instance.</summary>
    public class Singleton<T> where T : class, new()
    {
        private static readonly object SyncRoot = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                            _instance = new T();
                    }
                }
                return _instance;
            }
        }
    }
}
