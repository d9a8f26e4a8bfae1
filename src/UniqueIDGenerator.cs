/*
 * Hands out increasing ids per instance; the first call returns 1.
 */
namespace CS
{
public class UniqueIDGenerator {
	protected uint mID;

	public UniqueIDGenerator () {
	}

	public uint Generate () {
		return ++mID;
	}

}

}
