using UnityEngine;

/// <summary>
/// Receives the game's reports for the publisher SDK: role created and game entered.
/// </summary>
public static class EventHandle
{
  public static void onCreatRole(string roleName)
  {
    Debug.Log("EventHandle.onCreatRole: " + roleName);
  }

  public static void onEnterGame(string roleName)
  {
    Debug.Log("EventHandle.onEnterGame: " + roleName);
  }
}
