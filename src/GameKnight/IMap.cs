namespace GameKnight
{
	/// <summary>
	/// Common interface for maps.
	/// </summary>
	public interface IMap
	{
		/// <summary>
		/// Gets the size of this map, in pixels.
		/// </summary>
		/// <value>The size of the map.</value>
		System.Drawing.Size Size { get; }

		/// <summary>
		/// Draws the tile at Index to X and Offset, as ITile.Draw does.
		/// </summary>
		void DrawTile(int Index, int X, int Offset, IPatternTable[] PatternTableArray, uint[] ColorArray);
	}
}
