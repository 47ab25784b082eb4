namespace GameKnight
{
	/// <summary>
	/// Common interface for attribute tables.
	/// </summary>
	public interface IAttributeTable
	{
		/// <summary>
		/// Gets the attributes of a specified tile.
		/// </summary>
		/// <param name="Index">The index of the tile.</param>
		/// <returns>The attributes of the tile.</returns>
		ITileAttributes GetTileAttributes(int Index);
	};
}
