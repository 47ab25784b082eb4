namespace GameKnight
{
	/// <summary>
	/// Main interface for all processors.
	/// </summary>
	public interface IProcessor
	{
		/// <summary>
		/// Runs the processor until specified amount of time has passed.
		/// </summary>
		/// <param name="TimePassed">The amount of time to spend running the processor.</param>
		void Run(double TimePassed);
	};
}
