namespace GameKnight
{
	/// <summary>
	/// Common interface for virtual consoles.
	/// </summary>
	public interface IConsole
	{
		/// <summary>
		/// Gets or sets the interrupts that are waiting to be served, one bit for each interrupt.
		/// </summary>
		int InterruptMask { get; set; }

		/// <summary>
		/// Gets the memory the processor sees.
		/// </summary>
		IMemory Memory { get; }

		/// <summary>
		/// Gets the timer that measures the time passed on this console.
		/// </summary>
		ITimer Timer { get; }

		/// <summary>
		/// Gets the video memory of this console.
		/// </summary>
		IVideoMemory VideoMemory { get; }

		/// <summary>
		/// Gets the register mapped at specified address.
		/// </summary>
		/// <param name="Address">The address of the register.</param>
		/// <returns>A register, or null if no register is mapped at that address.</returns>
		IRegister GetRegister(int Address);

		/// <summary>
		/// Gets the first register of specified type.
		/// </summary>
		/// <typeparam name="T">The type of the register to get.</typeparam>
		/// <returns>A register, or null if this console has no register of that type.</returns>
		T GetRegister<T>() where T : IRegister;
	};
}
