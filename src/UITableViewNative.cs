/*
 * Scrolling list that asks an IDelegate for sections, rows, row sizes and cells, and keeps only
 * cells near the ScrollRect's viewport as children of the content rect. Each Update re-sorts the
 * live cells top-first when a dequeue marked them unsorted. It then compares the content's
 * vertical offset with the previous frame to pick a stream direction. Scrolling down appends rows
 * below the last cell and recycles at most one off-screen cell from the top. Scrolling up does the
 * mirror for Infinite tables only. dequeReusableCellWithReuseIdentifier hands out pooled or newly
 * cloned cells and adds them to the live list, and the content height only grows when a row deeper
 * than any placed before is appended.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITableViewNative : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{

    /// <summary>
    /// tableView_sizeForRow feeds the content height and indexPathForOffset, while placement stacks
    /// cells by their own rect heights; if the two differ, cell positions and content size drift
    /// apart.
    /// </summary>
    public interface IDelegate
    {
        // number of sections
        int tableView_numberOfSections(UITableViewNative tableView);
        // number of rows in section
        int tableView_numberOfRowsInSection(UITableViewNative tableView, int section);
        // size for row in section for element with specific inndex
        float tableView_sizeForRow(UITableViewNative tableView, int section, int row);
        // which cell controller should be created in given section/row
        UITableViewCellNative tableView_cellForRow(UITableViewNative tableView, int section, int row);

        void tableView_didStartScroll(UITableViewNative tableView);
        void tableView_didEndScroll(UITableViewNative tableView);
    }

    /// <summary>
    /// Finite builds every row once while the table is empty and then stops streaming; Infinite
    /// creates and recycles rows as the content scrolls.
    /// </summary>
    public enum TableType
    {
        Infinite,
        Finite
    }

    /// <summary>
    /// Bottom means rows are needed below (offset grew); Top means rows are needed above.
    /// </summary>
    private enum StreamDirection
    {
        Unknown,
        Top,
        Bottom
    }

    /// <summary>
    /// Start deactivates these prefabs, so clones instantiated from them start inactive until
    /// configureCell activates them.
    /// </summary>
    [SerializeField] private UITableViewCellNative[] m_cellPrototypesPrefabs = new UITableViewCellNative[0];
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private RectTransform m_contentRectTransform;
    [SerializeField] private TableType m_tableType;

    private List<UITableViewCellNative> m_prototypeCells;
    /// <summary>
    /// Live cells; after sortCells, index 0 is the top-most row.
    /// </summary>
    private List<UITableViewCellNative> m_cells = new List<UITableViewCellNative>();
    /// <summary>
    /// Deactivated cells waiting to be handed out again by dequeue.
    /// </summary>
    private List<UITableViewCellNative> m_reusableCells = new List<UITableViewCellNative>();
    private IDelegate m_delegate;
    private bool m_needsSortCells = false;
    /// <summary>
    /// Previous frame's content y, clamped at 0; isCellVisible also uses it to shift cells into
    /// viewport space.
    /// </summary>
    private float m_contentOffset;

    #region Monobehaviour

    void Start()
    {
        // Building the prototype list only once keeps a repeated Start from duplicating entries.
        if (m_prototypeCells == null)
        {
            m_prototypeCells = new List<UITableViewCellNative>();

            foreach (var cellPrefab in m_cellPrototypesPrefabs)
            {
                cellPrefab.gameObject.SetActive(false);
                m_prototypeCells.Add(cellPrefab);
            }
        }

        if (!m_scrollRect)
        {
            m_scrollRect = GetComponent<ScrollRect>();
        }

        if (!m_contentRectTransform)
        {
            // Falls back to ScrollRect.content, so a ScrollRect must be assigned or sit on this
            // object.
            m_contentRectTransform = m_scrollRect.content;
        }

        if (Delegate != null)
        {
            reloadData();
        }
    }

    void Update()
    {
        // Sorting first keeps firstVisibleCell and lastVisibleCell pointing at the true ends
        // before streaming uses them.
        sortCells();
        streamCells();
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (Delegate != null)
        {
            Delegate.tableView_didStartScroll(this);
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (Delegate != null)
        {
            Delegate.tableView_didEndScroll(this);
        }
    }

    private void sortCells()
    {
        if (m_needsSortCells)
        {
            // Higher anchored y sorts first; rows stack downward with falling y, so for example y
            // −50 comes before y −140.
            m_cells.Sort((x, y) =>
            {
                var xTransform = x.rectTransform;
                var yTransform = y.rectTransform;
                if (xTransform.anchoredPosition.y < yTransform.anchoredPosition.y)
                {
                    return 1;
                }
                else if (xTransform.anchoredPosition.y > yTransform.anchoredPosition.y)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            });
            m_needsSortCells = false;
        }
    }

    /// <summary>
    /// With no cell above, the cell's top is placed at contentSize; otherwise it sits under
    /// bellowKeyCell. For example, with pivots 0.5, a 100-high key at y −50 and a new 80-high cell
    /// give −50 − 50 − 40 = −140, so the new top edge meets the key's bottom at −100.
    /// </summary>
    private UITableViewCellNative configureCell(UITableViewCellNative cell, UITableViewCellNative bellowKeyCell, float contentSize)
    {
        var cellSize = cell.rectTransform.rect.size;
        Vector2 pivot = cell.rectTransform.pivot;

        if (null == bellowKeyCell)
        {
            cell.rectTransform.anchoredPosition = new Vector2(cellSize.x * pivot.x, contentSize - cellSize.y * pivot.y);
        }
        else
        {
            var currentRectTransform = bellowKeyCell.rectTransform;
            float currentY = currentRectTransform.anchoredPosition.y - currentRectTransform.pivot.y * currentRectTransform.rect.size.y - cellSize.y * pivot.y;
            cell.rectTransform.anchoredPosition = new Vector2(cellSize.x * pivot.x, currentY);
        }

        // Passing false keeps the computed anchoredPosition as local layout; activation shows
        // pooled or freshly cloned inactive cells.
        cell.transform.SetParent(m_contentRectTransform.transform, false);
        cell.gameObject.SetActive(true);
        return cell;
    }

    /// <summary>
    /// Mirror of the placement below: a 100-high cell above an 80-high key at −140 (pivots 0.5)
    /// lands at −140 + 40 + 50 = −50.
    /// </summary>
    private UITableViewCellNative configureCell(UITableViewCellNative cell, UITableViewCellNative aboveKeyCell)
    {
        var cellSize = cell.rectTransform.rect.size;
        Vector2 pivot = cell.rectTransform.pivot;

        var currentRectTransform = aboveKeyCell.rectTransform;
        float currentY = currentRectTransform.anchoredPosition.y + currentRectTransform.pivot.y * currentRectTransform.rect.size.y + cellSize.y * pivot.y;
        cell.rectTransform.anchoredPosition = new Vector2(cellSize.x * pivot.x, currentY);

        cell.transform.SetParent(m_contentRectTransform.transform, false);
        cell.gameObject.SetActive(true);
        return cell;
    }

    /// <summary>
    /// Recycles at most one cell per call: the first one that is not visible, scanning from the
    /// given end toward keyCell, which is never removed.
    /// </summary>
    private void cleanupCellsInDirection(StreamDirection streamDirection, UITableViewCellNative keyCell)
    {
        if (streamDirection == StreamDirection.Bottom)
        {
            bool isFound = false;
            for (int i = m_cells.Count - 1; i >= 0 && !isFound; --i)
            {
                var cell = m_cells[i];
                if (keyCell == cell)
                {
                    break;
                }

                if (!isCellVisible(cell))
                {
                    isFound = true;

                    m_cells.RemoveAt(i);
                    cell.gameObject.SetActive(false);
                    m_reusableCells.Add(cell);
                }
            }
        }
        else if (streamDirection == StreamDirection.Top)
        {
            bool isFound = false;
            for (int i = 0; i < m_cells.Count && !isFound; i++)
            {
                var cell = m_cells[i];
                if (keyCell == cell)
                {
                    break;
                }

                if (!isCellVisible(cell))
                {
                    isFound = true;

                    m_cells.RemoveAt(i);
                    cell.gameObject.SetActive(false);
                    m_reusableCells.Add(cell);
                }
            }
        }
    }

    private int max(int a, int b)
    {
        return (a > b) ? a : b;
    }

    private void streamCellsInDirection(StreamDirection streamDirection)
    {
        if (streamDirection == StreamDirection.Bottom)
        {
            // A Finite table appends only while it is empty.
            if (m_tableType == TableType.Finite && m_cells.Count > 0)
            {
                return;
            }

            int section = 0;
            int row = 0;
            float contentSize = m_contentRectTransform.rect.size.y;
            UITableViewCellNative cell = lastVisibleCell;
            UITableViewCellNative lastCell = null;
            if (null != cell)
            {
                // Trims one off-screen cell from the top, stopping at the last cell so the append
                // anchor survives.
                cleanupCellsInDirection(StreamDirection.Top, cell);

                // If even the bottom cell is out of view, nothing is appended this frame.
                if (!isCellVisible(cell))
                {
                    return;
                }

                cell.get_section_row(out section, out row);

                bool isFound = false;
                // Continues from the row after the last cell; setting row to −1 makes the next
                // section start at row 0. For example, from (0,4) in a 5-row section, r=5 fails
                // and section 1 starts at r=0. Appending stops after the first cell placed out of
                // view, leaving one row ready below the viewport.
                for (int s = section; s < Delegate.tableView_numberOfSections(this) && !isFound; ++s)
                {
                    for (int r = row + 1; r < Delegate.tableView_numberOfRowsInSection(this, s); ++r)
                    {
                        lastCell = configureCell(Delegate.tableView_cellForRow(this, s, r), cell, contentSize);
                        lastCell.set_section_row(s, r);
                        // contentSize starts at the current content height and grows by each
                        // appended row, giving the new height used below.
                        contentSize += Delegate.tableView_sizeForRow(this, s, r);
                        cell = lastCell;

                        if (!isCellVisible(lastCell))
                        {
                            isFound = true;
                            break;
                        }
                    }
                    row = -1;
                }
            }
            else
            {
                // Empty table: rows are appended from the first row, at the content's top. Infinite
                // stops at the first row out of view. Finite continues until no row covers the
                // offset, creating every row.
                contentSize = 0f;
                while (indexPathForOffset(contentSize, out section, out row))
                {
                    lastCell = configureCell(Delegate.tableView_cellForRow(this, section, row), cell, contentSize);
                    lastCell.set_section_row(section, row);
                    contentSize += Delegate.tableView_sizeForRow(this, section, row);
                    cell = lastCell;

                    if (TableType.Infinite == m_tableType && !isCellVisible(lastCell))
                    {
                        break;
                    }
                }
            }

            if (null != lastCell)
            {
                lastCell.get_section_row(out section, out row);
                // m_deepestSection starts at −1, so the first append always sets the height; rows
                // re-appended after scrolling back are not deeper and leave the height alone.
                if (section > m_deepestSection || (section == m_deepestSection && row > m_deepestRow))
                {
                    m_deepestSection = section;
                    m_deepestRow = row;
                    m_contentRectTransform.sizeDelta = new Vector2(m_contentRectTransform.sizeDelta.x, contentSize);
                }
            }
        }
        else if (streamDirection == StreamDirection.Top)
        {
            if (m_tableType == TableType.Finite)
            {
                return;
            }

            UITableViewCellNative cell = firstVisibleCell;
            if (null == cell)
            {
                return;
            }

            // Trims one off-screen cell from the bottom, stopping at the first cell.
            cleanupCellsInDirection(StreamDirection.Bottom, cell);

            if (!isCellVisible(cell))
            {
                return;
            }

            int section = 0;
            int row = 0;
            cell.get_section_row(out section, out row);

            bool isFound = false;
            // Walks upward from the row above the first cell; when a section runs out, row becomes
            // the previous section's row count so r starts at its last row. From (1,0) with 5 rows
            // in section 0, the next cell is (0,4). Prepending never changes the content height.
            for (int s = section; s >= 0 && !isFound; --s)
            {
                for (int r = row - 1; r >= 0; --r)
                {
                    UITableViewCellNative lastCell = configureCell(Delegate.tableView_cellForRow(this, s, r), cell);
                    lastCell.set_section_row(s, r);
                    cell = lastCell;

                    if (!isCellVisible(lastCell))
                    {
                        isFound = true;
                        break;
                    }
                }
                if (s > 0)
                {
                    row = Delegate.tableView_numberOfRowsInSection(this, s - 1);
                }
            }
        }
    }

    private void streamCells()
    {
        // Overscroll above the top (negative y) reads as 0; a zero delta leaves the direction
        // Unknown, and nothing streams.
        float currentOffset = Mathf.Max(0f, m_contentRectTransform.anchoredPosition.y);
        float delta = currentOffset - m_contentOffset;
        var streamDirection = StreamDirection.Unknown;
        m_contentOffset = currentOffset;

        if (delta > 0f) // move top
        {
            streamDirection = StreamDirection.Bottom;
        }
        else if (delta < 0f) // move bottom
        {
            streamDirection = StreamDirection.Top;
        }
        
        streamCellsInDirection(streamDirection);
    }

    /// <summary>
    /// Adds row sizes in order and returns the first row whose bottom lies past offset. With sizes
    /// 100 and 80, offset 0 gives (0,0), 100 gives (0,1), and 180 returns false with (−1,−1). A
    /// zero-size row never passes the test, so it is skipped.
    /// </summary>
    private bool indexPathForOffset(float offset, out int section, out int row)
    {
        section = -1;
        row = -1;
        if (Delegate == null)
        {
            return false;
        }

        float height = 0;
        for (int s = 0; s < Delegate.tableView_numberOfSections(this); s++)
        {
            for (int r = 0; r < Delegate.tableView_numberOfRowsInSection(this, s); r++)
            {
                height += Delegate.tableView_sizeForRow(this, s, r);
                if (height > offset)
                {
                    section = s;
                    row = r;
                    return true;
                }
            }
        }
        return false;
    }

    private int m_deepestSection = -1;
    private int m_deepestRow;
    #endregion

    private bool isCellVisible(UITableViewCellNative cell)
    {
        var containerRect = m_scrollRect.GetComponent<RectTransform>();
        var cellRect = cell.rectTransform;

        Rect cr = containerRect.rect;
        Rect rr = cellRect.rect;
        Vector2 center = rr.center;
        // Negates the anchored y and subtracts the scroll offset to move the cell rect into the
        // scroll rect's local space before the overlap test; a cell at y −50 is shifted by +50 at
        // offset 0 and by −150 at offset 200.
        center.y += (-cellRect.anchoredPosition.y - m_contentOffset);
        rr.center = center;
        if (rr.Overlaps(cr))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Top-most live cell, which may already be out of view; callers check isCellVisible
    /// themselves.
    /// </summary>
    private UITableViewCellNative firstVisibleCell
    {
        get
        {
            this.sortCells();

            var count = m_cells.Count;
            if (count > 0)
            {
                return m_cells[0];
            }
            else
            {
                return null;
            }
        }
        set { }
    }

    private UITableViewCellNative lastVisibleCell
    {
        get
        {
            this.sortCells();

            var count = m_cells.Count;
            if (count > 0)
            {
                return m_cells[count - 1];
            }
            else
            {
                return null;
            }
        }
        set { }
    }

    public IDelegate Delegate
    {
        get
        {
            return m_delegate;
        }
        set
        {
            if (m_delegate == value)
            {
                return;
            }

            m_delegate = value;
        }
    }

    /// <summary>
    /// A copy of the live list, which may include the spare off-screen row kept past an end.
    /// </summary>
    public UITableViewCellNative[] visibleCells
    {
        get
        {
            return m_cells.ToArray();
        }
        set { }
    }

    /// <summary>
    /// Stops inertia, then appends below: an empty table is built from the top, while existing
    /// cells are only extended after the last one (and a non-empty Finite table is left unchanged).
    /// </summary>
    public void reloadData()
    {
        m_scrollRect.StopMovement();
        streamCellsInDirection(StreamDirection.Bottom);
    }

    public void reloadDataIfMust()
    {
        if (m_cells.Count == 0)
        {
            reloadData();
        }
    }

    /// <summary>
    /// Takes the first pooled cell with an equal identifier and calls prepareForReuse, or else
    /// clones the first prototype with that identifier. If neither the pool nor the prototypes
    /// match, Find yields null and the clone step throws.
    /// </summary>
    public UITableViewCellNative dequeReusableCellWithReuseIdentifier(string reuseIdentifier, int section, int row)
    {
        var cell = m_reusableCells.Find(x => x.reuseIdentifier.Equals(reuseIdentifier));
        if (!cell)
        {
            var prototypeCell = m_prototypeCells.Find(x => x.reuseIdentifier.Equals(reuseIdentifier));
            var cellGo = MonoBehaviour.Instantiate(prototypeCell.gameObject) as GameObject;
            cell = cellGo.GetComponent<UITableViewCellNative>();
            m_cells.Add(cell);
        }
        else
        {
            m_reusableCells.Remove(cell);
            cell.prepareForReuse();
            m_cells.Add(cell);
        }
        // The new cell is in m_cells before configureCell positions it, so the list must be
        // re-sorted by y later.
        m_needsSortCells = true;

        return cell;
    }

} // class UITableViewNative
