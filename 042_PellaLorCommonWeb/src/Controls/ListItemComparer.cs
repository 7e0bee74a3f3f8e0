/*
 * Orders ListItems by Text, ignoring case under the en-US culture, with the sign reversed for
 * descending order.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
	public sealed class ListItemComparer : System.Collections.Generic.IComparer<ListItem>
	{
		private static readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-us");

		private readonly sbyte _direction;

		public ListItemComparer()
			: this(ListSortDirection.Ascending)
		{
		}

		public ListItemComparer(ListSortDirection direction)
		{
			// Multiplying by -1 reverses the order. For example, "apple" against "Banana" compares
			// negative, and with Descending the result turns positive, so "Banana" sorts first.
			_direction = Convert.ToSByte((direction == ListSortDirection.Ascending) ? 1 : -1);
		}

		public int Compare(ListItem x, ListItem y)
		{
			// A null x or y throws when its Text is read.
			return string.Compare(x.Text, y.Text, true, _culture) * _direction;
		}
	}
}
