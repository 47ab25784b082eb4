namespace GameKnight
{
	/// <summary>
	/// Common interface for pattern tables.
	/// </summary>
	public interface IPatternTable
		: IRegister
	{
		/// <summary>
		/// Gets the start address of this pattern table.
		/// </summary>
		int Address { get; }

		/// <summary>
		/// Gets the amount of tiles that makes up this pattern table.
		/// </summary>
		int Tiles { get; }

		/// <summary>
		/// Gets a specified tile.
		/// </summary>
		/// <param name="Index">The index of the tile to return.</param>
		/// <returns>An ITile instance representing the specified tile.</returns>
		ITile GetTile(int Index);
	};
}
