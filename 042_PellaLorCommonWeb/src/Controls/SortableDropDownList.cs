/*
 * Adds in-place sorting to a drop-down list. The items are copied into a generic list, ordered by
 * ListItemComparer in the requested direction, and then re-added after the collection is cleared.
 */
#region Imports

using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.ComponentModel;

#endregion

namespace PellaLor.Common.Web.Controls {
	/// <summary>
	/// Sortable <c>DropDownList</c> control (all items can be sorted).
	/// </summary>
	public sealed class SortableDropDownList: DropDownList {
		/// <summary>
		/// Sorts the items of the drop down list in increasing order.
		/// </summary>
		public void Sort() {
			Sort(ListSortDirection.Ascending);
		}

		/// <summary>
		/// Sorts the items of the drop down list.
		/// </summary>
		/// <param name="sortDirection">Sorting direction.</param>
		public void Sort(ListSortDirection sortDirection) {
			// The items are copied out because ListItemCollection has no sort method of its own.
			List<ListItem> byDisplay = new List<ListItem>(Items.Count);
			foreach (ListItem l in Items) {
				byDisplay.Add(l);
			}
			byDisplay.Sort(new ListItemComparer(sortDirection));
			// The same ListItem objects are added back, in sorted order.
			Items.Clear();
			for (int i = 0, l = byDisplay.Count; i != l; ++i) {
				Items.Add(byDisplay[i]);
			}
		}
	}
}
