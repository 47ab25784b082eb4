/*
 * Carries a frame's pixel colours to Present handlers, holding the given array without copying it.
 */
using System;

namespace GameKnight
{
	public class PresentEventArgs : EventArgs
	{
		public uint[] ColorArray
		{
			get { return ColorArrayProperty; }
		}

		private readonly uint[] ColorArrayProperty = null;

		public PresentEventArgs(uint[] ColorArray)
		{
			ColorArrayProperty = ColorArray;
		}
	}
}
