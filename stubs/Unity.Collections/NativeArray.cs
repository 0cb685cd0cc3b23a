// Stand-in for part of the game engine (Unity.Collections): native arrays, held as managed arrays.
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;

        /// <summary>
        /// The allocator is ignored: memory is a managed array, where Unity allocates unmanaged
        /// memory.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            items = new T[length];
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            items = (T[])array.Clone();
        }

        public int Length => items?.Length ?? 0;
        public bool IsCreated => items != null;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public T[] ToArray() => items == null ? new T[0] : (T[])items.Clone();

        public void CopyTo(T[] array) => Array.Copy(items, array, Length);

        public void Dispose() => items = null;
    }
}
