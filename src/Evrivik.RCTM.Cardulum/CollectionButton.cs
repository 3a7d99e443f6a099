/*
 * Toggles a shared open/closed state for the collection view: the UI handlers set a static flag,
 * swap which images are shown, and ask the entity selection view to rebuild its list when that
 * view is active.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using System;
using UnityEngine;
using UnityEngine.UI;



public class CollectionButton : MonoBehaviour
{

    /// <summary>
    /// Static, so every button instance reads and writes one state; it starts open.
    /// </summary>
    [NonSerialized]
    public static bool isOpen = true;

    public Image equalImage;

    public Image plusImage1;

    public Image plusImage2;

    public Image plusImage3;

    public Image openImage;

    public Image closeImage;

    public void Start()
    {
        Refresh();
    }

    public void Ui_Open()
    {
        SetOpenClose(true);
    }

    public void Ui_Close()
    {
        SetOpenClose(false);
    }

    public void SetOpenClose(bool open)
    {
        isOpen = open;
        Refresh();

        if (ViewManager.Instance.IsActiveView(ViewID.ParkEntitySelectionView))
        {
            ViewManager.Instance.UpdateView(ViewID.ParkEntitySelectionView,
                ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList);
        }
    }

    /// <summary>
    /// openImage shows only when closed; all the other images show only when open.
    /// </summary>
    private void Refresh()
    {
        equalImage.gameObject.SetActive(isOpen);
        plusImage1.gameObject.SetActive(isOpen);
        plusImage2.gameObject.SetActive(isOpen);
        plusImage3.gameObject.SetActive(isOpen);

        openImage.gameObject.SetActive(!isOpen);
        closeImage.gameObject.SetActive(isOpen);
    }
}
