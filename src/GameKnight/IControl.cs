namespace GameKnight
{
	/// <summary>
	/// Common interface for the controls of a controller, such as buttons.
	/// </summary>
	public interface IControl
	{
		/// <summary>
		/// Gets the name of this control, such as "Start".
		/// </summary>
		string Name { get; }
	};
}
