namespace GameKnight
{
	/// <summary>
	/// A common interface for serializable classes.
	/// </summary>
	public interface ISerializable
	{
		/// <summary>
		/// Reads an instance's properties and values from a binary stream.
		/// </summary>
		/// <param name="BinaryReader">The binary reader to read from.</param>
		/// <returns>True if serialization succeeded; false otherwise.</returns>
		bool Load(System.IO.BinaryReader BinaryReader);

		/// <summary>
		/// Writes an instance's properties and values from a binary stream.
		/// </summary>
		/// <param name="BinaryWriter">The binary writer to write to.</param>
		/// <returns>True if serialization succeeded; false otherwise.</returns>
		bool Save(System.IO.BinaryWriter BinaryWriter);
	};
}
