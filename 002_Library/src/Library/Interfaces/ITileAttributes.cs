namespace GameKnight
{
	public interface ITileAttributes
	{
		int Bank { get; }
		bool FlippedHorizontally { get; }
		bool FlippedVertically { get; }
		int PaletteIndex { get; }
		int Priority { get; }
	}
}
