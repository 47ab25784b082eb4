/*
 * Timer contract with a read-only double time value and an Update call returning a double.
 */
namespace GameKnight
{
	public interface ITimer
	{
		double TimePassed { get; }
		double Update();
	}
}
