namespace GameKnight.GameBoy
{
	public static class Interrupts
	{
		public const int VideoBlank			= 0x01;
		public const int STAT				= 0x02;
		public const int TimerOverflow		= 0x04;
		public const int SerialTransfer		= 0x08;
		public const int ButtonHighToLow	= 0x10;
	}
}
