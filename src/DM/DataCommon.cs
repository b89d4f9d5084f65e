using System.Collections.Generic;

namespace DM
{
    /// <summary>
    /// Base of the shared model objects. The object is its own completeness state and, once a
    /// populator has registered for sources, its own source list.
    /// </summary>
    public abstract class DataCommon : IDataCommon, ICompletenessState, IDataSourceInfoList
    {
        private List<IDataSourceInfo> mSources;

        public long? ObjectID { get; set; }

        public CompletenessStateType CompletenessState { get; set; } = CompletenessStateType.Undefined;

        public ICompletenessState CompletenessStateInterface => this;

        public IDataSourceInfoList DataSourceInfoInterface => mSources != null ? this : null;

        /// <summary>
        /// The object map's key of this object.
        /// </summary>
        public object Key { get; private set; }

        public IReadOnlyList<IDataSourceInfo> Sources => ReadOnly(mSources);

        public void SetKey(object _key)
        {
            Key = _key;
        }

        public void RegisterSourceNotification()
        {
            if (mSources == null)
                mSources = new List<IDataSourceInfo>();
        }

        public void AddSource(IDataSourceInfo _source)
        {
            AddOnce(mSources, _source);
        }

        /// <summary>
        /// Adds an item under the list's lock, leaving out null and what the list already holds,
        /// since several files and threads add the same objects.
        /// </summary>
        internal static void AddOnce<T>(List<T> _list, T _item)
        {
            if (_item == null)
                return;
            lock (_list)
            {
                if (!_list.Contains(_item))
                    _list.Add(_item);
            }
        }

        /// <summary>
        /// A copy of the list taken under its lock.
        /// </summary>
        internal static IReadOnlyList<T> ReadOnly<T>(List<T> _list)
        {
            lock (_list)
            {
                return _list.ToArray();
            }
        }
    }
}
