/*
 * Asks the player to confirm salvaging a badge through a message box. On OK it sends a salvage
 * request with the badge's id, and the entity removes itself whatever the answer.
 */
namespace CS
{

	public class GUIEntityBadgeSalvage : GUIEntity
	{

		protected		Badge			mBadge				= null;

		public GUIEntityBadgeSalvage()
		{
		}

		public override void Initialise()
		{

		}

		public override void Destroy()
		{

		}

		public override void Update(float deltaTime)
		{
		}

		public void SetBadge( Badge badge )
		{
			mBadge					= badge;

			// SetBadge does all the work here. Initialise and Update do nothing, and the dialog's
			// result drives the rest.
			Messagebox box			= MessageboxManager.Instance.Show( TextDataManager.Instance.GetData(15249), Messagebox.Buttons.None );

			box.HandleResult		+= HandleSalvageConfirm;
		}

		protected void HandleSalvageConfirm( Messagebox.Result res,object data )
		{
			// Any result other than OK skips the request and still removes the entity.
			if( res == Messagebox.Result.OK )
				RequestBadgeSalvage( mBadge.GetInstance().mID );

			GUISystem.Instance.RemoveEntity<GUIEntityBadgeSalvage>();
		}

		public static void RequestBadgeSalvage( uint badge )
		{
			NetPacket packet				= new NetPacket();
			packet.Push( (ushort)NetMessage.MSG_BADGE_SALVAGE );
			packet.Push( badge );
			packet.UpdateHeader();
			ServerProxyManager.Instance.GetWorldServerProxy().Send( packet.Base );
		}
	}
}
