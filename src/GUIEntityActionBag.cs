/*
 * Creates the bag button window under the GUI root, and when the bag icon is released it toggles
 * the inventory GUI and passes it the current local controller. A second image works as a fill bar
 * for how much of the local unit's inventory storage is used, and it changes only when
 * RefreshBagProcess is called. SetLocal has to run before the first pointer-up, because
 * HandlePointerUp writes to the controller directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS
{
  public class GUIEntityActionBag : GUIEntity
  {
    protected GameObject mWindow;

    protected LocalController mLocal;
    
    protected Image mIconBag;
    protected Image mIconBagprocess;
    public override void Initialise()
    {
      mWindow = UnityEngine.Object.Instantiate(AssetBundleManager.Instance.Retrieve(AssetBundleNames.GUI).GetAsset<GameObject>("ActionBag"));
      mWindow.transform.SetParent(GUISystem.Instance.GetGUIRoot().transform, false);
      mIconBag = mWindow.transform.Find("bag").GetComponent<Image>();
      mIconBagprocess = mWindow.transform.Find("process").GetComponent<Image>();
      // Only the bag icon receives pointer-up events; the process image is display only.
      mIconBag.gameObject.AddComponent<PointerUpHandler>().handler.AddListener(HandlePointerUp);

    }
    

    public void SetWindowActive(bool _show)
    {
      if (mWindow != null)
      {
        mWindow.SetActive(_show);
      }
    }
    
    protected void HandlePointerUp(PointerEventData eventData)
    {
      // The result of the toggle is stored on the controller even when it is null, and only a
      // non-null GUI is given the controller.
      mLocal.inventoryGUI=GUISystem.Instance.ToggleEntity<GUIEntityInventory>();
      if ( mLocal.inventoryGUI != null)
      {
        mLocal.inventoryGUI.SetLocal(mLocal);
      }

    }
    public void SetLocal(LocalController controller)
    {
      mLocal = controller;
      Refresh();
    }
    public void Refresh()
    {
      
    }
    public void RefreshBagProcess(){
      // The update is skipped if the controller, its unit or the unit's inventory is missing, so
      // the bar keeps its last value.
      if(mLocal!=null&&mLocal.GetUnit()!=null&&mLocal.GetUnit().GetInventory()!=null){
        // Image.fillAmount is clamped by Unity to 0..1, so the used percent is read as a fraction.
        mIconBagprocess.fillAmount = mLocal.GetUnit().GetInventory().GetStoregeUsedPercent();
      }
    }
    public override void Destroy()
    {
      UnityEngine.Object.Destroy(mWindow);
    }

    public override void Update(float deltaTime)
    {
    }
  }
}
