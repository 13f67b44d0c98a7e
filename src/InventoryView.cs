/*
 * Builds an inventory panel of up to four tile slots, plus a tray with one button for every
 * allowed tile style. With more than four allowed styles, the slots start empty (Unknown).
 * Clicking a slot opens the tray, and choosing a tray button fills that slot. Otherwise each slot
 * is fixed to one allowed style. Button names carry the slot index or the style name, and OnClick
 * parses them back. Counts come from layout.TilesRemaining unless limits are ignored. ShowTray
 * stores selectingSlotIdx, which HideTray resets to -1.
 */
using UnityEngine;
using System.Collections.Generic;

using com.draritec.lib;
using com.draritec.lib.components;

using Holoville.HOTween;

public class InventoryView {

  public GameObject view;
  public Layout layout;

  public GameObject slots;
  /// <summary>
  /// Style shown in each slot, where Unknown marks an empty slot.
  /// </summary>
  public Tile.Style[] slotContents = new Tile.Style[4];

  public bool trayOpen;

  GameObject panel;
  GameObject tray;
  GameObject trayContents;
  GameObject screen;
  Animation trayAnim;

  int slotCount;
  bool allowTray;
  bool ignoreLimits;
  /// <summary>
  /// -1 while no slot is waiting for a tray choice, otherwise the index of that slot.
  /// </summary>
  int selectingSlotIdx = -1;
  List<Tile.Style> tilesAllowed;

  public InventoryView(GameObject view, Layout layout) {
    Debug.Log("InventoryView "+(Game.inst==null));

    this.view = view;
    this.layout = layout;

    // With no Game.inst, or with the Layout.ignoreLimits flag set, every style is allowed and
    // amounts are hidden.
    ignoreLimits = Game.inst==null;
    if(Layout.ignoreLimits) {
      ignoreLimits = true;
    }

    panel = view.FindChild("Panel");
    tray = view.FindChild("Tray");
    trayContents = tray.FindChild("Contents");
    screen = view.FindChild("BtnScreen");

    trayAnim = tray.GetComponent<Animation>();

    screen.SetActive(false);
    tray.SetActive(false);

    if(ignoreLimits) {
      tilesAllowed = new List<Tile.Style>();
      // Fills the list with every enum value, then drops Unknown.
      tilesAllowed.AddRange((Tile.Style[])System.Enum.GetValues(typeof(Tile.Style)));
      tilesAllowed.Remove(Tile.Style.Unknown);
    } else {
      tilesAllowed = layout.TilesAllowed();
    }

    if(tilesAllowed.Count > 4) {
      allowTray = true;
    }

    // For example, 6 allowed styles give slotCount 4 with the tray enabled, while 3 styles give
    // slotCount 3 with no tray.
    slotCount = Mathf.Min(tilesAllowed.Count, 4);

    // Exactly one Slots group stays active, the one matching slotCount.
    panel.FindChild("Slots0").SetActive(slotCount==0);
    panel.FindChild("Slots1").SetActive(slotCount==1);
    panel.FindChild("Slots2").SetActive(slotCount==2);
    panel.FindChild("Slots3").SetActive(slotCount==3);
    panel.FindChild("Slots4").SetActive(slotCount==4);

    // With the tray this is always Slots4. Otherwise the count is at most 4, so the name matches
    // slotCount.
    slots = panel.FindChild("Slots"+(allowTray ? "4" : tilesAllowed.Count.ToString()));

    for(int idx=0; idx<slotCount; ++idx) {
      // In tray mode, slots start as Unknown and show the plus icon.
      Tile.Style style = allowTray ? Tile.Style.Unknown : tilesAllowed[idx];

      GameObject slot = slots.FindChild("Slot"+idx);

      GameObject button = PrefabPool.Create("UI/BtnTile", slot);
      slot.FindChild("Selected").SetActive(false);
      slot.GetComponent<UnityEngine.UI.Image>().enabled = false;
      button.transform.localPosition = Vector3.zero;
      // These names are the ones OnClick matches to get the slot index.
      button.name = "BtnSlot"+idx;
      UpdateButton(button, style);

      slotContents[idx] = style;
    }

    trayContents.DestroyAllChildren();

    foreach(Tile.Style style in tilesAllowed) {
      GameObject button = PrefabPool.Create("UI/BtnTile", trayContents);
      // The "Btn" prefix is three characters, so Substring(3) in OnClick recovers this style name
      // for Enum.Parse.
      button.name = "Btn"+style.ToString();
      UpdateButton(button, style);
    }

    Buttons.Init(view, OnClick);
  }

