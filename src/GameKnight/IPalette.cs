namespace GameKnight
{
	/// <summary>
	/// Interface for palettes.
	/// </summary>
	public interface IPalette
	{
		/// <summary>
		/// Gets an array of colors reprensenting a palette.
		/// </summary>
		uint[] ColorArray { get; }

		/// <summary>
		/// Gets the amount of entries in this palette.
		/// </summary>
		int Entries { get; }
	};
}
