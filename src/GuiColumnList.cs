/*
 * Shows rows of text split across side-by-side columns and keeps the columns moving as one. Each
 * column is a GuiList created at run time from a class name. Update turns pending drag distance,
 * and any request to bring the selected row into view, into one scroll position. It clamps that
 * position to the content's overflow and pushes it into every column before updating them. Render
 * draws the background, borders and per-row boxes, then the columns, then a scrollbar thumb on
 * top. OnMessage turns touch drags into scroll distance, and a tap on a row into a selection
 * shared by every column plus a queued ListSelectionChanged message.
 */
using Tuna;
using ZalsaLix;
using System.Collections.Generic;
using System;

public class GuiColumnList : GuiComponent
{
    /// <summary>
    /// Columns in left-to-right order; the position in this list is the column argument of the item
    /// methods.
    /// </summary>
    private List<GuiList> m_Lists = new List<GuiList>();
    /// <summary>
    /// Row count, raised only by adds to column 0, so column 0 decides how many rows exist for
    /// scrolling, hit tests and item borders.
    /// </summary>
    private int m_Items = 0;
    /// <summary>
    /// Counter giving each new column its id offset from GuiIdentRanges.LIST_BEGIN; the first
    /// column gets LIST_BEGIN itself.
    /// </summary>
    private int m_ListID = 0;
    /// <summary>
    /// Running left edge, as an offset from the list's Left, where the next column is placed.
    /// </summary>
    private float m_ListLeft = 0.0f;
    /// <summary>
    /// -1 means no selection, and Update then skips focusing.
    /// </summary>
    private int m_SelectedItem = -1;
    private float m_ItemHeight;
    private bool m_Scrolling = false;
    /// <summary>
    /// Last touch y seen while dragging; each move adds its distance from this to m_ScrollDelta.
    /// </summary>
    private float m_ScrollTrackingY = 0f;
    /// <summary>
    /// Drag distance gathered since the last Update, which applies it and then zeroes it.
    /// </summary>
    private float m_ScrollDelta;
    private float m_ScrollPosition;
    /// <summary>
    /// Content height beyond the visible rect, recomputed each Update and read by
    /// RenderScrollPosition.
    /// </summary>
    private float m_MaxHeight;
    /// <summary>
    /// One-shot request: the next Update scrolls the selected row into view, then clears this.
    /// </summary>
    private bool m_FocusItem;
    private bool m_HasItemBorder;
    private bool m_ReadOnly;
    private bool m_HasScrollPosition;
    private bool m_ClipView;

    public int SelectedItem
    {
        get { return m_SelectedItem; }
        // Copies the selection into every existing column so the whole row highlights; columns
        // added afterwards do not get it until it is set again.
        set 
        {
            m_SelectedItem = value;
            for (int i = 0; i < m_Lists.Count; i++)
                m_Lists[i].SelectedItem = m_SelectedItem;
        }
    }

    public bool FocusItem
    {
        set { m_FocusItem = value; }
    }

    /// <summary>
    /// Only stored here; AddColumn copies it into each column when the column is created, so set it
    /// before adding columns.
    /// </summary>
    public float ItemHeight
    {
        set { m_ItemHeight = value; }
    }

    public bool HasItemBorder
    {
        get { return m_HasItemBorder; }
        set { m_HasItemBorder = value; }
    }

    public bool ReadOnly
    {
        set { m_ReadOnly = value; }
    }

    public bool HasScrollPosition
    {
        get { return m_HasScrollPosition; }
        set { m_HasScrollPosition = value; }
    }


    /// <summary>
    /// Copied into each column by AddColumn, so changing it later does not reach columns that
    /// already exist.
    /// </summary>
    public bool ClipView
    {
        get { return m_ClipView; }
        set { m_ClipView = value; }
    }


    private Color m_DisabledColour = new Color(0.25f, 0.25f, 0.25f, 1.0f);

