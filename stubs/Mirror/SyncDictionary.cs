// Stand-in for Mirror's synchronized dictionary (Mirror is not on this machine): the entries, and
// Callback raised on each change as Mirror raises it. SerializeKey/Item and DeserializeKey/Item
// write and read an entry's parts; a subclass may override them, and the ones given here handle
// the key and value types the game's dictionaries use (int, uint, string, Vector4).
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
	public class SyncDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		public enum Operation : byte { OP_ADD, OP_CLEAR, OP_REMOVE, OP_SET }

		public delegate void SyncDictionaryChanged (Operation op, TKey key, TValue item);

		public event SyncDictionaryChanged Callback;

		readonly Dictionary<TKey, TValue> m_Items = new Dictionary<TKey, TValue>();

		public TValue this[TKey key]
		{
			get { return m_Items[key]; }
			set
			{
				Operation op = m_Items.ContainsKey(key) ? Operation.OP_SET : Operation.OP_ADD;
				m_Items[key] = value;
				Callback?.Invoke(op, key, value);
			}
		}

		public void Add (TKey key, TValue value)
		{
			m_Items.Add(key, value);
			Callback?.Invoke(Operation.OP_ADD, key, value);
		}

		public bool Remove (TKey key)
		{
			if (!m_Items.TryGetValue(key, out TValue item)) return false;
			m_Items.Remove(key);
			Callback?.Invoke(Operation.OP_REMOVE, key, item);
			return true;
		}

		public bool ContainsKey (TKey key) { return m_Items.ContainsKey(key); }

		public bool TryGetValue (TKey key, out TValue value) { return m_Items.TryGetValue(key, out value); }

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator () { return m_Items.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator(); }

		public virtual void SerializeKey (NetworkWriter writer, TKey item) { writer.Write(item); }

		public virtual TKey DeserializeKey (NetworkReader reader) { return reader.Read<TKey>(); }

		public virtual void SerializeItem (NetworkWriter writer, TValue item) { writer.Write(item); }

		public virtual TValue DeserializeItem (NetworkReader reader) { return reader.Read<TValue>(); }
	}
}
