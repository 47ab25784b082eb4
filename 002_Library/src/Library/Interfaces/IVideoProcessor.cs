namespace GameKnight
{
	public interface IVideoProcessor
	{
		int FPS { get; }
		event PresentEventHandler Present;
		Size ScreenSize { get; }

		void Run(double TimePassed);
	}
}
