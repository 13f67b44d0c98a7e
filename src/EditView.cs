/*
 * Wraps the level editor's view object, keeping its BtnWipe RectTransform as bin and showing or
 * hiding the whole view.
 */
using UnityEngine;
using UnityEngine.UI;
using com.draritec.lib;

public class EditView
{
    public GameObject view;
    public RectTransform bin;
    public InventoryView inventory;

    public EditView(GameObject view)
    {
        this.view = view;
        bin = view.FindChild("BtnWipe").transform as RectTransform;
    }

    public void Show()
    {
        view.SetActive(true);
    }

    public void Hide()
    {
        view.SetActive(false);
    }
}
