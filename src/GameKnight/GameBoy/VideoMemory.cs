namespace GameKnight.GameBoy
{
	using System;

	using System.Drawing;

	using System.IO;

	/// \addtogroup GameBoy_Class GameBoy Classes
	/// @{

	/// \addtogroup VideoMemory_Class VideoMemory Class
	/// @{

	/// \brief Represents the GB/GBC video memory.
	///
	/// Represents the memory of the GB and GBC video system and provides access to various components within.
	public class VideoMemory : IVideoMemory, ISerializable
	{
		// Const
		private readonly AttributeTable[] AttributeTableArray = new AttributeTable[2];
		// Const, Read only BNK registry
		private readonly Register.BNK BNK = null;
		// Const
		private readonly Map[] MapArray = new Map[2];
		// Const
		private readonly NameTable[] NameTableArray = new NameTable[2];
		// Const, Read only palette array
		private readonly IPalette[] PaletteArray = null;
		// Const
		private readonly PatternTable[] PatternTableArray = new PatternTable[4];
		//Const
		private readonly Sprite[] SpriteArray = new Sprite[64];

		
		/// \brief Is used to create a new VideoMemory object.
		/// 
		/// Is used to create a new VideoMemory object.
		/// 
		/// \param[in] Console A reference to the IConsole this VideoMemory shall be a part of.
		public VideoMemory(IConsole Console)
		{
			// The presence of the BNK register decides the palette set. With BNK there are two
			// palette registers, BCP and OCP. Without it there are three: BGP, OBP0 and OBP1.
			// Index 0 is always the background palette.
			BNK = Console.GetRegister<Register.BNK>();
			if (BNK != null)
			{
				PaletteArray = new IPalette[2];
				PaletteArray[0] = Console.GetRegister<Register.BCP>();
				PaletteArray[1] = Console.GetRegister<Register.OCP>();
			}
			else
			{
				PaletteArray = new IPalette[3];
				PaletteArray[0] = Console.GetRegister<Register.BGP>();
				PaletteArray[1] = Console.GetRegister<Register.OBP0>();
				PaletteArray[2] = Console.GetRegister<Register.OBP1>();
			}
			NameTableArray[0] = new NameTable(this, 0x9800);
			NameTableArray[1] = new NameTable(this, 0x9C00);
			AttributeTableArray[0] = new AttributeTable(this, 0xB800);
			AttributeTableArray[1] = new AttributeTable(this, 0xBC00);
			PatternTableArray[0] = new PatternTable(this, 0x8000);
			PatternTableArray[1] = new PatternTable(this, 0x8800);
			PatternTableArray[2] = new PatternTable(this, 0xA000);
			PatternTableArray[3] = new PatternTable(this, 0xA800);
			MapArray[0] = new Map(Console, NameTableArray[0], AttributeTableArray[0]);
			MapArray[1] = new Map(Console, NameTableArray[1], AttributeTableArray[1]);
			for (int Index = 0; Index < SpriteArray.Length; Index++)
			{
				SpriteArray[Index] = new Sprite(Console, this, 0xFE00 | Index);
			}
		}


		/// \brief Get the array of IAttributeTable objects.
		/// 
		/// Is used to get the array of IAttributeTable objects.
		public IAttributeTable[] GetAttributeTables()
		{
			return AttributeTableArray;
		}


		/// \brief Get the array of IMap objects.
		/// 
		/// Is used to get the array of IMap objects.
		public IMap[] GetMaps()
		{
			return MapArray;
		}


		/// \brief Get the array of INameTable objects.
		/// 
		/// Is used to get the array of INameTable objects.
		public INameTable[] GetNameTables()
		{
			return NameTableArray;
		}


		/// \brief Get the IPalette at Index.
		/// 
		/// Is used to get the IPalette at Index.
		/// 
		/// \param[in] Index The Index of the IPalette.
		public IPalette GetPalette(int Index)
		{
			if ((Index >= 0) && (Index < PaletteArray.Length))
			{
				return PaletteArray[Index];
			}
			// An index outside the array returns null. On instances with BNK, index 2 is always
			// out of range.
			return null;
		}


		/// \brief Get the array of IPalette objects.
		/// 
		/// Is used to get the array of IPalette objects.
		public IPalette[] GetPalettes()
		{
			return PaletteArray;
		}


		/// \brief Get the IPatternTable at Index.
		/// 
		/// Is used to get the IPatternTable at Index.
		/// 
		/// \param[in] Index The Index of the IPatternTable.
		public IPatternTable GetPatternTable(int Index)
		{
			if ((Index >= 0) && (Index < PatternTableArray.Length))
			{
				return PatternTableArray[Index];
			}
			// An index outside 0-3 returns null.
			return null;
		}


		/// \brief Get the array of IPatternTable objects.
		/// 
		/// Is used to get the array of IPatternTable objects.
		public IPatternTable[] GetPatternTables()
		{
			return PatternTableArray;
		}


		/// \brief Get the array of Sprite objects.
		/// 
		/// Is used to get the array of Sprite objects.
		public ISprite[] GetSprites()
		{
			// Only the first 40 of the 64 sprites are exposed. A new array is returned on each
			// call, so callers may reorder it without changing SpriteArray.
			var SpriteArray = new ISprite[40];
			Array.Copy(this.SpriteArray, SpriteArray, SpriteArray.Length);
			return SpriteArray;
		}


		/// \brief Implements the ILoadable interface.
		///
		/// Is used to load the VideoMemory data from Stream.
		/// The time neccessary to execute this member function is O(n) for input and output (n stands for the bytes read by this member).
		///
		/// \param[in] BinaryReader  The BinaryReader which contains the data.
		public bool Load(BinaryReader BinaryReader)
		{
			if (BinaryReader.ReadString() != "VideoMemory")
			{
				return false;
			}
			// Only format version 1 is accepted. Both the tag and the version are checked before
			// any table is read, so a mismatch leaves the contents unchanged.
			if (BinaryReader.ReadInt32() != 1)
			{
				return false;
			}
			NameTableArray[0].Load(BinaryReader);
			NameTableArray[1].Load(BinaryReader);
			PatternTableArray[0].Load(BinaryReader);
			PatternTableArray[1].Load(BinaryReader);
			// The bank 1 tables are read only when BNK exists, so the order and the BNK condition
			// must match Save. Data saved with BNK cannot be loaded by an instance without it,
			// because the stream position would not line up.
			if (BNK != null)
			{
				AttributeTableArray[0].Load(BinaryReader);
				AttributeTableArray[1].Load(BinaryReader);
				PatternTableArray[2].Load(BinaryReader);
				PatternTableArray[3].Load(BinaryReader);
			}
			return true;
		}


		/// \brief Read an 8-bit value from Address.
		///
		/// Is used to read an 8-bit value from Address.
		/// \param[in] Address The address of the data.
		/// \return The 8-bit value read.
		public byte ReadU8(int Address)
		{
			// Bits 10-13 pick one 1K slice of the 16K range. Bit 13 separates bank 0
			// (0x8000-0x9FFF) from bank 1 (0xA000-0xBFFF). For example, 0x9C10 & 0x3C00 = 0x1C00
			// selects NameTable[1], and 0xB800 & 0x3C00 = 0x3800 selects AttributeTable[0]. All 16
			// values of the field are handled, and Address is passed on to the table unchanged.
			switch (Address & 0x3C00)
			{
				case 0x0000:
				case 0x0400:
				case 0x0800:
				case 0x0C00:
					{
						return this.PatternTableArray[0][Address];
					}
				case 0x1000:
				case 0x1400:
					{
						return this.PatternTableArray[1][Address];
					}
				case 0x1800:
					{
						return this.NameTableArray[0][Address];
					}
				case 0x1C00:
					{
						return this.NameTableArray[1][Address];
					}
				case 0x2000:
				case 0x2400:
				case 0x2800:
				case 0x2C00:
					{
						return this.PatternTableArray[2][Address];
					}
				case 0x3000:
				case 0x3400:
					{
						return this.PatternTableArray[3][Address];
					}
				case 0x3800:
					{
						return this.AttributeTableArray[0][Address];
					}
				case 0x3C00:
					{
						return this.AttributeTableArray[1][Address];
					}
			}
			// Not reachable
			return 0;
		}


		/// \brief Read a 16-bit value from Address.
		///
		/// Is used to read a 16-bit value from Address.
		/// \param[in] Address The address of the data.
		/// \return The 16-bit value read.
		public ushort ReadU16(int Address)
		{
			// The value is little-endian: the low byte comes from Address and the high byte from
			// Address + 1. Each byte is routed separately, so a pair that straddles a 1K boundary
			// reads from two tables.
			return (ushort)(ReadU8(Address) | (ReadU8(Address + 1) << 8));
		}


		/// \brief Implements the ISavable interface.
		///
		/// Is used to save the VideoMemory data to Stream.
		/// The time neccessary to execute this member function is O(n) for input and output (n stands for the bytes read by this member).
		///
		/// \param[in] BinaryWriter  The BinaryWriter this method shall use to perform write operations.
		public bool Save(BinaryWriter BinaryWriter)
		{
			BinaryWriter.Write("VideoMemory");
			BinaryWriter.Write(1);
			NameTableArray[0].Save(BinaryWriter);
			NameTableArray[1].Save(BinaryWriter);
			PatternTableArray[0].Save(BinaryWriter);
			PatternTableArray[1].Save(BinaryWriter);
			// The 0x8800-0x8FFF range is stored twice, once in each of the first two pattern
			// tables. Keep this order in step with Load.
			if (BNK != null)
			{
				AttributeTableArray[0].Save(BinaryWriter);
				AttributeTableArray[1].Save(BinaryWriter);
				PatternTableArray[2].Save(BinaryWriter);
				PatternTableArray[3].Save(BinaryWriter);
			}
			return true;
		}


		/// \brief Write an 8-bit value to Address.
		///
		/// Is used to write an 8-bit value to Address.
		/// \param[in] Address The address in virtual memory to write the data to.
		/// \param[in] Value The 8-bit value to write.
		public void WriteU8(int Address, byte Value)
		{
			// Uses the same 1K slicing as ReadU8. An address outside 0x8000-0xBFFF is folded onto
			// a slice by the mask, so 0xC000 lands in PatternTable[0].
			switch (Address & 0x3C00)
			{
				case 0x0000:
				case 0x0400:
					{
						this.PatternTableArray[0][Address] = Value;
						break;
					}
				case 0x0800:
				case 0x0C00:
					{
						// Bytes 0x0800-0x0FFF of this bank lie in both PatternTable[0]
						// (0x8000-0x8FFF) and PatternTable[1] (0x8800-0x97FF), so the byte is
						// written into both to keep the two copies equal. ReadU8 reads this range
						// from PatternTable[0] only.
						this.PatternTableArray[0][Address] = this.PatternTableArray[1][Address] = Value;
						break;
					}
				case 0x1000:
				case 0x1400:
					{
						this.PatternTableArray[1][Address] = Value;
						break;
					}
				case 0x1800:
					{
						this.NameTableArray[0][Address] = Value;
						break;
					}
				case 0x1C00:
					{
						this.NameTableArray[1][Address] = Value;
						break;
					}
				case 0x2000:
				case 0x2400:
					{
						this.PatternTableArray[2][Address] = Value;
						break;
					}
				case 0x2800:
				case 0x2C00:
					{
						// This is the bank 1 counterpart of the shared range: 0xA800-0xAFFF is
						// held by both PatternTable[2] and PatternTable[3].
						this.PatternTableArray[2][Address] = this.PatternTableArray[3][Address] = Value;
						break;
					}
				case 0x3000:
				case 0x3400:
					{
						this.PatternTableArray[3][Address] = Value;
						break;
					}
				case 0x3800:
					{
						this.AttributeTableArray[0][Address] = Value;
						break;
					}
				case 0x3C00:
					{
						this.AttributeTableArray[1][Address] = Value;
						break;
					}
			}
		}


		/// \brief Write a 16-bit value to Address.
		///
		/// Is used to write a 16-bit value to Address.
		/// \param[in] Address The address in virtual memory to write the data to.
		/// \param[in] Value The 16-bit value to write.
		public void WriteU16(int Address, ushort Value)
		{
			// The low byte is written first, matching the byte order of ReadU16.
			this.WriteU8(Address, (byte)(Value & 0xFF));
			this.WriteU8(Address + 1, (byte)(Value >> 8));
		}


		/// \brief Represents a Tile.
		///
		/// Represents a Tile.
		private class Tile : ITile
		{
			/// \brief Access the current value of the virtual address property.
			///
			/// Access the current value of the virtual address property.
			public int Address
			{
				get
				{
					return this.AddressProperty;
				}

				private set
				{
					this.AddressProperty = value;
				}
			}


			/// \brief Access the current value of the size property.
			///
			/// Access the current value of the size property.
			public Size Size
			{
				get
				{
					return SizeProperty;
				}
			}


			private static readonly Size SizeProperty = new Size(8,8);


			/// Property
			private int AddressProperty = 0;
			/// Const, Read only PatternTable pointer
			private readonly IPatternTable PatternTable = null;
			/// Const, Read only Palette pointer
			private readonly IPalette Palette = null;
			/// Const, Read only VideoMemory pointer
			private readonly IVideoMemory VideoMemory = null;


			/// \brief Is used to create a new Tile object.
			/// 
			/// Is used to create a new Tile object.
			/// 
			/// \param[in] VideoMemory A reference to the IVideoMemory this Tile shall be a part of.
			/// \param[in] PatternTable A reference to the IPatternTable this Tile shall be a part of.
			/// \param[in] Address The virtual address of this ITile.
			public Tile(IVideoMemory VideoMemory, IPatternTable PatternTable, int Address)
			{
				this.VideoMemory = VideoMemory;
				this.PatternTable = PatternTable;
				// don't care: BG or BC
				this.Palette = VideoMemory.GetPalette(0);
				this.Address = Address;
			}
			
			
			/// \brief Implements the ITile interface.
			/// 							
			/// Is used to draw the ITile.
			/// 							
			/// \param[in] X The horizontal coordinate of the upper left corner of the tile in relation to the target frame.
			/// \param[in] Offset The vertical tile offset.
			/// \param[in] TileAttributes The tile attributes.
			/// \param[in] ColorArray An array of color values to draw to.
			public void Draw(int X, int Offset, ITileAttributes TileAttributes, uint[] ColorArray)
			{
				int ColorValue = 0;
				int PixelX = 0;
				// Each 8-pixel row takes two bytes, so Offset must be 0-7. Vertical flip reads row
				// 7 - Offset instead.
				var Address = this.Address + (TileAttributes.FlippedVertically?(7 - Offset)*2:Offset*2);
				var TilePixels = this.PatternTable[Address] | (this.PatternTable[Address + 1] << 8);
				for (int BitIndex = 7; BitIndex >= 0; BitIndex--)
				{
					// BitIndex 7 is the leftmost pixel unless the tile is flipped horizontally.
					// Pixels outside ColorArray are skipped, so a tile may hang off either edge.
					PixelX = TileAttributes.FlippedHorizontally?X + BitIndex:X + (7 - BitIndex);
					if ((PixelX >= 0) && (PixelX < ColorArray.Length)) //< check if tile is visible at x position
					{
						// Bit BitIndex of the low byte gives color bit 0. Bit BitIndex + 8 of the
						// high byte, shifted right by BitIndex + 7, gives color bit 1. Shift binds
						// tighter than &, and + tighter than >>. Example: row 0x8080 with BitIndex
						// 7 gives 1 | 2 = color 3.
						ColorValue = (TilePixels >> BitIndex & 0x0001) | (TilePixels >> BitIndex + 7 & 0x0002);
						// The raw 2-bit color goes into the top byte, above the palette color. The
						// palette entry is the color plus PaletteIndex * 4, so PaletteIndex 0-7
						// selects entries 0-31.
						ColorArray[PixelX] = (uint)(ColorValue << 24) | Palette.ColorArray[ColorValue | (TileAttributes.PaletteIndex << 2)];
					}
				}
			}
		}


		/// \brief Represents a PatternTable.
		///
		/// Represents a PatternTable.
		private class PatternTable : Bank, IPatternTable, IRegister
		{
			/// \brief Access the current value of the virtual address property.
			///
			/// Access the current value of the virtual address property.
			public int Address
			{
				get
				{
					return this.AddressProperty;
				}

				private set
				{
					this.AddressProperty = value;
				}
			}

			/// \brief Access the current value of the Tile count property.
			///
			/// Access the current value of the Tile count property.
			public int Tiles
			{
				get
				{
					return 256;
				}
			}


			/// Property
			private int AddressProperty = 0;
			/// Const, Read Only Mask representing SignedAccess
			private readonly int Mask = 0;
			/// Const, Read only Tile array
			private readonly ITile[] TileArray = new ITile[256];


			/// \brief Is used to create a new PatternTable object.
			/// 
			/// Is used to create a new PatternTable object.
			/// 
			/// \param[in] VideoMemory A reference to the IVideoMemory this PatternTable shall be a part of.
			/// \param[in] Address The virtual address of this IPatternTable.
			public PatternTable(IVideoMemory VideoMemory, int Address):base(4096)
			{
				this.Address = Address;
				// Only the tables at 0x8800 and 0xA800 pass this test. Their tile numbers are
				// treated as signed, so GetTile XORs the index with 0x80.
				if ((Address & 0x8800) == 0x8800)
				{
					this.Mask = 0x80;
				}
				for (int Index = 0; Index < TileArray.Length; Index++)
				{
					// address
					TileArray[Index] = new Tile(VideoMemory, this, Address + (Index * 16));
				}
			}


			/// \brief Get the ITile at Index.
			/// 
			/// Is used to get the ITile at Index.
			/// 
			/// \param[in] Index The Index of the ITile.
			public ITile GetTile(int Index)
			{
				// Example for a masked table at 0x8800: GetTile(0) returns TileArray[0x80], whose
				// data starts at 0x8800 + 0x80 * 16 = 0x9000. GetTile(0x80) returns TileArray[0]
				// at 0x8800. The modulo keeps indexes of 256 or more inside the 256 tiles.
				return TileArray[(Index ^ this.Mask) % this.Tiles];
			}
		}


		/// \brief Represents a Sprite.
		///
		/// Represents a Sprite.
		private class Sprite : ISprite, IRegister, System.Collections.Generic.IComparer<Sprite>
		{
			/// \brief Access the current value of the virtual address property.
			///
			/// Access the current value of the virtual address property.
			public int Address
			{
				get
				{
					return this.AddressProperty;
				}

				private set
				{
					this.AddressProperty = value;
				}
			}


			/// \brief Access the current value of the flipped horizontally property.
			///
			/// Access the current value of the flipped horizontally property.
			public bool FlippedHorizontally
			{
				get
				{
					return (this.DataArray[3] & 0x20) != 0;
				}
			}


			/// \brief Access the current value of the flipped vertically property.
			///
			/// Access the current value of the flipped vertically property.
			public bool FlippedVertically
			{
				get
				{
					return (this.DataArray[3] & 0x40) != 0;
				}
			}


			/// \brief Access the current value of the height property.
			///
			/// Access the current value of the height property.
			public int Height
			{
				get
				{
					return this.LCD.SpriteHeight;
				}
			}


			/// \brief Access the current value of the palette bank property.
			///
			/// Access the current value of the palette bank property.
			public int PaletteBank
			{
				get
				{
					// Bit 4 chooses between the two entries of PaletteArray.
					return (this.DataArray[3] >> 4) & 0x1;
				}
			}


			/// \brief Access the current value of the palette index property.
			///
			/// Access the current value of the palette index property.
			public int PaletteIndex
			{
				get
				{
					// The palette index field is used only when the palette has more than four
					// entries. Otherwise it is 0.
					return this.PaletteArray[0].Entries > 4?this.DataArray[3] & 0x7:0;
				}
			}


			/// \brief Access the current value of the pattern index property.
			///
			/// Access the current value of the pattern index property.
			public int PatternNumber
			{
				get
				{
					// For sprites taller than 8 rows, bit 0 of the tile number is cleared, so the
					// sprite uses an even and odd tile pair. For example, 0x25 becomes 0x24.
					return this.Height <= 8?this.DataArray[2]:(this.DataArray[2] & 0xFE);
				}
			}


			/// \brief Access the current value of the priority property.
			///
			/// Access the current value of the priority property.
			public int Priority
			{
				get
				{
					return (this.DataArray[3] >> 7);
				}
			}


			/// \brief Access the current value of the tile bank property.
			///
			/// Access the current value of the tile bank property.
			public int TileBank
			{
				get
				{
					return (this.DataArray[3] >> 3) & 0x1;
				}
			}


			/// \brief Access the current value of the x-coordinate property.
			///
			/// Access the current value of the x-coordinate property.
			public int X
			{
				get
				{
					// Stored X is offset by 8 and stored Y by 16. A sprite with byte 1 = 8 and
					// byte 0 = 16 has its corner at 0,0, and smaller stored values place it partly
					// off the top or left.
					return this.DataArray[1] - 8;
				}
			}


			/// \brief Access the current value of the y-coordinate property.
			///
			/// Access the current value of the y-coordinate property.
			public int Y
			{
				get
				{
					return this.DataArray[0] - 16;
				}
			}


			/// \brief Access the current value of the width property.
			///
			/// Access the current value of the width property.
			public int Width
			{
				get
				{
					return 8;
				}
			}


			/// Property
			private int AddressProperty = 0;
			/// Read Only Data
			private byte[] DataArray = new byte[4];
			/// Const, Read Only LCD register pointer
			private readonly Register.LCD LCD = null;
			/// Const, Read Only Palette pointer
			private readonly IPalette[] PaletteArray = new IPalette[2];
			/// Const, Read Only VideoMemory pointer
			private readonly IVideoMemory VideoMemory = null;


			/// \brief Is used to create a new Sprite object.
			/// 
			/// Is used to create a new Sprite object.
			/// 
			/// \param[in] VideoMemory A reference to the IVideoMemory this Sprite shall be a part of.
			/// \param[in] Address The virtual address of this Sprite.
			public Sprite(IConsole Console, IVideoMemory VideoMemory, int Address)
			{
				this.VideoMemory = VideoMemory;
				this.Address = Address;
				this.PaletteArray[0] = VideoMemory.GetPalette(1);
				// With BNK there is no palette at index 2, so GetPalette returns null and both
				// sprite palette banks use the same register.
				this.PaletteArray[1] = VideoMemory.GetPalette(2) ?? PaletteArray[0];
				this.LCD = Console.GetRegister<Register.LCD>();
			}


			/// \brief Implements the IComparer interface.
			///
			/// Implements the IComparer interface.
			/// \param[in] FirstSprite The first sprite from which to compare x and address.
			/// \param[in] SecondSprite The second sprite from which to compare x and address.
			/// \return -1 if Second has higher priority or 1 if First.
			public int Compare(Sprite FirstSprite, Sprite SecondSprite)
			{
				if (FirstSprite.X == SecondSprite.X)    //< same origin, so use memory position
				{
					// A positive result means FirstSprite has the lower X or, for equal X, the
					// lower address. When sorting with this comparer, that sprite is placed after
					// the other one.
					return (FirstSprite.Address < SecondSprite.Address)?1:-1;
				}
				else                                    //< order by x coordinate: higher priority for lower x
				{
					return (FirstSprite.X < SecondSprite.X)?1:-1;
				}
			}


			/// \brief Implements the ISprite interface.
			/// 							
			/// Is used to draw the ISprite.
			/// 							
			/// \param[in] ScanLine The ScanLine to draw on.
			/// \param[in] ColorArray An array of color values to draw to.
			public void Draw(int ScanLine, uint[] ColorArray)
			{
				int PixelX = 0;
				int ValueOffset = this.PaletteIndex << 2;
				// YOffset is not clamped, so ScanLine must fall within Y .. Y + Height - 1 for the
				// row address to stay inside this sprite.
				var YOffset = ScanLine - this.Y;
				// The priority bit is placed in the top byte of each sprite pixel written to
				// ColorArray.
				var Priority = (uint)(this.Priority << 24);
				// Row address = 0x8000 + TileBank * 0x2000 + PatternNumber * 16 + row * 2.
				// Example: TileBank 1, PatternNumber 3, row 2 gives 0x8000 + 0x2000 + 0x30 + 4 =
				// 0xA034. With a 16-row sprite, rows 8-15 run on into the following tile.
				var TilePixels = this.VideoMemory.ReadU16(0x8000 + (this.TileBank << 13) + (this.PatternNumber << 4) + ((this.FlippedVertically?(this.Height - 1 - YOffset):YOffset) << 1));
				var Palette = this.PaletteArray[this.PaletteBank];
				for (int BitIndex = 0; BitIndex < 8; BitIndex++)
				{
					// Bits 2-4 hold the palette index and survive every pass. Only the two color
					// bits are replaced for each pixel.
					ValueOffset = ((ValueOffset & 0x1C) | ((TilePixels >> BitIndex      & 0x0001) |
						(TilePixels >> (BitIndex + 7     ) & 0x0002)));
					// Color 0 is skipped so that whatever is already in ColorArray shows through.
					if ((ValueOffset & 0x03) != 0)        //< color 1, 2 or 3
					{
						PixelX = this.FlippedHorizontally?this.X + BitIndex:this.X + (7 - BitIndex);
						if ((PixelX >= 0) && (PixelX < ColorArray.Length)) //< check if tile is visible at x position
						{
							ColorArray[PixelX] = Palette.ColorArray[ValueOffset] | Priority;
						}
					}
				}
			}


			/// \brief Implements indexed access to members of Sprite.
			///
			/// Implements indexed access to members of Sprite.
			/// \param[in] Index The index of the byte to access, clipped to the range [0; 3].
			/// \return The byte at Index.
			public byte this[int Index]
			{
				get
				{
					// Index is reduced to 0-3, so index 5 accesses byte 1. The bytes are Y, X,
					// tile number and flags.
					return this.DataArray[Index & 3];
				}

				set
				{
					this.DataArray[Index & 0x3] = value;
				}
			}
		}


		/// \brief Represents a Map.
		///
		/// Represents a Map.
		private class Map : IMap
		{
			/// \brief Access the current value of the size property.
			///
			/// Access the current value of the size property.
			public Size Size
			{
				get
				{
					return SizeProperty;
				}
			}


			private static readonly Size SizeProperty = new Size(32,32);


			/// Const, Read Only AttributeTable pointer
			private readonly IAttributeTable AttributeTable = null;
			/// Const, Read Only LCD register pointer
			private readonly Register.LCD LCD = null;
			/// Const, Read only NameTable pointer
			private readonly INameTable NameTable = null;


			/// \brief Is used to create a new Map object.
			/// 
			/// Is used to create a new Map object.
			/// 
			/// \param[in] Console A reference to the IConsole this Map shall be a part of.
			/// \param[in] NameTable A reference to the INameTable this Map shall be a part of.
			/// \param[in] AttributeTable A reference to the IAttributeTable this Map shall be a part of.
			public Map(IConsole Console, INameTable NameTable, IAttributeTable AttributeTable)
			{
				this.LCD = Console.GetRegister<Register.LCD>();
				this.NameTable = NameTable;
				this.AttributeTable = AttributeTable;
			}


			/// \brief Implements the IMap interface.
			/// 							
			/// Is used to draw a tile of the IMap object.
			/// 							
			/// \param[in] Index The index which shall be drawn.
			/// \param[in] PatternTableArray An array of pattern tables to be used during drawing.
			/// \param[in] ColorArray An array of color values to draw to.
			/// \param[in] X The horizontal coordinate of the column in relation to the target frame.
			/// \param[in] Offset The vertical tile offset.
			public void DrawTile(int Index, int X, int Offset, IPatternTable[] PatternTableArray, uint[] ColorArray)
			{
				var TileAttributes = this.AttributeTable.GetTileAttributes(Index);
				// When the attribute bank bit is set, 2 is added to the table index, moving from
				// the bank 0 tables to the bank 1 tables at 0xA000.
				PatternTableArray[this.LCD.PatternTable + (TileAttributes.Bank << 1)].GetTile(this.NameTable.GetTileIndex(Index)).Draw(X, Offset, TileAttributes, ColorArray);
			}
		}


		/// \brief Provides attributes of a tile.
		///
		/// Provides attributes of a tile.
		private class TileAttributes : ITileAttributes
		{
			/// \brief Get the bank the tile belongs to.
			///						
			/// Get the bank the tile belongs to.
			public int Bank
			{
				get
				{
					// The attribute byte holds the palette in bits 0-2, the bank in bit 3,
					// horizontal flip in bit 5, vertical flip in bit 6 and priority in bit 7.
					return (this.Value & 0x8) >> 3;
				}
			}


			/// \brief Get if the tile is flipped horizontally.
			///						
			/// Get if the tile is flipped horizontally.
			public bool FlippedHorizontally
			{
				get
				{
					return (this.Value & 0x20) != 0;
				}
			}


			/// \brief Get if the tile is flipped vertically.
			///						
			/// Get if the tile is flipped vertically.
			public bool FlippedVertically
			{
				get
				{
					return (this.Value & 0x40) != 0;
				}
			}


			/// \brief Get the palette index the tile uses.
			///						
			/// Get the palette index the tile uses.
			public int PaletteIndex
			{
				get
				{
					return this.Value & 0x7;
				}
			}


			/// \brief Get the drawing priority of the tile.
			///						
			/// Get the drawing priority of the tile.
			public int Priority
			{
				get
				{
					return this.Value >> 7;
				}
			}


			/// Read Only Value
			private byte Value = 0;


			/// \brief Is used to create a new TileAttributes object.
			/// 
			/// Is used to create a new TileAttributes object.
			/// 
			/// \param[in] Value The value the TileAttributes shall be created from.
			public TileAttributes(byte Value)
			{
				this.Value = Value;
			}
		}


		/// \brief Represents a NameTable.
		///
		/// Represents a NameTable.
		private class NameTable : Bank, INameTable, IRegister
		{
			/// \brief Access the current value of the virtual address property.
			///
			/// Access the current value of the virtual address property.
			public int Address
			{
				get
				{
					return this.AddressProperty;
				}

				private set
				{
					this.AddressProperty = value;
				}
			}


			/// \brief Access the current value of the size property.
			///
			/// Access the current value of the size property.
			public Size Size
			{
				get
				{
					return SizeProperty;
				}
			}


			private static readonly Size SizeProperty = new Size(32,32);


			/// Property
			private int AddressProperty = 0;
			/// Const, Read only VideoMemory pointer
			private readonly IVideoMemory VideoMemory = null;


			/// \brief Is used to create a new NameTable object.
			/// 
			/// Is used to create a new NameTable object.
			/// 
			/// \param[in] VideoMemory A reference to the IVideoMemory this NameTable shall be a part of.
			/// \param[in] Address The virtual address of this INameTable.
			public NameTable(IVideoMemory VideoMemory, int Address):base(1024)
			{
				this.VideoMemory = VideoMemory;
				this.Address = Address;
			}

			
			/// \brief Implements the INameTable interface.
			/// 							
			/// Is used to get the tile index stored at Index.
			/// 							
			/// \param[in] Index The index which identifies the tile.
			public int GetTileIndex(int Index)
			{
				// Masking with 0x3FF wraps Index onto the 1024 entries of the 32x32 map.
				return this[Index & 0x3FF];
			}
		}


		/// \brief Represents a AttributeTable.
		///
		/// Represents a AttributeTable.
		private class AttributeTable : Bank, IAttributeTable, IRegister
		{
			/// \brief Access the current value of the virtual address property.
			///
			/// Access the current value of the virtual address property.
			public int Address
			{
				get
				{
					return this.AddressProperty;
				}

				private set
				{
					this.AddressProperty = value;
				}
			}


			/// \brief Access the current value of the size property.
			///
			/// Access the current value of the size property.
			public Size Size
			{
				get
				{
					return SizeProperty;
				}
			}


			private static readonly Size SizeProperty = new Size(32,32);


			/// Property
			private int AddressProperty = 0;
			/// Const, Read Only TileAttribute array
			private static readonly TileAttributes[] TileAttributesArray = new TileAttributes[256];
			/// Const, Read Only VideoMemory
			private readonly IVideoMemory VideoMemory = null;


			/// \brief Is used to create a new AttributeTable object.
			/// 
			/// Is used to create a new AttributeTable object.
			/// 
			/// \param[in] VideoMemory A reference to the IVideoMemory this AttributeTable shall be a part of.
			/// \param[in] Address The virtual address of this IAttributeTable.
			public AttributeTable(IVideoMemory VideoMemory, int Address):base(1024)
			{
				this.VideoMemory = VideoMemory;
				this.Address = Address;
				for (int Index = 0; Index < TileAttributesArray.Length; Index++)
				{
					TileAttributesArray[Index] = new TileAttributes((byte)Index);
				}
			}


			/// \brief Implements the IAttributeTable interface.
			/// 							
			/// Is used to get the attributes of the tile at Index.
			/// 							
			/// \param[in] Index The index which identifies the tile.
			/// \return  The attributes of the tile.							
			public ITileAttributes GetTileAttributes(int Index)
			{
				// Returns the shared instance for the stored byte, so callers must not expect a
				// separate object per tile. Masking with 0x3FF keeps Index within the 32x32 = 1024
				// entries.
				return TileAttributesArray[this[Index & 0x3FF]];
			}
		}
	}

	/// @}

	/// @}
}
