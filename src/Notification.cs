/*
 * Models pending player notifications that wait for a yes or no answer. Each notification records
 * the local time it was created. The base Affirmative and Negative remove it from the local
 * player's notification manager and then refresh the notification and social GUI entities that are
 * found. The friend-application and party-invite subclasses first check local conditions, then
 * send an approve, accept or reject message carrying the other player's id to the world server,
 * and only after that call the base handler so the notification goes away. When a condition fails,
 * a system message pops up and the notification stays in the list.
 */
using System;

namespace CS
{
  public abstract class Notification
  {
    public DateTime mTime;

    public Notification()
    {
      // Captured once, at construction, from the local clock.
      mTime = DateTime.Now;
    }

    public virtual void Affirmative()
    {
      // The notification is removed first, then each GUI entity is refreshed; any entity lookup
      // that returns null is skipped.
      LocalPlayer.Instance.GetNotificationManager().RemoveNotification(this);
      GUIEntityNotification entity = GUISystem.Instance.GetEntity<GUIEntityNotification>();
      if (entity != null) entity.Refresh();
      GUIEntityNotificationBox box = GUISystem.Instance.GetEntity<GUIEntityNotificationBox>();
      if (box != null) box.Remove(this);
      GUIEntitySocialBar bar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
      if (bar != null) bar.Refresh();
      GUIEntitySocialSwitch sw = GUISystem.Instance.GetEntity<GUIEntitySocialSwitch>();
      if (sw != null) sw.RefreshNotification();
    }

    /// <summary>
    /// Performs the same cleanup as Affirmative; subclasses override both so they can send a
    /// different server message before calling it.
    /// </summary>
    public virtual void Negative()
    {
      LocalPlayer.Instance.GetNotificationManager().RemoveNotification(this);
      GUIEntityNotification entity = GUISystem.Instance.GetEntity<GUIEntityNotification>();
      if (entity != null) entity.Refresh();
      GUIEntityNotificationBox box = GUISystem.Instance.GetEntity<GUIEntityNotificationBox>();
      if (box != null) box.Remove(this);
      GUIEntitySocialBar bar = GUISystem.Instance.GetEntity<GUIEntitySocialBar>();
      if (bar != null) bar.Refresh();
      GUIEntitySocialSwitch sw = GUISystem.Instance.GetEntity<GUIEntitySocialSwitch>();
      if (sw != null) sw.RefreshNotification();
    }
  }

  public class NotificationFriendApply : Notification
  {
    public uint mPlayerID;
    public string mPlayerName;

    public NotificationFriendApply(uint playerID, string playerName)
    {
      mPlayerID = playerID;
      mPlayerName = playerName;
    }

    public override void Affirmative()
    {
      // Friend list is full: a message is shown and the method returns before base.Affirmative, so
      // the application is neither approved nor removed.
      if (LocalPlayer.Instance.GetSocial().GetNumFriends() >= Defines.MAX_FRIEND_PER_PLAYER)
      {
        GUIEntitySystemMessage systemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
        if (systemMessage != null) systemMessage.Pop(TextDataManager.Instance.GetData(10230, true), Defines.SystemMessageNormal, true);

        return;
      }

      // Already friends with this player: likewise returns without sending anything or removing
      // the notification.
      if (LocalPlayer.Instance.GetSocial().IsFriend(mPlayerID))
      {
        GUIEntitySystemMessage systemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
        if (systemMessage != null) systemMessage.Pop(TextDataManager.Instance.GetData(10228, true), Defines.SystemMessageNormal, true);

        return;
      }

      // Packet layout is a ushort message id followed by the applicant's uint id; UpdateHeader is
      // called after all pushes and before the base buffer is sent.
      NetPacket p = new NetPacket();
      p.Push((ushort)NetMessage.MSG_FRIEND_APPLY_APPROVE);
      p.Push(mPlayerID);
      p.UpdateHeader();
      ServerProxyManager.Instance.GetWorldServerProxy().Send(p.Base);

      base.Affirmative();
    }

    public override void Negative()
    {
      // Rejecting has no precondition: the reject message is always sent and the notification
      // removed.
      NetPacket p = new NetPacket();
      p.Push((ushort)NetMessage.MSG_FRIEND_APPLY_REJECT);
      p.Push(mPlayerID);
      p.UpdateHeader();
      ServerProxyManager.Instance.GetWorldServerProxy().Send(p.Base);

      base.Negative();
    }
  }

  public class NotificationPartyInvite : Notification
  {
    public uint mPlayerID;
    public SocialStats mPlayerStats;

    public NotificationPartyInvite(uint playerID, SocialStats playerStats)
    {
      mPlayerID = playerID;
      mPlayerStats = playerStats;
    }

    public override void Affirmative()
    {
      // Accepting is refused while the local party is not empty; the invite stays pending so it
      // can be answered later.
      if (!LocalPlayer.Instance.GetParty().IsEmpty())
      {
        GUIEntitySystemMessage systemMessage = GUISystem.Instance.GetEntity<GUIEntitySystemMessage>();
        if (systemMessage != null) systemMessage.Pop(TextDataManager.Instance.GetData(10233, true), Defines.SystemMessageNormal, true);

        return;
      }

      NetPacket p = new NetPacket();
      p.Push((ushort)NetMessage.MSG_PARTY_ACCEPT);
      p.Push(mPlayerID);
      p.UpdateHeader();
      ServerProxyManager.Instance.GetWorldServerProxy().Send(p.Base);

      base.Affirmative();
    }

    public override void Negative()
    {
      NetPacket p = new NetPacket();
      p.Push((ushort)NetMessage.MSG_PARTY_REJECT);
      p.Push(mPlayerID);
      p.UpdateHeader();
      ServerProxyManager.Instance.GetWorldServerProxy().Send(p.Base);

      base.Negative();
    }
  }
}
