/*
 * Sorts a web ListBox in place by copying its items out, ordering them with a ListItemComparer for
 * the chosen direction, then clearing and re-adding them.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace PellaLor.Common.Web.Controls
{
	public sealed class SortableListBox : ListBox
	{
		public SortableListBox()
		{ }

		public void Sort()
		{
			Sort(ListSortDirection.Ascending);
		}

		public void Sort(ListSortDirection sortDirection)
		{
			List<ListItem> listItems = new List<ListItem>(Items.Count);

			foreach (ListItem item in Items)
			{
				listItems.Add(item);
			}

			listItems.Sort(new ListItemComparer(sortDirection));

			// Clearing happens only after the copy is sorted, so the same ListItem objects come
			// back in the new order.
			Items.Clear();

			for (Int32 i = 0; i < listItems.Count; i++)
			{
				Items.Add(listItems[i]);
			}
		}
	}
}
