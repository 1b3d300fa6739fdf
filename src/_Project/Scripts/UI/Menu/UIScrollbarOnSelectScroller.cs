// The game's list scroller: keeps the selected item of a scroll list in view by moving the
// list's scrollbar, and remembers the last item selected.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIScrollbarOnSelectScroller : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Selectable LastSelectedItem;

    private Scrollbar _scrollbar;
    private readonly List<Selectable> _items = new List<Selectable>();

    /// <summary>
    /// Must run before Update does anything, because Update bails out while the list is empty. It
    /// gathers every Selectable under the scroll content in hierarchy order. It also forgets
    /// LastSelectedItem if that item is no longer among them. Call it again whenever the list's
    /// items change.
    /// </summary>
    public void Init()
    {
        _scrollbar = GetComponent<Scrollbar>();
        if (scrollRect == null)
        {
            scrollRect = GetComponentInParent<ScrollRect>();
        }
        _items.Clear();
        if (scrollRect != null && scrollRect.content != null)
        {
            foreach (Selectable s in scrollRect.content.GetComponentsInChildren<Selectable>())
            {
                _items.Add(s);
            }
        }
        if (LastSelectedItem != null && !_items.Contains(LastSelectedItem))
        {
            LastSelectedItem = null;
        }
    }

    private void Update()
    {
        if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null || _items.Count == 0)
        {
            return;
        }
        Selectable selected = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
        int index = selected != null ? _items.IndexOf(selected) : -1;
        // The scrollbar is moved only when the selection lands on a different item of this list. A
        // selection outside the list leaves LastSelectedItem as it was.
        if (index < 0 || selected == LastSelectedItem)
        {
            return;
        }
        LastSelectedItem = selected;
        if (_scrollbar != null)
        {
            // The first item maps to 1 (top) and the last to 0. For example, with 5 items, index 1
            // gives 1 - 1/4 = 0.75. A single item always gives 1, which also avoids a division by
            // zero.
            _scrollbar.value = _items.Count > 1 ? 1f - (float)index / (_items.Count - 1) : 1f;
        }
    }
}