    private Color m_SelectedColour = new Color(0.0f, 1.0f, 0.0f, 1.0f);
    private Color m_UnselectedColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    public GuiColumnList(int id)
        : base(id)
    {
    }

    public override void Update(float elapsedTime)
    {
        base.Update(elapsedTime);

        if (m_FocusItem)
        {
            // Rows per page, and half of it (items_per_page>>1), pick one of three cases. Take a
            // height of 0.5, rows of 0.1 and 20 rows, so a page is 5 and half is 2. Row 1 gives 0.
            // Row 19 is within 2 of the end, so it gives (20-5)*0.1 = 1.5. Row 10 gives (10-2)*0.1
            // = 0.8, which puts it two rows below the top.
            int items_per_page = (int)TTMathf.Floor(Rect.Height / m_ItemHeight);
            int items_total = m_Items;

            if (m_SelectedItem != -1)
            {
                if (m_SelectedItem < (items_per_page>>1) || items_total <= items_per_page)
                    m_ScrollPosition = 0;
                else if (items_total-m_SelectedItem <= (items_per_page>>1))
                    m_ScrollPosition = (items_total-items_per_page) * m_ItemHeight;
                else
                    m_ScrollPosition = (m_SelectedItem-(items_per_page>>1)) * m_ItemHeight;
            }

            // Cleared even when nothing is selected, so a request made with no selection is
            // dropped.
            m_FocusItem = false;
        }

        // Drag distance is applied before clamping, so a drag past either end stops at the limit
        // instead of building up.
        m_ScrollPosition += m_ScrollDelta;
        m_ScrollDelta = 0.0f;
        int items = m_Items;
        float total_height = m_ItemHeight*items;
        // The scroll range runs from 0 to the part of all rows that does not fit; 3 rows of 0.1 in
        // a 0.5 high rect give 0, so that list cannot scroll.
        float extra_space = TTMathf.Max(0, (total_height-Rect.Height));
        m_MaxHeight = extra_space;
        m_ScrollPosition = TTMathf.Clamp(m_ScrollPosition, 0, extra_space);

        // Each column gets the same position before its own Update, so all columns scroll in step.
        for (int i = 0; i < m_Lists.Count; i++)
        {
            m_Lists[i].ScrollPosition = m_ScrollPosition;
            m_Lists[i].Update(elapsedTime);
        }
    }

    public override void Render(GuiComponent parent)
    {
        base.Render(parent);

        Color c = m_UnselectedColour;
        // The disabled colour replaces the normal one for the border and item boxes; alpha then
        // follows the parent so the list fades with it.
        if (Disabled)
            c = m_DisabledColour;
        c.a *= parent.Alpha;

        // Background
        if (HasBackground)
        {
            Color back_colour = Color.black;
            back_colour.a *= parent.Alpha * 0.5f;
            App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, parent.Rect.Position + Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, back_colour);
        }

        if (HasBorder)
        {
            App.sDrawing.Rect((int)Drawing.Layers.GuiText, parent.Rect.Position + Rect.Position + Rect.Size / 2, Rect.Size.x, Rect.Size.y, 0.025f, c);
        }

        if (HasItemBorder)
        {
            float screen_aspect = App.sDisplaySettings.AspectRatio();

            int item_index = 0;
            GuiRect rect = null;
            // GetNextItemRect returns null past the last row, which ends the loop. Rows scrolled
            // above the top are skipped. The first row reaching below the bottom stops the loop,
            // with 0.001 of slack so a row ending at the bottom is still drawn despite rounding.
            while ((rect = GetNextItemRect(item_index))!=null)
            {
                if (rect.Top < Rect.Top)
                {
                    ++item_index;
                    continue;
                }
                if (rect.Bottom - Rect.Bottom > 0.001f)
                    break;
                App.sDrawing.DebugBox(new Vector2(rect.Position.x, rect.Position.y), rect.Size, c, Drawing.CoordSystems.Normalised);
                ++item_index;
            }
        }

