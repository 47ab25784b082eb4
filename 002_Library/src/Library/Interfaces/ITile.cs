namespace GameKnight
{
	public interface ITile
	{
		int Address { get; }
		Size Size { get; }

		void Draw(int X, int Offset, ITileAttributes TileAttributes, uint[] ColorArray);
	}
}
