/*
 * Shows and hides a help popup with in and out animations, using isOpen so repeated Show or Hide
 * calls do nothing. Hide deactivates the view only after the out clip's length through Delays.
 * Show runs Delays.Forget on that same Disable before reactivating, and both methods report to
 * App.
 */
using UnityEngine;

using com.draritec.lib;
using com.draritec.lib.components;

public class HelpView {

  public enum Pages {
    CameraMovement,
    BuildingTheCourse,
    TakingTheShot,
    BasicBlocks,
    BouncyBlocks,
    MolesAndHayBales,
    ShirleyAndThePigs,
    SpecialBlocks,
    MakingNewLevels
  }

  public GameObject view;
  public bool isOpen;

  Animation panelAnim;

  public HelpView(GameObject view) {
    this.view = view;

    view.SetActive(false);

    panelAnim = view.GetComponent<Animation>();

    Buttons.Init(view, OnClick);
  }

  void OnClick(GameObject button) {
    switch(button.name) {
      case "BtnHelpScreen":
      case "BtnHelpClose":
        Hide();
      break;

      case "BtnMoreGames":
        App.MoreGamesClicked();
      break;
    }
  }

  public void Show() {
    if(isOpen) {
      return;
    }

    isOpen = true;
    Delays.Forget(Disable);
    view.SetActive(true);
    panelAnim.Play("PopupPanelIn");
    // Setting time to 0 and speed to 1 after Play restarts the clip from its first frame at normal
    // speed, even if it was partway through.
    panelAnim["PopupPanelIn"].time = 0;
    panelAnim["PopupPanelIn"].speed = 1;
    App.PopupOpened();
  }

  public void Hide() {
    if(!isOpen) {
      return;
    }

    isOpen = false;
    panelAnim.Play("PopupPanelOut");
    panelAnim["PopupPanelOut"].time = 0;
    panelAnim["PopupPanelOut"].speed = 1;
    // Deactivation waits for the full out clip so the closing animation stays visible.
    Delays.Invoke(Disable, panelAnim["PopupPanelOut"].length);
    App.PopupClosed();
  }

  void Disable() {
    view.SetActive(false);
  }

  public void Destroy() {
    Delays.Forget(Disable);
    view = null;
  }

}
