/*
 * Keeps a list of selection boxes. GetAt picks the first box whose type bits meet a mask and which
 * contains a point.
 */
using System;
using System.Collections.Generic;
using ZalsaLix;

public class SelectionManager
{
    private List<Selection> m_Selections = new List<Selection>();

    public SelectionManager()
    {

    }

	public void Reset()
    {
        m_Selections.Clear();
    }

	public void Add(Selection selection)
    {
        m_Selections.Add(selection);
    }
    
    public void Remove(Selection selection)
    {
        m_Selections.Remove(selection);
    }

    public Selection GetNearest(Vector2 position, Selection.Types types)
    {
        return null;
    }

	public Selection GetAt(Vector2 position, Selection.Types types)
    {
		foreach (var selection in m_Selections)
		{
			// Boxes are checked in insertion order, so where boxes overlap the earliest one added
			// wins; a mask of Nothing matches none.
			if (((selection.Type & types) == 0) == false)
			{
				if (selection.Contains(position))
				{
					return selection;
             	}
            }
        }

        return null;
    }
}
