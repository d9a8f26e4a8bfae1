/*
 * Shows a clickable name label over each loot in the battle, kept in a dictionary keyed by Loot.
 * Setup adds labels for existing loot, and HandleAddLoot and HandleRemoveLoot keep the map in
 * step. Update projects each loot through the local controller's camera and hides labels that fall
 * off screen. A pointer down on a label's panel asks the local controller to loot that item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CS
{
	public class GUIEntityLoot : GUIEntity
	{
		public class Item
		{
			/// <summary>
			/// Lifts the label above the loot's projected point, in GUI-root local units.
			/// </summary>
			public static Vector2 Offset = new Vector2(0.0f, 20.0f);

			protected GameObject mWindow;
			protected Image mPanel;
			protected Text mName;

			protected Loot mLoot;

			public Item()
			{
			}

			public void Setup(Loot loot)
			{
				mLoot = loot;

				mWindow = GameObject.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Loot"));
				mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
				mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);

				mPanel = mWindow.transform.Find("Panel").GetComponent<Image>();
				mPanel.gameObject.AddComponent<PointerDownHandler>().handler.AddListener(HandlePointerDown);
				mName = mPanel.transform.Find("Name").GetComponent<Text>();

				Refresh();
			}

			public void Destroy()
			{
				GameObject.Destroy(mWindow);
			}

			public void Update(float deltaTime)
			{
				// Hidden unless the projection lands strictly inside the screen in front of the
				// camera.
				bool active = false;

				Vector3 screenPoint = ((StageBattle)StageManager.Instance.GetCurrentStage()).GetLocalController().GetCameraController().GetCamera().WorldToScreenPoint(mLoot.GetPosition()); 
				// Labels are hidden when the loot projects outside the screen or lies behind the
				// camera.
				if(screenPoint.z > 0.0f && screenPoint.x > 0.0f && screenPoint.x < Screen.width && screenPoint.y > 0.0f && screenPoint.y < Screen.height)
				{
					Vector2 position;
					RectTransform rootParent = mWindow.transform.parent as RectTransform;
					// If the conversion fails, the label keeps its last position but is still
					// shown.
					if(RectTransformUtility.ScreenPointToLocalPointInRectangle(rootParent, screenPoint, GUISystem.Instance.GetGUIRoot().worldCamera, out position))
					{
						RectTransform rt = mWindow.transform as RectTransform;
						rt.localPosition = position + Offset;
					}

					active = true;
				}

				// SetActive is called only when visibility changes.
				if(mWindow.activeSelf != active)
				{
					mWindow.SetActive(active);
				}
			}

			protected void Refresh()
			{
				mName.text = mLoot.GetName();
				// The panel fits the text plus 5 units of padding per side: text 80x20 gives a
				// 90x30 panel.
				mPanel.rectTransform.sizeDelta = new Vector2(mName.preferredWidth, mName.preferredHeight) + new Vector2(5.0f, 5.0f) * 2.0f;
			}

			/// <summary>
			/// The loot captured in Setup is what gets requested.
			/// </summary>
			protected void HandlePointerDown(PointerEventData eventData)
			{
				((StageBattle)StageManager.Instance.GetCurrentStage()).GetLocalController().Loot(mLoot);
			}
		}

		protected Dictionary<Loot, Item> mItems = new Dictionary<Loot, Item>();

		public GUIEntityLoot()
		{
		}

		public override void Initialise()
		{
		}

		public override void Destroy()
		{
			foreach(var item in mItems)
			{
				item.Value.Destroy();
			}

			mItems.Clear();
		}

		public override void Update(float deltaTime)
		{
			foreach(var item in mItems)
			{
				item.Value.Update(deltaTime);
			}
		}

		public void Setup(Battle battle)
		{
			foreach(var loot in battle.GetLoots())
			{
				Item item = new Item();
				item.Setup(loot);

				mItems.Add(loot, item);
			}
		}

		public void HandleAddLoot(Loot loot)
		{
			Item item = new Item();
			item.Setup(loot);

			// Add throws if this loot already has a label; unlike HandleCreatureSpawn, there is no
			// check first.
			mItems.Add(loot, item);
		}

		public void HandleRemoveLoot(Loot loot)
		{
			Item item;
			// Loot without a label is ignored.
			if(mItems.TryGetValue(loot, out item))
			{
				item.Destroy();
				mItems.Remove(loot);
			}
		}
	}
}
