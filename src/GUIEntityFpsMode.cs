/*
 * Toggles three scene objects, found by name, between shown and hidden each time a pointer is
 * released. The objects are cached on their first lookup, and the other lifecycle overrides do
 * nothing.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace CS
{
	/// <summary>
	/// FPS模式界面
	/// </summary>
	public class GUIEntityFpsMode : GUIEntity
	{
		protected GameObject mWindow;

		protected Text mButtonText;

        private bool highFpsMode = false;

		private GameObject gobj1 = null;
		private GameObject gobj2 = null;
		private GameObject gobj3 = null;

		public bool active = true;

		public GUIEntityFpsMode()
			: base()
		{
		}

		public override void Initialise()
		{

		}

		/// <summary>
		/// Caching matters because GameObject.Find only returns active objects, so an object must
		/// be found while it is still shown to be toggled back later.
		/// </summary>
		protected void HandlePointerUp(PointerEventData eventData)
		{
			if (gobj1 != null && gobj2 != null && gobj3 != null)
			{
				// 设置模型显示或隐藏
				gobj1.SetActive(!active);
				gobj2.SetActive(!active);
				gobj3.SetActive(!active);
			}
			else
			{
				if (gobj1 == null)
					gobj1 = GameObject.Find("CS_Effect_Vehicle_Burning");
				if (gobj2 == null)
					gobj2 = GameObject.Find("CS_Effect_Vehicle_Burning");
				if (gobj3 == null)
					gobj3 = GameObject.Find("CS_Lobby_2");

				if (gobj1 != null)
					gobj1.SetActive(!active);

				if (gobj2 != null)
					gobj2.SetActive(!active);

				if (gobj3 != null)
					gobj3.SetActive(!active);
			}

			// active starts true, so the first press hides the objects and leaves active false,
			// and the next press shows them again.
			active = !active;  //按钮按下切换显示隐藏
		}

		public override void Destroy()
		{

		}

		public override void Update(float deltaTime)
		{
		}
	}
}
