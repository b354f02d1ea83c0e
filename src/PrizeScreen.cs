using UnityEngine;
using System.Collections.Generic;

public class PrizeScreen : FCWindowBase
{
    public tk2dUIScrollableArea _scrollArea;
    public Transform _contentParent;
    public PrizeScreenPrize _prizePrefab;

    private const float ROW_BUFFER = 4f;

    private List<PrizeScreenPrize> _rows = new List<PrizeScreenPrize>();

    // One row per prize set, in prize id order.
    public void Load()
    {
        foreach (PrizeSet prizeSet in PrizeCollectionManager.instance._prizeSets)
        {
            PrizeScreenPrize row = Instantiate(_prizePrefab) as PrizeScreenPrize;
            row._parent = this;
            row.transform.parent = _contentParent;
            row.transform.localScale = new Vector3(1f, 1f, 1f);
            row.SetPrizeSet(prizeSet);
            _rows.Add(row);

            // Rows start expanded, so this collapses them; they are laid out once below.
            StartCoroutine(row.Expand(true, false));
        }

        PositionChildren();
    }

    // Stacks the rows top to bottom by their current heights, which change while a row expands
    // or collapses.
    public void PositionChildren()
    {
        float contentSize = 0f;
        foreach (PrizeScreenPrize row in _rows)
        {
            row.transform.localPosition = new Vector3(0f, -contentSize, 0f);
            contentSize += row._bg.dimensions.y + ROW_BUFFER;
        }

        _scrollArea.ContentLength = contentSize;
    }
}
