namespace GameKnight
{
	/// <summary>
	/// Common interface for registers.
	/// </summary>
	public interface IRegister
	{
		/// <summary>
		/// Gets or sets a value in this register.
		/// </summary>
		/// <param name="Address">
		/// The address to put the value.
		/// Since the Address parameter is zero based and most registers (if not all) start on address 1, this parameter
		/// will be subtracted by 1 internally.
		/// </param>
		byte this[int Address] { get; set; }
	};
}
