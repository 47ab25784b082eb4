namespace GameKnight
{
	/// <summary>
	/// Common interface for name tables.
	/// </summary>
	public interface INameTable
		: IRegister
	{
		/// <summary>
		/// Gets the start address of a name table.
		/// </summary>
		int Address { get; }

		/// <summary>
		/// Gets the size of name table, as counted in tiles.
		/// </summary>
		/// <value>
		/// A size value containing the width and height of a name table, as counted in tiles.
		/// </value>
		System.Drawing.Size Size { get; }

		/// <summary>
		/// Gets the tile index from a specified index value.
		/// </summary>
		/// <param name="Index">The index.</param>
		/// <returns>A tile index.</returns>
		int GetTileIndex(int Index);
	}
}