  void OnClick(GameObject button) {
    switch(button.name) {
      case "BtnSlot0":
        ClickedSlot(0);
      return;

      case "BtnSlot1":
        ClickedSlot(1);
      return;

      case "BtnSlot2":
        ClickedSlot(2);
      return;

      case "BtnSlot3":
        ClickedSlot(3);
      return;

      case "BtnScreen":
        HideTray();
      return;
    }

    // Tray buttons act only while a slot is selected.
    if(selectingSlotIdx < 0) {
      return;
    }

    Tile.Style newStyle = (Tile.Style)System.Enum.Parse(typeof(Tile.Style), button.name.Substring(3));
    slotContents[selectingSlotIdx] = newStyle;

    UpdateButton(slots.FindChild("BtnSlot"+selectingSlotIdx), newStyle);

    HideTray();
  }

  void ClickedSlot(int slotIdx) {
    if(!allowTray) {
      return;
    }

    // Clicking any slot while the tray is open just closes it, instead of switching to another
    // slot.
    if(selectingSlotIdx >= 0) {
      HideTray();
      return;
    }

    ShowTray(slotIdx);
  }

  void UpdateButton(GameObject button, Tile.Style style) {
    if(style == Tile.Style.Unknown) {
      button.FindChild("Icon").SetActive(false);
      button.FindChild("Plus").SetActive(true);
      button.FindChild("Amount").SetActive(false);

      return;
    }

    button.FindChild("Icon").SetActive(true);
    button.FindChild("Plus").SetActive(false);
    button.FindChild("Amount").SetActive(!ignoreLimits);

    // The Icon children are named after styles, and only the one matching this style is shown.
    foreach(GameObject child in button.FindChild("Icon").Children()) {
      child.SetActive(child.name == style.ToString());
    }

    UpdateButtonAmount(button, style);
  }

  public void UpdateStyleAmounts() {
    foreach(Tile.Style style in System.Enum.GetValues(typeof(Tile.Style))) {
      if(style == Tile.Style.Unknown) {
        continue;
      }

      UpdateStyleAmount(style);
    }
  }
  /// <summary>
  /// Refreshes every slot holding this style and its tray button. FindInImmediateChildren gives
  /// null when the tray has no such button.
  /// </summary>
  public void UpdateStyleAmount(Tile.Style style) {
    for(int idx=0; idx<slotCount; ++idx) {
      if(slotContents[idx] != style) {
        continue;
      }

      UpdateButtonAmount(slots.FindChild("BtnSlot"+idx), style);
    }

    GameObject button = trayContents.FindInImmediateChildren("Btn"+style.ToString());
    if(button != null) {
      UpdateButtonAmount(button, style);
    }
  }

  void UpdateButtonAmount(GameObject button, Tile.Style style) {
    if(ignoreLimits) {
      return;
    }

    int count = layout.TilesRemaining(style);

    // A count of 0 switches the button to its unavailable background.
    button.FindChild("BG_Unavailable").SetActive(count == 0);
    button.FindChild("BG_Available").SetActive(count != 0);

    button.FindChild("Amount/Count").GetComponent<UnityEngine.UI.Text>().text = count.ToString();
  }

  public void ShowTray(int slotIdx) {
    if(trayOpen) {
      return;
    }

    trayOpen = true;

    GameObject selected = slots.FindChild("Slot"+slotIdx+"/Selected");
    selected.SetActive(true);
    // The highlight starts flat on y and grows to full size over 0.25s, after a 0.2s delay.
    selected.transform.localScale = new Vector3(1, 0, 1);
    HOTween.To(
      selected.transform, 0.25f, new TweenParms().Prop(
        "localScale", Vector3.one
      ).Delay(0.2f)
    );

    // Forgets the delayed screen deactivation that HideTray may have queued. The BtnScreen button
    // closes the tray through OnClick.
    Delays.Forget(screen.SetActive);
    screen.SetActive(true);
    tray.SetActive(true);
    trayAnim.Play("TrayIn");
    trayAnim["TrayIn"].speed = 1;
    trayAnim["TrayIn"].time = 0;
    tray.FindChild("BG").GetComponent<CountsAsUI>().activated = true;

    selectingSlotIdx = slotIdx;

    App.PopupOpened();
  }

  public void HideTray() {
    if(!trayOpen) {
      return;
    }

    trayOpen = false;

    // This uses selectingSlotIdx before it is reset to -1 below.
    slots.FindChild("Slot"+selectingSlotIdx+"/Selected").SetActive(false);

    trayAnim.Play("TrayOut");
    trayAnim["TrayOut"].speed = 1;
    trayAnim["TrayOut"].time = 0;
    tray.FindChild("BG").GetComponent<CountsAsUI>().activated = false;

    // The screen stays active until the TrayOut clip has finished.
    Delays.Invoke(screen.SetActive, false, trayAnim["TrayOut"].length);

    selectingSlotIdx = -1;

    App.PopupClosed();
  }

  public void Show() {
    view.SetActive(true);
  }
  public void Hide() {
    view.SetActive(false);
  }

  public void Destroy() {
    // Drops any pending delayed screen deactivation.
    Delays.Forget(screen.SetActive);
  }

}
