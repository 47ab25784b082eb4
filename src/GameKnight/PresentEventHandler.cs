/*
 * Delegate signature for present events, taking a sender object and PresentEventArgs.
 */
using System;

namespace GameKnight
{
	public delegate void PresentEventHandler(Object Sender, PresentEventArgs Arguments);
}
