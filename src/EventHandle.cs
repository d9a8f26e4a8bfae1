using UnityEngine;

/// <summary>
/// Between the game and the publisher SDK: the SDK's sign-in result comes in here, and the
/// game's reports (role created, game entered) go out.
/// </summary>
public static class EventHandle
{
  /// <summary>
  /// The SDK signed in this account: log in to server 1 with it.
  /// </summary>
  public static void onLoginSuccess(string account)
  {
    CS.GUIEntityLogin.RequestLogin("1", account, string.Empty, new string[] { string.Empty, string.Empty, string.Empty }, string.Empty, string.Empty, string.Empty,
      "0", "0", "0", "0",
      "0", "0", "0", "0",
      string.Empty, string.Empty);
  }

  public static void onCreatRole(string roleName)
  {
    Debug.Log("EventHandle.onCreatRole: " + roleName);
  }

  public static void onEnterGame(string roleName)
  {
    Debug.Log("EventHandle.onEnterGame: " + roleName);
  }
}
