// Stand-in for the Unity engine (Unity.Collections): NativeArray<T>, here a typed view over a managed byte buffer (a texture's raw data).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
	public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
	{
		private readonly byte[] _bytes;

		public NativeArray(byte[] bytes)
		{
			_bytes = bytes;
		}

		public int Length
		{
			get { return _bytes.Length / Marshal.SizeOf<T>(); }
		}

		public T this[int index]
		{
			get { return MemoryMarshal.Cast<byte, T>(_bytes.AsSpan())[index]; }
			set { MemoryMarshal.Cast<byte, T>(_bytes.AsSpan())[index] = value; }
		}

		public T[] ToArray()
		{
			return MemoryMarshal.Cast<byte, T>(_bytes.AsSpan()).ToArray();
		}

		public void Dispose()
		{
		}

		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
