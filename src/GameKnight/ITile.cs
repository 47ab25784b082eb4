namespace GameKnight
{
	/// <summary>
	/// Common interface for tiles.
	/// </summary>
	public interface ITile
	{
		/// <summary>
		/// Gets the start address of this tile.
		/// </summary>
		int Address { get; }
		
		/// <summary>
		/// Gets the size of this tile, in pixels.
		/// </summary>
		/// <value>A Size value representing the width and height of this tile.</value>
		System.Drawing.Size Size { get; }

		/// <summary>
		/// Draws this tile to specified offset, using specified palette and priority.
		/// </summary>
		/// <param name="X">The X position to draw at.</param>
		/// <param name="Offset">The offset to draw at.</param>
		/// <param name="TileAttributes">The attributes to draw the tile with.</param>
		/// <param name="ColorArray">The colors to draw with.</param>
		void Draw(int X, int Offset, ITileAttributes TileAttributes, uint[] ColorArray);
	};
}
