/*
 * A ListBox that reorders its own items by Text: SortListBox copies the items out, sorts them with
 * a private comparer that multiplies the string comparison by the chosen direction, then clears
 * the list and re-adds the same ListItem objects.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Web.Controls
{
    /// <summary>
    /// This control extends a listbox in order to order the items buy their texts
    /// </summary>
    public class SortableListBox : ListBox
    {

        public SortableListBox()
        {

        }

        public void SortListBox()
        {
            SortListBox(SortDirection.ASCENDING);
        }

        public void SortListBox(SortDirection sortDirection)
        {
            ArrayList lstItems = new ArrayList();
            foreach (ListItem aItem in Items)
                lstItems.Add(aItem);

            lstItems.Sort(new ListObject(sortDirection));

            // The same ListItem instances are re-added, so their values and selection travel with
            // them.
            Items.Clear();
            for (int i = 0; i < lstItems.Count; i++)
                Items.Add((ListItem)lstItems[i]);
        }

        private class ListObject : System.Collections.IComparer
        {
            public ListObject()
            {

            }

            public ListObject(SortDirection direction)
            {
                _direction = (Int32)direction;
            }

            public int Compare(object x, object y)
            {
                string strX = ((ListItem)x).Text;
                string strY = ((ListItem)y).Text;

                // Example: "b" against "a" compares as 1; with DESCENDING (-1) it becomes -1,
                // putting "b" first.
                return strX.CompareTo(strY) * _direction;
            }

            /// <summary>
            /// Ascending is the default when the parameterless constructor is used.
            /// </summary>
            private Int32 _direction = 1;
        }

        public enum SortDirection
        {
            ASCENDING = 1,
            DESCENDING = -1
        }
    }
}
