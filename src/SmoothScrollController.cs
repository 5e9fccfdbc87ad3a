using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws one cell per item from the cell prefab into a SmoothScroll, top to bottom. Cells are
/// kept between updates and handed to SetItem again, so a redraw reuses them.
/// </summary>
public abstract class SmoothScrollController
{
    private readonly SmoothScroll _scroll;
    private readonly GameObject _cellItemPrefab;
    private readonly List<GameObject> _cells = new List<GameObject>();
    private IList _items;

    // Gap between two cells.
    protected int Offset { get; set; }
    // Extra gap where the divider is drawn.
    protected float DividerOffset { get; set; }
    // The divider goes before the cell at this index; -1 hides it.
    protected int DividerPosition { get; set; }

    protected SmoothScrollController(SmoothScroll scroll, GameObject cellItemPrefab)
    {
        _scroll = scroll;
        _cellItemPrefab = cellItemPrefab;
        DividerPosition = -1;
    }

    protected IList Items
    {
        get { return _items; }
        set
        {
            _items = value;
            Redraw();
        }
    }

    protected abstract void SetItem(GameObject cell, int index, object info);

    public void Clean()
    {
        foreach (var cell in _cells)
        {
            Object.Destroy(cell);
        }
        _cells.Clear();
        _items = null;
        _scroll.Divider.SetActive(false);
    }

    private void Redraw()
    {
        int count = _items == null ? 0 : _items.Count;
        while (_cells.Count > count)
        {
            Object.Destroy(_cells[_cells.Count - 1]);
            _cells.RemoveAt(_cells.Count - 1);
        }

        float cellHeight = _cellItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
        bool withDivider = DividerPosition >= 0 && DividerPosition < count;
        float y = 0;
        for (int i = 0; i < count; i++)
        {
            if (i == DividerPosition)
            {
                var dividerRT = _scroll.Divider.GetComponent<RectTransform>();
                dividerRT.anchoredPosition = new Vector2(dividerRT.anchoredPosition.x, -y);
                y += DividerOffset;
            }
            if (i == _cells.Count)
            {
                _cells.Add(Object.Instantiate(_cellItemPrefab, _scroll.Content));
            }
            var cellRT = _cells[i].GetComponent<RectTransform>();
            cellRT.anchoredPosition = new Vector2(cellRT.anchoredPosition.x, -y);
            y += cellHeight + Offset;
            SetItem(_cells[i], i, _items[i]);
        }
        _scroll.Divider.SetActive(withDivider);
        _scroll.Content.sizeDelta = new Vector2(_scroll.Content.sizeDelta.x, y);
    }
}
