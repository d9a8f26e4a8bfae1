/*
 * Reports battle-connection failures in a message box, using text 10100 for the server address
 * written as "ip, port" and text 10101 for the error code's enum name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
public class GUIEntityHall : GUIEntity
{
  public GUIEntityHall()
  {
  }

  public void HandleBattleTcpServerConnectFailed(string ip, int port)
  {
    MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10100), ip + ", " + port), Messagebox.Buttons.None);
  }

  public void HandleJoinBattleFailed(NetErrorCode res)
  {
    MessageboxManager.Instance.Show(string.Format(TextDataManager.Instance.GetData(10101), res.ToString()), Messagebox.Buttons.None);
  }
}
}
