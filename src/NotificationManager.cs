using System.Collections.Generic;

namespace CS
{
  /// <summary>
  /// Holds pending notices in arrival order, capped at 50.
  /// </summary>
  public class NotificationManager
  {
    protected List<Notification> mNotifications = new List<Notification>();

    public NotificationManager()
    {
    }

    /// <summary>
    /// Retrieve the list of notifications.
    /// </summary>
    public List<Notification> GetNotifications()
    {
      // Returns the live list, so callers that modify it change the manager's state.
      return mNotifications;
    }

    /// <summary>
    /// Retrive notification indicating friend applying invitation from the player with given id.
    /// </summary>
    public Notification GetFriendApplyNotification(uint playerID)
    {
      foreach (Notification n in mNotifications)
      {
        if (n is NotificationFriendApply && (n as NotificationFriendApply).mPlayerID == playerID) return n;
      }
      return null;
    }

    /// <summary>
    /// Retrive notification indicating party invitation from the player with given id.
    /// </summary>
    public Notification GetPartyInviteNotification(uint playerID)
    {
      foreach (Notification n in mNotifications)
      {
        if (n is NotificationPartyInvite && (n as NotificationPartyInvite).mPlayerID == playerID) return n;
      }
      return null;
    }

    /// <summary>
    /// Try to add notification. Return true if succeed.
    /// </summary>
    public bool AddNotification(Notification n)
    {
      // Only party invites are de-duplicated per sender. A second friend request from the same
      // player is added as a new entry.
      if (n is NotificationPartyInvite && GetPartyInviteNotification((n as NotificationPartyInvite).mPlayerID) != null) return false;

      // At the cap, the oldest notice is dropped without sending any reply to the server.
      if (mNotifications.Count >= 50) mNotifications.RemoveAt(0);

      mNotifications.Add(n);

      return true;
    }

    /// <summary>
    /// Remove notification.
    /// </summary>
    public void RemoveNotification(Notification n)
    {
      // Removing a notice that is not in the list does nothing.
      mNotifications.Remove(n);
    }
  }
}
