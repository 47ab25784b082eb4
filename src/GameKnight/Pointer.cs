/*
 * Treats an address in some memory space, reached only through the supplied read and write
 * delegates, as a typed pointer with C-style arithmetic. Value is a cached copy fetched at
 * construction and refreshed on each set. The indexer always goes straight to the delegates.
 */
using System.Runtime.InteropServices;

namespace GameKnight
{
    public sealed class Pointer<T>
    {
        public delegate T ReadDelegate(int Address);
        public delegate void WriteDelegate(int Address, T Value);
        public T Value
        {
            get
            {
                return ValueProperty;
            }
            set
            {
                WriteFunction(Address, value);
                // Reading back after the write means the cache holds what the storage kept, not
                // just what was written.
                ValueProperty = ReadFunction(Address);
            }
        }
        public T this[int Offset]
        {
            get
            {
                // Offsets scale by the element size: for int, Size is 4, so Address 0x100 with
                // offset 3 reads 0x10C.
                return ReadFunction(Address + (Offset * Size));
            }
            set
            {
                WriteFunction(Address + (Offset * Size), value);
            }
        }
        public static Pointer<T> operator +(Pointer<T> Pointer, int Amount)
        {
            return new Pointer<T>(Pointer.ReadFunction, Pointer.WriteFunction, Pointer.Address + (Amount * Pointer.Size));
        }
        public static Pointer<T> operator ++(Pointer<T> Pointer)
        {
            return new Pointer<T>(Pointer.ReadFunction, Pointer.WriteFunction, Pointer.Address + Pointer.Size);
        }
        private int Address = 0;
        private readonly ReadDelegate ReadFunction = null;
        private readonly int Size = 0;
        private readonly WriteDelegate WriteFunction = null;
        private T ValueProperty = default(T);
        public Pointer(ReadDelegate ReadFunction, WriteDelegate WriteFunction, int Address)
        {
            this.Address = Address;
            Size = Marshal.SizeOf((object)ValueProperty);
            this.ReadFunction = ReadFunction;
            this.WriteFunction = WriteFunction;
            ValueProperty = ReadFunction(Address);
        }
    }
}
