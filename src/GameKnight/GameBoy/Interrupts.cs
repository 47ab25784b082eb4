namespace GameKnight.GameBoy
{
	/// <summary>
	/// Class holding definitions for interrupts.
	/// </summary>
	public static class Interrupts
	{
		/// <summary>
		/// Interrupt raised when the video pass is done rendering a frame.
		/// </summary>
		public const int VideoBlank = 1;

		/// <summary>
		/// Programmable interrupt (raised by writing to IO).
		/// </summary>
		public const int STAT = 2;

		/// <summary>
		/// Timer triggered interrupt.
		/// </summary>
		public const int TimerOverflow = 4;

		/// <summary>
		/// Serial transfer interrupt.
		/// </summary>
		public const int SerialTransfer = 8;

		/// <summary>
		/// Interrupt raised when a button is pressed, as its line goes from high to low.
		/// </summary>
		public const int ButtonHighToLow = 16;
	};
}
