namespace GameKnight
{
	/// <summary>
	/// Common interface for video sub-processors.
	/// </summary>
	public interface IVideoProcessor
	{
		/// <summary>
		/// Gets the amount of frames per second the video processor renders. This is relative to the amount of time
		/// provided to the Run method.
		/// </summary>
		/// <example>
		/// Calling <code>Run(1000)</code> would make the FPS property return the amount of frames per second the
		/// VideoProcessor instance has produced.
		/// </example>
		int FPS { get; }

		/// <summary>
		/// Occurs when the video processor has finished a frame and hands it on to be presented.
		/// </summary>
		event PresentEventHandler Present;

		/// <summary>
		/// Gets the size of the frames this video processor renders, in pixels.
		/// </summary>
		System.Drawing.Size ScreenSize { get; }

		/// <summary>
		/// Runs this video processor until specified amount of time has elapsed.
		/// </summary>
		/// <param name="TimePassed">The amount of time to spend running the VideoProcessor.</param>
		void Run(double TimePassed);
	};
}
