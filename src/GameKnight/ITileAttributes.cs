namespace GameKnight
{
	/// <summary>
	/// Common interface for tile attributes.
	/// </summary>
	public interface ITileAttributes
	{
		/// <summary>
		/// Gets the bank associated with this tile.
		/// </summary>
		int Bank { get; }

		/// <summary>
		/// Determines whether this tile should be flipped horizontally.
		/// </summary>
		/// <value>
		/// True if the tile should be flipped; false otherwise.
		/// </value>
		bool FlippedHorizontally { get; }

		/// <summary>
		/// Determines whether this tile should be flipped vertically.
		/// </summary>
		/// <value>
		/// True if the tile should be flipped; false otherwise.
		/// </value>
		bool FlippedVertically { get; }

		/// <summary>
		/// Gets the palette index in the ColorArray array to use.
		/// </summary>
		int PaletteIndex { get; }

		/// <summary>
		/// Gets the priority settings to use when rendering this tile.
		/// </summary>
		int Priority { get; }
	};
}
