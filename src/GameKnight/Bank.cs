/*
 * Holds a fixed block of bytes whose addresses wrap, and which can be written to or filled from a
 * binary stream.
 */
using System.IO;

namespace GameKnight
{
    public class Bank : ISerializable
    {
        public Bank(int Size) : this(Size, 0x0)
        {

        }
        private readonly byte[] DataArray = null;
        private readonly int Mask = 0;
        private readonly int Size = 0;
        public Bank(int Size, byte DefaultValue)
        {
            this.Size = Size;
            // Indexing ANDs with Mask, so addresses wrap into range when Size is a power of two;
            // with Size 0x800, index 0x801 reaches element 1.
            Mask = Size - 1;
            DataArray = new byte[Size];
            for (int Index = 0; Index < DataArray.Length; Index++)
            {
                DataArray[Index] = DefaultValue;
            }
        }
        public Bank(byte[] DataArray)
        {
            // Keeps the caller's array itself, so writes through the bank show up in that array.
            this.DataArray = DataArray;
            Size = DataArray.Length;
            Mask = DataArray.Length - 1;
        }
        public byte this[int Index]
        {
            get
            {
                return DataArray[Index & Mask];
            }
            set
            {
                DataArray[Index & Mask] = value;
            }
        }
        public bool Load(BinaryReader BinaryReader)
        {
            BinaryReader.Read(DataArray, 0, Size);
            return true;
        }
        public bool Save(BinaryWriter BinaryWriter)
        {
            BinaryWriter.Write(DataArray);
            return true;
        }
    }
}