        // Columns draw after the item boxes, and the scrollbar draws last so it sits over them.
        for (int i = 0; i < m_Lists.Count; i++)
        {
            m_Lists[i].Render(parent);
        }

        RenderScrollPosition(parent);
    }

    private void RenderScrollPosition(GuiComponent parent)
    {
        if (!HasScrollPosition)
            return;

        // No scrollbar is drawn when the overflow is at most 1% of the visible height.
        if (m_MaxHeight / Rect.Height <= 0.01f)
            return;

        float screen_aspect = App.sDisplaySettings.AspectRatio();
        // The bar is 0.01 divided by the screen aspect ratio wide, placed against the rect's right
        // edge.
        float scrollbar_width = 0.01f / screen_aspect;

        GuiRect bar_rect = new GuiRect(Rect.X, Rect.Y, Rect.Width, Rect.Height);
        bar_rect.X = bar_rect.Right - scrollbar_width;
        bar_rect.Width = scrollbar_width;

        GuiRect tracking_rect = new GuiRect(bar_rect.X, bar_rect.Y, bar_rect.Width, bar_rect.Height);
        // The thumb keeps a fraction 0.008/aspect of the bar's width, centred, and is shortened by
        // 0.8% of the bar's height, half at each end.
        float x_diff = tracking_rect.Width - (tracking_rect.Width * (0.008f / screen_aspect));
        tracking_rect.X += x_diff / 2;
        tracking_rect.Width -= x_diff;

        float y_diff = tracking_rect.Height * 0.008f;
        tracking_rect.Y += y_diff / 2;
        tracking_rect.Height -= y_diff;

        float track_height = tracking_rect.Height;
        // The ratio of all content to track length both sizes and places the thumb. With a 0.5
        // high view and 1.5 of overflow, the content is 2.0 and the track about 0.496, so the
        // ratio is about 4.03. The thumb is then about 0.123 tall, and at full scroll of 1.5 it
        // moves down about 0.372, ending level with the track's end.
        float track_ratio = (m_MaxHeight + Rect.Height) / track_height;
        tracking_rect.Height = (track_ratio) <= 0 ? track_height : track_height / track_ratio;

        tracking_rect.Y += m_ScrollPosition / track_ratio;

        App.sDrawing.SetLayer(Drawing.Layers.Gui);

        Color background_col = Color.black;
        background_col.a = 0.3f;
        background_col.a *= parent.Alpha;

        Color tracking_col = Color.white;
        tracking_col.a = 0.5f;
        tracking_col.a *= parent.Alpha;

        App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, parent.Rect.Position + bar_rect.Position + bar_rect.Size / 2, bar_rect.Size.x, bar_rect.Size.y, 0.025f, background_col);
        App.sDrawing.Rect((int)Drawing.Layers.GuiBackground, parent.Rect.Position + tracking_rect.Position + tracking_rect.Size / 2, tracking_rect.Size.x, tracking_rect.Size.y, 0.025f, tracking_col);
    }

    public override bool OnMessage(GuiSystem.MessageType msg, float x, float y, float value)
    {
        if (Disabled == true)
            return false;

        // Touch messages return false even when used, so other components still see them; only a
        // tap that selects a row reports the message as handled.
        if (msg == GuiSystem.MessageType.TouchDown)
        {
            if (Rect.Contains(new Vector2(x, y)))
            {
                // A drag starts only inside the rect, while TouchUp ends it wherever it lands.
                m_Scrolling = true;
                m_ScrollTrackingY = y;
                m_ScrollDelta = 0.0f;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchMove)
        {
            if (m_Scrolling == true)
            {
                // Moving the touch toward smaller y raises the scroll position, and rows are drawn
                // at their y minus that position, so the content follows the finger.
                m_ScrollDelta += m_ScrollTrackingY - y;
                m_ScrollTrackingY = y;
            }
        }
        else if (msg == GuiSystem.MessageType.TouchUp)
        {
            m_Scrolling = false;
        }
        else if (msg == GuiSystem.MessageType.TouchTap)
        {
            if (m_ReadOnly)
                return false;
            // Item rects include rows scrolled out of view, so this check keeps a tap outside the
            // list from selecting a hidden row.
            if (Rect.Contains(new Vector2(x, y)))
            {
                int item_index = 0;
                GuiRect rect = null;
                while ((rect = GetNextItemRect(item_index))!=null)
                {
                    if (rect.Contains(x, y))
                    {
                        SelectedItem = item_index;
                        // The list's ID travels as the message value; the message is queued and
                        // reaches panels at the start of the next GuiSystem.Update.
                        App.sGuiSystem.PostMessage(GuiSystem.MessageType.ListSelectionChanged, x, y, ID);
                        return true;
                    }
                    ++item_index;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the rect of row item_index shifted up by the scroll position, or null when the index
    /// is negative or not below m_Items. The loop walks every earlier row, so each call takes up to
    /// one step per row, and the while loops that call it grow with the square of the row count.
    /// </summary>
    private GuiRect GetNextItemRect(int item_index)
    {
        float y_offset = -m_ScrollPosition;

        int items = m_Items;
        for (int i = 0; i < items; i++)
        {
            if (i == item_index)
            {
                GuiRect guiRect = new GuiRect(Rect.Position.x, Rect.Position.y + (float)(i) * m_ItemHeight + -m_ScrollPosition, Rect.Width, m_ItemHeight);
                return guiRect;
            }
            y_offset += m_ItemHeight;
        }

        return null;
    }

    /// <summary>
    /// width is a fraction of the list's width, and columns sit left to right from the list's left
    /// edge in call order. listclassname must name a type that Type.GetType can resolve, otherwise
    /// it throws. That type needs a constructor taking one int id. Rect, ClipView and ItemHeight
    /// are read now, so set them first.
    /// </summary>
    public void AddColumn(float width, string listclassname)
    {
        GuiList list;

        Vector2 pos = new Vector2(Rect.Left + m_ListLeft, Rect.Top);

        Type type = Type.GetType(listclassname, true);
        list = Activator.CreateInstance(type, new object[] { (int)(GuiIdentRanges.LIST_BEGIN + m_ListID) }) as GuiList;

        list.Active = true;
        list.Visible = true;
        list.ClipView = ClipView;
        list.Rect = new GuiRect(pos.x, pos.y, Rect.Width * width, Rect.Height);
        list.ItemHeight = m_ItemHeight;
        ++m_ListID;

        m_ListLeft += Rect.Width * width;

        m_Lists.Add(list);
    }

    public GuiList GetColumn(int column)
    {
        // An index past the end gives null; a negative one reaches the List indexer, which throws.
        if (column >= m_Lists.Count)
            return null;
        return m_Lists[column];
    }

    public void AddItem(int column, string item)
    {
        // Only column 0 changes the row count, so each row must be added to column 0 as well as to
        // the other columns.
        if (column == 0)
            m_Items++;
        m_Lists[column].AddItem(item);
    }

    public void AddItemColour(int column, string item, Color colour)
    {
        if (column == 0)
            m_Items++;
        m_Lists[column].AddItemColour(item, colour);
    }

    public string GetItem(int column, int index)
    {
        return m_Lists[column].GetItem(index);
    }

    public int FindItem(int column, string item)
    {
        return m_Lists[column].FindItem(item);
    }

    public void ResetItems()
    {
        // Selection and scroll position are kept; the next Update clamps the scroll to the new,
        // smaller range.
        m_Items = 0;
        for (int i = 0; i < m_Lists.Count; i++)
        {
            m_Lists[i].ResetItems();
        }
    }

}
