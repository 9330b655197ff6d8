using System.Collections.Generic;

namespace Galnovo
{
    public interface IReadList<T>
    {
        int Count { get; }
        T this[int index] { get; }
    }

    /// <summary>
    /// A List that can be pooled by PoolManager and handed out read-only.
    /// </summary>
    public class AList<T> : List<T>, IReadList<T>, PoolManager.IObject
    {
        public AList()
        {
        }

        public AList(IEnumerable<T> collection) : base(collection)
        {
        }

        public void Reset()
        {
            Clear();
        }
    }
}
