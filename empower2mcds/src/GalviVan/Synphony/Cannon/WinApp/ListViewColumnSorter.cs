using System;
using System.Collections;
using System.Windows.Forms;

namespace GalviVan.Synphony.Cannon.WinApp
{
	/// <summary>
	/// This class handles a ListView header's column sorting on a per column basis.
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		internal int Column { set; get; }

		/// <summary>
		/// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
		/// </summary>
		internal SortOrder Order { get; set; }

		private readonly CaseInsensitiveComparer ObjectComparer;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ListViewColumnSorter()
		{
			Clear();
			ObjectComparer = new CaseInsensitiveComparer();
		}

		/// <summary>
		/// This method is inherited from the IComparer interface. It compares the two objects passed using a case insensitive comparison.
		/// </summary>
		/// <param name="x">First object to be compared</param>
		/// <param name="y">Second object to be compared</param>
		/// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
		public int Compare(object x, object y)
		{
			// Column tags are read from x's list view only.
			var listviewX = (ListViewItem)x;
			var listviewY = (ListViewItem)y;

			// Compare the two items
			if (listviewX.ListView.Columns[Column].Tag == null)
				listviewX.ListView.Columns[Column].Tag = "Text";

			float fx, fy;
			// Only a tag whose text is exactly "Numeric" compares as numbers. Any other tag
			// compares as text.
			if (listviewX.ListView.Columns[Column].Tag.ToString() == "Numeric")
			{
				// float.Parse uses the current culture, so a cell such as "1,5" is read
				// differently by locale.
				fx = float.Parse(listviewX.SubItems[Column].Text);
				fy = float.Parse(listviewY.SubItems[Column].Text);

				return Order == SortOrder.Ascending ? fx.CompareTo(fy) : fy.CompareTo(fx);
			}

			// Case is ignored here, so "abc" and "ABC" compare equal.
			var compareResult = ObjectComparer.Compare(listviewX.SubItems[Column].Text, listviewY.SubItems[Column].Text);

			// Calculate correct return value based on object comparison
			if (Order == SortOrder.Ascending)
			{
				// Ascending sort is selected, return normal result of compare operation
				return compareResult;
			}
			else if (Order == SortOrder.Descending)
			{
				// Descending sort is selected, return negative result of compare operation
				return (-compareResult);
			}
			else
			{
				// Return '0' to indicate they are equal
				return 0;
			}
		}

		internal void Clear()
		{
			// Column starts at 1, so a sorter that was never set up compares the second column.
			Column = 1;
			Order = SortOrder.None;
		}

		/// <summary>
		/// Choosing a new column resets Order to None, so that column's first Switch sorts
		/// ascending. Choosing the current column again keeps its order.
		/// </summary>
		internal void Setup(int aColumn)
		{
			if (Column == aColumn)
			{
				return;
			}
			else
			{
				Column = aColumn;
				Order = SortOrder.None;
			}
		}

		internal void Switch(int aColumn)
		{
			// The order flips only when aColumn is the column already set by Setup, so Setup must
			// run first.
			if (Column != aColumn)
			{
				return;
			}
			else
			{
				// Flips between Ascending and Descending. From None, the first flip gives
				// Ascending.
				Order = Order == SortOrder.Ascending ? Order = SortOrder.Descending : Order = SortOrder.Ascending;
			}
		}
	}
}
