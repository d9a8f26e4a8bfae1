/*
 * Presentation helper for an Obstacle that uses the marker's own game object as its visual root
 * once Load has run.
 */
using UnityEngine;

namespace CS
{
  public class ObstacleVisual
  {
    protected Obstacle mObstacle;
    protected GameObject mGameObject;
    protected GameObject mAttachmentNode;

    public ObstacleVisual(Obstacle obstacle)
    {
      mObstacle = obstacle;
    }

    public void Load()
    {
      mGameObject = mObstacle.GetMarker().gameObject;
    }

    public void Destroy()
    {
    }

    public GameObject GetmAttachmentNode()
    {
      // The "Attachments" child is created on first request and reused afterward; passing false
      // keeps its local transform, so it sits at the parent's origin.
      if (mAttachmentNode == null)
      {
        mAttachmentNode = new GameObject("Attachments");
        mAttachmentNode.transform.SetParent(mGameObject.transform, false);
      }
      return mAttachmentNode;
    }

    public void HandleDeath()
    {
      // Only a Door destroyable gets death handling: its visual is reparented under the obstacle
      // marker and a destruction sound plays at that visual. Any other destroyable, or none, does
      // nothing here.
      Door d = mObstacle.GetDestroyable() as Door;
      if (d != null)
      {
        d.GetMarker().visual.transform.SetParent(mObstacle.GetMarker().transform);

        // Sound.
        SoundSystem.Instance.QuickPlay(SoundType.Sound, AssetBundleManager.Instance.Retrieve(AssetBundleNames.Sound).GetAsset<AudioClip>("CS_Sound_Obstacle_Destroyed"), d.GetMarker().visual.transform.position);
      }
    }
  }
}
