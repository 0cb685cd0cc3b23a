// Stand-in for part of the game engine (UnityEngine): compute buffers, compute shaders and GPU readback.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public enum ComputeBufferType { Default, IndirectArguments }

    public sealed class ComputeBuffer : IDisposable
    {
        internal byte[] bytes;

        public ComputeBuffer(int count, int stride, ComputeBufferType type = ComputeBufferType.Default)
        {
            this.count = count;
            this.stride = stride;
            bytes = new byte[(long)count * stride];
        }

        public int count { get; }
        public int stride { get; }

        public bool IsValid() => bytes != null;

        public void Release() => bytes = null;

        public void Dispose() => bytes = null;

        public void SetData(Array data) => SetData(data, 0, 0, data.Length);

        public void SetData<T>(List<T> data) where T : struct => SetData(data.ToArray());

        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            SetData(data.ToArray(), managedBufferStartIndex, computeBufferStartIndex, count);
        }

        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            int size = Marshal.SizeOf(data.GetType().GetElementType());
            count = Math.Min(count, Math.Min(data.Length - managedBufferStartIndex, bytes.Length / size - computeBufferStartIndex));
            Copy(data, managedBufferStartIndex, bytes, computeBufferStartIndex * size, count, true);
        }

        public void GetData(Array data) => GetData(data, 0, 0, data.Length);

        public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count)
        {
            int size = Marshal.SizeOf(data.GetType().GetElementType());
            count = Math.Min(count, Math.Min(data.Length - managedBufferStartIndex, bytes.Length / size - computeBufferStartIndex));
            Copy(data, managedBufferStartIndex, bytes, computeBufferStartIndex * size, count, false);
        }

        // Copies count elements between a struct array and raw bytes, in the array's marshalled layout.
        internal static void Copy(Array data, int index, byte[] raw, int offset, int count, bool toRaw)
        {
            if (count <= 0)
            {
                return;
            }
            var type = data.GetType().GetElementType();
            int size = Marshal.SizeOf(type);
            GCHandle pin;
            try
            {
                pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            }
            catch (ArgumentException)
            {
                IntPtr p = Marshal.AllocHGlobal(size);
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (toRaw)
                        {
                            Marshal.StructureToPtr(data.GetValue(index + i), p, false);
                            Marshal.Copy(p, raw, offset + i * size, size);
                        }
                        else
                        {
                            Marshal.Copy(raw, offset + i * size, p, size);
                            data.SetValue(Marshal.PtrToStructure(p, type), index + i);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
                return;
            }
            try
            {
                IntPtr at = pin.AddrOfPinnedObject() + index * size;
                if (toRaw)
                {
                    Marshal.Copy(at, raw, offset, count * size);
                }
                else
                {
                    Marshal.Copy(raw, offset, at, count * size);
                }
            }
            finally
            {
                pin.Free();
            }
        }
    }

    public sealed class ComputeShader : Object
    {
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer)
        {
        }

        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer)
        {
        }

        public void SetTexture(int kernelIndex, string name, Texture texture, int mipLevel = 0)
        {
        }

        public void SetInt(string name, int val)
        {
        }

        public void SetFloat(string name, float val)
        {
        }

        public void SetBool(string name, bool val)
        {
        }

        public void SetVector(string name, Vector4 val)
        {
        }

        public void SetVectorArray(string name, Vector4[] values)
        {
        }

        public void SetMatrix(string name, Matrix4x4 val)
        {
        }

        /// <summary>
        /// Runs nothing; Unity executes the kernel on the GPU. Buffers keep exactly what SetData
        /// put into them, so reading them back returns that data unchanged.
        /// </summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, Action<AsyncGPUReadbackRequest> callback = null)
        {
            return Request(src, src.bytes?.Length ?? 0, 0, callback);
        }

        public static AsyncGPUReadbackRequest Request(ComputeBuffer src, int size, int offset, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var req = new AsyncGPUReadbackRequest();
            if (src?.bytes == null || offset < 0 || size < 0 || offset + size > src.bytes.Length)
            {
                req.failed = true;
            }
            else
            {
                // The bytes are copied when Request is called, so later SetData calls do not
                // affect this request; Unity reads the GPU data only when the request completes.
                req.data = new byte[size];
                Buffer.BlockCopy(src.bytes, offset, req.data, 0, size);
            }
            if (callback != null)
            {
                // The callback runs only when Complete is called, not inside Request.
                pending.Add(() => callback(req));
            }
            return req;
        }

        // The engine calls back once the request is done, later in the frame, never inside Request.
        internal static readonly List<Action> pending = new List<Action>();

        internal static void Complete()
        {
            var now = pending.ToArray();
            pending.Clear();
            foreach (var a in now)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        internal byte[] data;
        internal bool failed;

        /// <summary>
        /// Always true, even before the callback has run; in Unity a request stays not done until
        /// the GPU readback finishes.
        /// </summary>
        public bool done => true;
        public bool hasError => failed;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            var raw = data ?? new byte[0];
            var result = new T[raw.Length / Marshal.SizeOf(typeof(T))];
            ComputeBuffer.Copy(result, 0, raw, 0, result.Length, false);
            return new NativeArray<T>(result, Allocator.Temp);
        }
    }
}
