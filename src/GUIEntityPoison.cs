/*
 * Shows a poison warning window, its text looked up by id, while the local unit is alive in a
 * BattleSurvival that reports it as a victim, and hides it in every other case.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
	public class GUIEntityPoison
		: GUIEntity
	{
		protected GameObject mWindow;
		protected Text mText;
		protected LocalController mLocal;

		public GUIEntityPoison()
		{
		}

		public override void Initialise()
		{
			mWindow = GameObject.Instantiate( AssetBundleManager.Instance.Retrieve( AssetBundleNames.GUI ).GetAsset<GameObject>( "Poison" ) );
			mWindow.transform.SetParent( GUISystem.Instance.GetGUIRoot().transform, false );

			mText = mWindow.transform.Find( "Text" ).GetComponent<Text>();
			mText.text = TextDataManager.Instance.GetData( 10007, true );
		}

		public override void Destroy()
		{
			GameObject.Destroy( mWindow );
		}

		/// <summary>
		/// SetLocal must run before the first Update, since mLocal is read without a check.
		/// </summary>
		public override void Update( float deltaTime )
		{
			bool isPoisoned = false;

			Unit unit = mLocal.GetUnit();

			if ( unit != null && unit.IsDead() == false )
			{
				BattleSurvival battle = unit.GetBattle() as BattleSurvival;
				if ( battle != null )
				{
					isPoisoned = battle.IsVictim( unit );
				}
			}

			if ( mWindow.activeSelf != isPoisoned )
				mWindow.SetActive( isPoisoned );
		}

		public void SetLocal( LocalController controller )
		{
			mLocal = controller;
		}
	}
}
