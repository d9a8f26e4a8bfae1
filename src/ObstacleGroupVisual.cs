/*
 * Holds the visual object named by an obstacle group's marker. Load must run before HandleDeath,
 * which reparents that object under the marker's transform when the group dies.
 */
using UnityEngine;

namespace CS
{
  public class ObstacleGroupVisual
  {
    protected ObstacleGroup mObstacleGroup;
    protected GameObject mGameObject;

    public ObstacleGroupVisual(ObstacleGroup group)
    {
      mObstacleGroup = group;
    }

    public void Load()
    {
      mGameObject = mObstacleGroup.GetMarker().visual;
    }

    public void Destroy()
    {
    }

    /// <summary>
    /// Handle the death of the obstacle group.
    /// </summary>
    public void HandleDeath()
    {
      mGameObject.transform.SetParent(mObstacleGroup.GetMarker().transform);
    }
  }
}
