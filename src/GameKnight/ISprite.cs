namespace GameKnight
{
	/// <summary>
	/// Common interface for sprite table entries.
	/// </summary>
	public interface ISprite
		: IRegister
	{
		/// <summary>
		/// Gets the start address of a sprite table.
		/// </summary>
		int Address { get; }

		/// <summary>
		/// Gets the height of this sprite, in pixels.
		/// </summary>
		int Height { get; }

		/// <summary>
		/// Gets the pattern number of this sprite. When the IPatternTable interface exposes
		/// several banks, this property can be used to map the sprite to the specified bank.
		/// </summary>
		int PatternNumber { get; }

		/// <summary>
		/// Gets the priority of this sprite.
		/// </summary>
		int Priority { get; }

		/// <summary>
		/// Gets the width of this sprite, in pixels.
		/// </summary>
		int Width { get; }

		/// <summary>
		/// Gets the X position of the sprite.
		/// </summary>
		int X { get; }

		/// <summary>
		/// Gets the Y position of the sprite.
		/// </summary>
		int Y { get; }

		/// <summary>
		/// Draws this sprite at specified offset.
		/// </summary>
		/// <param name="Offset">The offset to draw at.</param>
		/// <param name="ColorArray">The colors to draw with.</param>
		void Draw(int Offset, uint[] ColorArray);
	};
}
