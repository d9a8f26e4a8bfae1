/*
 * Keeps four independent in-memory lists: chests, chips, badges and skins. Each list follows the
 * same pattern of linear lookup by instance ID or kind, append, remove-first-match, count and
 * clear. Lookups return the first match in insertion order, or null when nothing matches. Store
 * does no duplicate check, so one ID can be held more than once. The Get...s methods hand out the
 * live lists, so a caller that edits them changes the depot itself.
 */
using System.Collections.Generic;

namespace CS
{
	public class Depot
	{
		protected List<CS.Chest> mChests = new List<CS.Chest>();
		protected List<CS.Chip> mChips = new List<CS.Chip>();
		protected List<CS.Badge> mBadges = new List<CS.Badge>();
		protected List<CS.Skin> mSkins = new List<CS.Skin>();

		public Depot()
		{
			return;
		}

		/// <summary>
		/// Linear scan over every chest; with duplicate IDs only the earliest stored one is ever
		/// returned.
		/// </summary>
		public CS.Chest GetChest(uint id)
		{
			CS.Chest result = null;
			foreach (CS.Chest chest in this.mChests)
			{
				if (chest.GetInstance().mID == id)
				{
					result = chest;
					break;
				}
			}
			return result;
		}

		public CS.Chest GetChestByKind(uint kind)
		{
			CS.Chest result = null;
			foreach (CS.Chest chest in this.mChests)
			{
				if (chest.GetInstance().mKind == kind)
				{
					result = chest;
					break;
				}
			}
			return result;
		}

		public void StoreChest(CS.Chest chest)
		{
			this.mChests.Add(chest);
			return;
		}

		/// <summary>
		/// Remove is followed at once by break. Continuing a foreach after the list changed would
		/// throw InvalidOperationException, so only the first chest with that ID is removed.
		/// </summary>
		public void RemoveChest(uint id)
		{
			foreach (CS.Chest chest in this.mChests)
			{
				if (chest.GetInstance().mID == id)
				{
					this.mChests.Remove(chest);
					break;
				}
			}
		}

