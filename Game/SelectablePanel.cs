/*
 * Holds a list of child Selectables, either set directly or gathered from direct children by the
 * inspector button. It can link them into a navigation loop that wraps around, or select the first
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectablePanel : MonoBehaviour
{
    public Selectable[] ChildrenSelectable;

    [InspectorButton(nameof(FindChildrenSelectable))] public bool SeekChildSelectable;
    public bool MakeNavOnStart;

    void Start()
    {
        if (MakeNavOnStart) ProcessNavigation();
    }

    public Selectable GetFirstSuitableSelectable()
    {
        return ChildrenSelectable.FirstOrDefault(a => a.interactable && a.gameObject.activeInHierarchy);
    }
    public void ProcessNavigation()
    {
        // Only entries that are interactable and active themselves take part. The next index wraps
        // with %, so with three entries the last one gets index 0 as its next.
        var childList = ChildrenSelectable.Where(a => a.interactable && a.gameObject.activeSelf).ToList();

        for (int i = 0; i < childList.Count; i++)
            childList[i].MakeNav(childList[(i - 1).Modulo(childList.Count)], childList[(i + 1) % childList.Count]);
    }

    public void FindChildrenSelectable()
    {
        var list = new List<Selectable>();

        foreach (Transform child in transform)
        {
            var childSelectable = child.GetComponent<Selectable>();
            if (childSelectable != null)
                list.Add(childSelectable);
        }

        ChildrenSelectable = list.ToArray();
    }

    public void SelectFirst()
    {
        // Children are gathered only when nothing was assigned.
        if (ChildrenSelectable.Length == 0) FindChildrenSelectable();

        // The selection is cleared first, so Select sends a new select event even if the first
        // entry was already selected.
        EventSystem.current.SetSelectedGameObject(null);

        if (ChildrenSelectable.Length > 0) ChildrenSelectable[0].Select();
        else Debug.LogError("Failed to select first.");
    }
}
