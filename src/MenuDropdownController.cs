using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Menu-bar entry whose first child is its dropdown; a shared list keeps at most one dropdown open.
/// </summary>
public class MenuDropdownController : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
    [Header("Dropdown References")]
    private GameObject dropdown;

    private static readonly List<MenuDropdownController> allDropdowns
        = new List<MenuDropdownController>();

    void Awake()
    {
        // Guards against double registration if Awake runs again after re-enable.
        if (!allDropdowns.Contains(this))
        {
            allDropdowns.Add(this);
        }
        if (transform.childCount > 0)
        {
            dropdown = transform.GetChild(0).gameObject;
        }
        dropdown?.SetActive(false);
    }

    public void SetDropdown(bool value)
    {
        // Chooses child 0 or child 1 as the dropdown; a missing child keeps the previous one. The
        // previous one is closed first, and the chosen one starts hidden.
        dropdown?.SetActive(false);
        int index = value ? 1 : 0;
        if (transform.childCount > index)
        {
            dropdown = transform.GetChild(index).gameObject;
        }
        dropdown?.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ShowThisDropdown();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ToggleThisDropdown();
    }

    /// <summary>
    /// Hovering opens this dropdown and closes every other one.
    /// </summary>
    void ShowThisDropdown()
    {
        foreach (var d in allDropdowns)
            d.dropdown?.SetActive(d == this);
    }

    void ToggleThisDropdown()
    {
        // State is read before everything is closed, so a click on an open menu closes it.
        bool wasActive = dropdown.activeSelf;
        foreach (var d in allDropdowns)
        {
            d.dropdown?.SetActive(false);
        }
        if (!wasActive)
        {
            dropdown?.SetActive(true);
        }
    }

    void OnDestroy()
    {
        // Removed only when destroyed, since Awake does not run again to re-add a re-enabled
        // entry; a disabled entry's dropdown is simply closed with the others.
        allDropdowns.Remove(this);
    }

    public static void CloseAllDropdowns()
    {
        foreach (var d in allDropdowns)
        {
            d.dropdown?.SetActive(false);
        }
    }
}
