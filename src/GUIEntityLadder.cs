/*
 * Modal popup listing ladder groups. Initialise instantiates the "Ladder" prefab, sets its title
 * and close button, and fills one pre-built row per entry from LadderGroupDataManager with that
 * group's icon, name and ladder count. Clicking close removes the entity, and Destroy drops the
 * window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CS {
public class GUIEntityLadder : GUIEntity, GUIEntity.IModal, GUIEntity.IPopup
{
  protected GameObject mWindow = null;

  public GUIEntityLadder()
  {
  }

  public override void Initialise()
  {
    mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("Ladder"));
    mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);

    mWindow.transform.Find("Panel/Background/Title").GetComponent<Text>().text = TextDataManager.Instance.GetData(15284);

    var buttonClose = mWindow.transform.Find("Panel/Background/ButtonClose").GetComponent<Button>();
    buttonClose.gameObject.AddComponent<ButtonSoundHandler>();
    buttonClose.onClick.AddListener(HandleButtonCloseClicked);

    // Incremented before use, so the first entry fills Panel/Rank_1 and the second fills Rank_2.
    // The prefab needs a row for every entry, because a missing row makes Find return null.
    ushort order = 0;
    foreach (var iter in LadderGroupDataManager.Instance.GetDataList())
    {
      ++order;

      var row = mWindow.transform.Find("Panel/Rank_" + order);

      var icon = row.Find("Icon").GetComponent<Image>();
      icon.sprite = AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<Sprite>(iter.Value.mIcon);

      var title = row.Find("DescGroup/Title").GetComponent<Text>();
      title.text = iter.Value.mName;

      var ranks = row.Find("DescGroup/Ranks").GetComponent<Text>();
      // Shows how many ladders the group holds; a group with 5 ladders, for example, formats "5"
      // into text 15285.
      ranks.text = string.Format(TextDataManager.Instance.GetData(15285), iter.Value.mLadders.Count.ToString());
    }
  }

  public override void Destroy()
  {
    UnityEngine.Object.Destroy(mWindow);
  }

  public override void Update(float deltaTime)
  {
  }

  protected void HandleButtonCloseClicked()
  {
    GUISystem.Instance.RemoveEntity<GUIEntityLadder>();
  }
}
}
