namespace GameKnight
{
	/// <summary>
	/// Common interface for cartridges.
	/// </summary>
	public interface ICartridge
	{
		/// <summary>
		/// Determines whether this cartridge is made for the Color Game Boy.
		/// </summary>
		/// <value>
		/// True if the cartridge uses Color Game Boy features; false otherwise.
		/// </value>
		bool ColorGameBoy { get; }

		/// <summary>
		/// Creates the memory map of this cartridge.
		/// </summary>
		/// <param name="Console">The console the cartridge is inserted in.</param>
		/// <returns>The memory the processor of specified console sees.</returns>
		IMemory GetMapper(IConsole Console);
	};
}
