// Stand-in for Unity.Collections.NativeArray (the Unity engine is not on this machine): a plain
// managed array behind Unity's API.
namespace Unity.Collections
{
	public struct NativeArray<T> where T : struct
	{
		T[] m_Array;

		// A view of the array, as Unity's readback hands out its own buffer.
		internal NativeArray (T[] array) { m_Array = array; }

		public bool IsCreated { get { return m_Array != null; } }

		public int Length { get { return m_Array == null ? 0 : m_Array.Length; } }

		public T this[int index]
		{
			get { return m_Array[index]; }
			set { m_Array[index] = value; }
		}
	}
}
