// Stand-in for the framework's PinnedArray<T>, which no package registry serves. It is a small
// working replacement written from this library's calls and holds only the members it uses.
using System.Linq;
using System.Runtime.InteropServices;

namespace Torritix.Client.Framework.Helper
{
    /// <summary>
    /// Keeps an array pinned in memory until Dispose, which clears it and releases the pin.
    /// </summary>
    public class PinnedArray<T> : IDisposable where T : struct
    {
        #region Public Constructors

        /// <summary>
        /// Pins the given array; it is cleared on Dispose.
        /// </summary>
        public PinnedArray(T[] data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            _handle = GCHandle.Alloc(Data, GCHandleType.Pinned);
        }

        /// <summary>
        /// Takes over the array of another pinned array, which is disposed with this one.
        /// </summary>
        public PinnedArray(PinnedArray<T> source) : this(source?.Data)
        {
            Source = source;
        }

        #endregion Public Constructors

        #region Public Properties

        public T[] Data { get; }

        #endregion Public Properties

        #region Equality

        /// <summary>
        /// Compares the contents of the two arrays.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PinnedArray<T> other && Data.SequenceEqual(other.Data);
        }

        /// <summary>
        /// Overridden with Equals to avoid warning CS0659.
        /// </summary>
        public override int GetHashCode()
        {
            return Data.Length;
        }

        #endregion Equality

        #region IDisposable Support

        public void Dispose()
        {
            if (_handle.IsAllocated)
            {
                Array.Clear(Data, 0, Data.Length);
                _handle.Free();
            }

            Source?.Dispose();
        }

        #endregion IDisposable Support

        #region Private Fields

        private readonly PinnedArray<T> Source;
        private GCHandle _handle;

        #endregion Private Fields
    }
}
