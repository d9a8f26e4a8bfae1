/*
 * Keeps one floating health board per battle vehicle, each a UI window instantiated from the GUI
 * asset bundle and held in a dictionary keyed by vehicle. The entity's Setup fills the dictionary
 * from the battle, spawn and expire events add and remove boards, and passenger changes recolour
 * an existing one. Each Update call is passed to every board, which on every sixth frame projects
 * its vehicle onto the canvas, shows or hides itself and resizes its two health bars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Networking;

namespace CS
{
    public class GUIEntityVehicleNameBoard : GUIEntity
    {
        /// <summary>
        /// Owns one board window; Setup must run before Update or Refresh, since both read the
        /// vehicle and the UI parts that Setup caches.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// Canvas-space shift added to the projected vehicle position, so the board sits 100
            /// units above that point.
            /// </summary>
            public static Vector2 Offset = new Vector2(0.0f, 100.0f);
            public static float HealthDeltaMoveSpeed = 0.3f;

            protected GameObject mWindow;
            protected Image mHealthDeltaBar;
            protected Image mHealthBar;
            /// <summary>
            /// Width of the full health bar as laid out in the prefab; both bars are later set to
            /// this width times a ratio from 0 to 1.
            /// </summary>
            protected float mHealthBarWidth;
            protected Text mHealthText;
            protected Text mName;
            protected Vehicle mVehicle;
            protected float mHealthDelta = 1.0f;
            
            public Item()
            {
            }

            public void Setup(Vehicle vehicle)
            {
                mVehicle = vehicle;

                mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("VehicleNameBoard")) as GameObject;
                mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
                mWindow.transform.SetSiblingIndex(Defines.BattleGUILayerBack);
                
                mHealthDeltaBar = mWindow.transform.Find("HealthBar/HealthDelta").GetComponent<Image>();
                mHealthBar = mWindow.transform.Find("HealthBar/Health").GetComponent<Image>();
                mHealthBarWidth = mHealthBar.rectTransform.sizeDelta.x;
                mHealthText = mWindow.transform.Find("HealthBar/HealthText").GetComponent<Text>();
                mHealthText.enabled = (Defines.PUBLISHER == Publisher.PUB_YQ_DEBUG);
                mName = mWindow.transform.Find("Name").GetComponent<Text>();

                Refresh();
            }

            public void Destroy()
            {
                UnityEngine.Object.Destroy(mWindow);
            }

            public void Update(float deltaTime)
            {
                // Work runs only on frames whose count divides by six, so position and bars update
                // at one sixth of the frame rate.
                if (Time.frameCount % 6 != 0)
                {
                    return;
                }

                // Fraction of durability left, e.g. 750 of 1000 gives 0.75, and the health bar
                // becomes 0.75 of its full width.
                float healthRatio = mVehicle.GetDurability() / mVehicle.GetStats().mMaxDurability;
                // The delta bar trails the real ratio, moving toward it by at most deltaTime *
                // HealthDeltaMoveSpeed per update, so after damage the gap closes gradually.
                mHealthDelta = Mathf.MoveTowards(mHealthDelta, healthRatio, deltaTime * HealthDeltaMoveSpeed);

                Vector2 localPoint;
                RectTransform canvasRectTransform = mWindow.transform.parent as RectTransform;
                // The cast requires the current stage to be a StageBattle; z of the result is the
                // distance in front of the local camera and is checked below.
                Vector3 screenPoint = ((StageBattle)StageManager.Instance.GetCurrentStage()).GetLocalController().GetCameraController().GetCamera().WorldToScreenPoint(mVehicle.GetVisual().GetPosition());
                // When the conversion into canvas space fails, the board keeps its last position.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, screenPoint, GUISystem.Instance.GetGUIRoot().worldCamera, out localPoint))
                {
                    RectTransform rectTransform = mWindow.transform as RectTransform;
                    rectTransform.localPosition = (localPoint + GUIEntityVehicleNameBoard.Item.Offset);
                }

                // The board shows only while the vehicle is alive, has a passenger and is in front
                // of the camera; SetActive is called only when that state changes.
                bool windowVisible = screenPoint.z > 0.0f && mVehicle.IsAlive() && mVehicle.GetPassenger() != null;
                if (mWindow.activeSelf != windowVisible)
                {
                    mWindow.SetActive(windowVisible);
                }
                if (mWindow.activeSelf)
                {
                    mHealthDeltaBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * mHealthDelta, mHealthDeltaBar.rectTransform.sizeDelta.y);
                    mHealthBar.rectTransform.sizeDelta = new Vector2(mHealthBarWidth * healthRatio, mHealthBar.rectTransform.sizeDelta.y);
                    // N0 prints whole numbers with group separators, e.g. 1250.4 of 2000 shows as
                    // 1,250/2,000 in an English culture.
                    mHealthText.text = mVehicle.GetDurability().ToString("N0") + "/" + mVehicle.GetStats().mMaxDurability.ToString("N0");
                }
            }

            /// <summary>
            /// With no passenger the previous colour stays; Update hides such a board anyway.
            /// </summary>
            public void Refresh()
            {
                Unit passenger = mVehicle.GetPassenger();
                if(passenger != null)
                {
                    mHealthBar.color = Utility.GetFactionColor(passenger);
                }
                mName.text = string.Empty;
            }
        }

        protected Dictionary<Vehicle, GUIEntityVehicleNameBoard.Item > mItems = new Dictionary<Vehicle, Item>();

        public GUIEntityVehicleNameBoard()
        {
        }

        public override void Initialise()
        {
        }
        public override void Destroy()
        {
            foreach(KeyValuePair<Vehicle, GUIEntityVehicleNameBoard.Item> i in mItems)
            {
                i.Value.Destroy();
            }
            mItems.Clear();
        }
        public override void Update(float deltaTime)
        {
            foreach (KeyValuePair<Vehicle, GUIEntityVehicleNameBoard.Item> i in mItems)
            {
                i.Value.Update(deltaTime);
            }
        }
        
        /// <summary>
        /// Dictionary.Add throws if the battle lists a vehicle twice, unlike HandleVehicleSpawn,
        /// which skips vehicles that already have a board.
        /// </summary>
        public void Setup(Battle battle)
        {
            foreach(Vehicle vehicle in battle.GetVehicles())
            {
                GUIEntityVehicleNameBoard.Item item = new Item();
                item.Setup(vehicle);
                mItems.Add(vehicle, item);
            }
        }
        public void HandleVehicleSpawn(Vehicle vehicle)
        {
            if (GetItem(vehicle) == null)
            {
                GUIEntityVehicleNameBoard.Item item = new Item();
                item.Setup(vehicle);
                mItems.Add(vehicle, item);
            }
        }
        /// <summary>
        /// The window is destroyed before the entry is dropped; an unknown vehicle is ignored.
        /// </summary>
        public void HandleVehicleExpire(Vehicle vehicle)
        {
            GUIEntityVehicleNameBoard.Item item = GetItem(vehicle);
            if(item != null)
            {
                item.Destroy();
                mItems.Remove(vehicle);
            }
        }
        public void HandleVehiclePassengersChanged(Vehicle vehicle)
        {
            GUIEntityVehicleNameBoard.Item item = GetItem(vehicle);
            if (item != null)
            {
                item.Refresh();
            }
        }
        protected Item GetItem(Vehicle vehicle)
        {
            Item result = null;
            if(mItems.TryGetValue(vehicle, out result))
            {
                return result;
            }
            return null;
        }
    }
}
