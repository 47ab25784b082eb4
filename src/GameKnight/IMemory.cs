namespace GameKnight
{
	/// <summary>
	/// Common interface for memories.
	/// </summary>
	public interface IMemory
	{
		/// <summary>
		/// Copies specified amount of bytes from one address to another.
		/// </summary>
		/// <param name="Source">The address to read from.</param>
		/// <param name="Destination">The address to write to.</param>
		/// <param name="Count">The amount of bytes to write.</param>
		void Copy(int Source, int Destination, int Count);

		/// <summary>
		/// Reads specified address as a signed byte.
		/// </summary>
		/// <param name="Address">The address to read from.</param>
		/// <returns>A signed byte.</returns>
		sbyte ReadS8(int Address);

		/// <summary>
		/// Reads specified address as an unsigned byte.
		/// </summary>
		/// <param name="Address">The address to read from.</param>
		/// <returns>An unsigned byte.</returns>
		byte ReadU8(int Address);

		/// <summary>
		/// Reads specified address as an unsigned short.
		/// </summary>
		/// <param name="Address">The address to read from.</param>
		/// <returns>An unsigned short.</returns>
		ushort ReadU16(int Address);

		/// <summary>
		/// Writes an unsigned byte to specified address.
		/// </summary>
		/// <param name="Address">The address to write to.</param>
		/// <param name="Value">The value to write to provided address.</param>
		void WriteU8(int Address, byte Value);

		/// <summary>
		/// Writes an unsigned short to specified address.
		/// </summary>
		/// <param name="Address">The address to write to.</param>
		/// <param name="Value">The value to write to provided address.</param>
		void WriteU16(int Address, ushort Value);
	};
}