		/// <summary>
		/// Counts every chest of the kind rather than stopping at the first; an empty list or an
		/// unknown kind gives 0.
		/// </summary>
		public uint GetNumChests(uint kind)
		{
			uint count = 0;
			foreach (CS.Chest chest in this.mChests)
			{
				if (chest.GetInstance().mKind == kind)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Returns the field itself, not a copy, so Clear or Store calls made later are visible
		/// through it.
		/// </summary>
		public System.Collections.Generic.List<CS.Chest> GetChests()
		{
			return this.mChests;
		}

		public void ClearChests()
		{
			this.mChests.Clear();
			return;
		}

		public CS.Chip GetChip(uint id)
		{
			CS.Chip result = null;
			foreach (CS.Chip chip in this.mChips)
			{
				if (chip.GetInstance().mID == id)
				{
					result = chip;
					break;
				}
			}
			return result;
		}

		public CS.Chip GetChipByKind(uint kind)
		{
			CS.Chip result = null;
			foreach (CS.Chip chip in this.mChips)
			{
				if (chip.GetInstance().mKind == kind)
				{
					result = chip;
					break;
				}
			}
			return result;
		}

		public void StoreChip(CS.Chip chip)
		{
			this.mChips.Add(chip);
			return;
		}

		public void RemoveChip(uint id)
		{
			foreach (CS.Chip chip in this.mChips)
			{
				if (chip.GetInstance().mID == id)
				{
					this.mChips.Remove(chip);
					break;
				}
			}
		}

		public uint GetNumChips(uint kind)
		{
			uint count = 0;
			foreach (CS.Chip chip in this.mChips)
			{
				if (chip.GetInstance().mKind == kind)
				{
					count++;
				}
			}
			return count;
		}

		public System.Collections.Generic.List<CS.Chip> GetChips()
		{
			return this.mChips;
		}

		public void ClearChips()
		{
			this.mChips.Clear();
			return;
		}

		public CS.Badge GetBadge(uint id)
		{
			CS.Badge result = null;
			foreach (CS.Badge badge in this.mBadges)
			{
				if (badge.GetInstance().mID == id)
				{
					result = badge;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Badge kind lives one level deeper, under the instance's stats, unlike chests and chips.
		/// </summary>
		public CS.Badge GetBadgeByKind(uint kind)
		{
			CS.Badge result = null;
			foreach (CS.Badge badge in this.mBadges)
			{
				if (badge.GetInstance().mStats.mKind == kind)
				{
					result = badge;
					break;
				}
			}
			return result;
		}

		public void StoreBadge(CS.Badge badge)
		{
			this.mBadges.Add(badge);
			return;
		}

		public void RemoveBadge(uint id)
		{
			foreach (CS.Badge badge in this.mBadges)
			{
				if (badge.GetInstance().mID == id)
				{
					this.mBadges.Remove(badge);
					break;
				}
			}
		}

		public uint GetNumBadges(uint kind)
		{
			uint count = 0;
			foreach (CS.Badge badge in this.mBadges)
			{
				if (badge.GetInstance().mStats.mKind == kind)
				{
					count++;
				}
			}
			return count;
		}

		public System.Collections.Generic.List<CS.Badge> GetBadges()
		{
			return this.mBadges;
		}

		/// <summary>
		/// Walks the badges of the depot reached through LocalPlayer.Instance. For each one it
		/// looks up its data by kind and keeps those whose slot equals the argument. Badges with no
		/// data entry are skipped, and the result is a new list.
		/// </summary>
		public System.Collections.Generic.List<CS.Badge> GetBadgesBySlot(ushort slot)
		{
			System.Collections.Generic.List<CS.Badge> badges = new System.Collections.Generic.List<CS.Badge>();
			foreach (CS.Badge badge in CS.LocalPlayer.Instance.GetDepot().GetBadges())
			{
				CS.BadgeData data = CS.BadgeDataManager.Instance.GetData(badge.GetInstance().mStats.mKind);
				if (data != null && data.mSlot == slot)
				{
					badges.Add(badge);
				}
			}
			return badges;
		}

		public void ClearBadges()
		{
			this.mBadges.Clear();
			return;
		}

		public CS.Skin GetSkin(uint id)
		{
			CS.Skin result = null;
			foreach (CS.Skin skin in this.mSkins)
			{
				if (skin.GetInstance().mID == id)
				{
					result = skin;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Unlike the other kind lookups, this gathers every matching skin into a fresh list, which
		/// is empty when none match.
		/// </summary>
		public System.Collections.Generic.List<CS.Skin> GetSkinsByKind(uint kind)
		{
			System.Collections.Generic.List<CS.Skin> skins = new System.Collections.Generic.List<CS.Skin>();
			foreach (CS.Skin skin in this.mSkins)
			{
				if (skin.GetInstance().mStats.mKind == kind)
				{
					skins.Add(skin);
				}
			}
			return skins;
		}

		public void StoreSkin(CS.Skin skin)
		{
			this.mSkins.Add(skin);
			return;
		}

		public void RemoveSkin(uint id)
		{
			foreach (CS.Skin skin in this.mSkins)
			{
				if (skin.GetInstance().mID == id)
				{
					this.mSkins.Remove(skin);
					break;
				}
			}
		}

		public System.Collections.Generic.List<CS.Skin> GetSkins()
		{
			return this.mSkins;
		}

		public void ClearSkins()
		{
			this.mSkins.Clear();
			return;
		}

		/// <summary>
		/// Empties all four collections.
		/// </summary>
		public void Clear()
		{
			this.ClearChests();
			this.ClearChips();
			this.ClearBadges();
			this.ClearSkins();
			return;
		}
	}
}
