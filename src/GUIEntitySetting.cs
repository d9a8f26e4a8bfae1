/*
 * Entity whose Initialise and Destroy are empty, so it creates no window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS
{
  public class GUIEntitySetting : GUIEntity
  {
    public override void Initialise()
    {
    }

    public override void Destroy()
    {
    }
  }
}
