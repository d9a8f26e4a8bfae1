/*
 * Plain data holders for a badge's ability, its ability value and a fixed number of typed stats.
 */
namespace CS
{
	public class BadgeStatEntryCache {
		public ushort mType;
		public float mData;
	}

	public class BadgeStatsCache {
		public BadgeAbilityData mAbility;
		/// <summary>
		/// Slots start null until filled.
		/// </summary>
		public BadgeStatEntryCache[] mStat = new BadgeStatEntryCache[Defines.BADGE_MAX_STATS];
		public float mAbilityData;
	}

}
