namespace GameKnight
{
	/// <summary>
	/// Common interface for video memories.
	/// </summary>
	public interface IVideoMemory
	{
		/// <summary>
		/// Gets an array holding all attribute tables.
		/// </summary>
		/// <returns>An array holding all attribute tables.</returns>
		IAttributeTable[] GetAttributeTables();

		/// <summary>
		/// Returns an array holding all maps.
		/// </summary>
		/// <returns>An array holding all maps.</returns>
		IMap[] GetMaps();

		/// <summary>
		/// Gets an array holding all name tables.
		/// </summary>
		/// <returns>An array holding all name tables.</returns>
		INameTable[] GetNameTables();

		/// <summary>
		/// Gets an array holding all palettes.
		/// </summary>
		/// <returns>An array holding all palettes.</returns>
		IPalette[] GetPalettes();

		/// <summary>
		/// Gets a specified palette.
		/// </summary>
		/// <param name="Index">The index of the palette to get.</param>
		/// <returns>A palette.</returns>
		IPalette GetPalette(int Index);

		/// <summary>
		/// Gets a specified pattern table.
		/// </summary>
		/// <param name="Index">The index of the pattern table to get.</param>
		/// <returns>A pattern table.</returns>
		IPatternTable GetPatternTable(int Index);

		/// <summary>
		/// Gets an array of pattern tables contained in this video memory instance.
		/// </summary>
		/// <returns>An array of pattern tables.</returns>
		IPatternTable[] GetPatternTables();

		/// <summary>
		/// Gets an array of sprites.
		/// </summary>
		/// <returns>An array of sprites.</returns>
		ISprite[] GetSprites();

		/// <summary>
		/// Reads specified address as an unsigned byte.
		/// </summary>
		/// <param name="Address">The address to read from.</param>
		/// <returns>An unsigned byte.</returns>
		byte ReadU8(int Address);

		/// <summary>
		/// Reads specified address as an unsigned short.
		/// </summary>
		/// <param name="Address">The address to read from.</param>
		/// <returns>An unsigned short.</returns>
		ushort ReadU16(int Address);

		/// <summary>
		/// Writes an unsigned byte to specified address.
		/// </summary>
		/// <param name="Address">The address to write to.</param>
		/// <param name="Value">The value to write to provided address.</param>
		void WriteU8(int Address, byte Value);

		/// <summary>
		/// Writes an unsigned short to specified address.
		/// </summary>
		/// <param name="Address">The address to write to.</param>
		/// <param name="Value">The value to write to provided address.</param>
		void WriteU16(int Address, ushort Value);
	};
}
