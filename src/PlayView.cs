/*
 * Wraps a play-mode view, caches the Animation on its GamePlayMode child, and toggles the view's
 * active state.
 */
using UnityEngine;

using com.draritec.lib;

public class PlayView {

  public GameObject view;
  public Animation anim;

  public PlayView(GameObject view) {
    this.view = view;

    anim = view.FindChild("GamePlayMode").GetComponent<Animation>();
  }

  public void Show() {
    view.SetActive(true);
  }

  public void Hide() {
    view.SetActive(false);
  }

}
