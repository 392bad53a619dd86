// Stand-in for Mirror's synchronized list (Mirror is not on this machine): the list's contents,
// and Callback raised on each change as Mirror raises it.
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
	public class SyncList<T> : IEnumerable<T>
	{
		public enum Operation : byte { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }

		public delegate void SyncListChanged (Operation op, int itemIndex, T oldItem, T newItem);

		public event SyncListChanged Callback;

		readonly List<T> m_Items = new List<T>();

		public void Add (T item)
		{
			m_Items.Add(item);
			Callback?.Invoke(Operation.OP_ADD, m_Items.Count - 1, default, item);
		}

		public bool Remove (T item)
		{
			int index = m_Items.IndexOf(item);
			if (index < 0) return false;
			m_Items.RemoveAt(index);
			Callback?.Invoke(Operation.OP_REMOVEAT, index, item, default);
			return true;
		}

		public bool Contains (T item) { return m_Items.Contains(item); }

		public IEnumerator<T> GetEnumerator () { return m_Items.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator(); }
	}

	public class SyncListInt : SyncList<int> { }

	public class SyncListString : SyncList<string> { }
}
