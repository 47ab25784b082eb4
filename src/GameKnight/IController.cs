namespace GameKnight
{
	/// <summary>
	/// Common interface for controllers.
	/// </summary>
	public interface IController
	{
		/// <summary>
		/// Gets an interface to the virtual console which the controller is connected to.
		/// </summary>
		/// <value>The virtual console.</value>
		IConsole Console { get; }

		/// <summary>
		/// Gets an array of controls used by this controller.
		/// </summary>
		/// <value>An array of controls.</value>
		IControl[] ControlArray { get; }

		/// <summary>
		/// Gets or sets a value indicating whether this controller is enabled. This property can prevent
		/// the controller from being updated when calling Update.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		bool Enabled { get; set; }

		/// <summary>
		/// Gets the name of this controller, such as "Sony DualShock" or "Microsoft Xbox 360 Controller".
		/// </summary>
		/// <value>The name of this controller.</value>
		string Name { get; }

		/// <summary>
		/// Sets the status of a control.
		/// </summary>
		/// <param name="Control">One of the controls in ControlArray.</param>
		/// <param name="Pressed"><c>true</c> if the control is pressed; otherwise, <c>false</c>.</param>
		void SetStatus(IControl Control, bool Pressed);
	};
}
