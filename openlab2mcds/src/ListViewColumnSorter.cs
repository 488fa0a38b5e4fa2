/*
 * Orders ListViewItems by one subitem column, as numbers or as case-insensitive text, in the
 * direction held in Order; Setup picks the column and resets the direction, and Switch toggles it.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace openlab2mcds {
  public class ListViewColumnSorter : IComparer {
    private readonly CaseInsensitiveComparer ObjectComparer;

    internal int Column { get; set; }
    internal SortOrder Order { get; set; }

    public ListViewColumnSorter() {
      Clear();

      // Initialize the CaseInsensitiveComparer object
      ObjectComparer = new CaseInsensitiveComparer();
    }

    /// <summary>
    /// A null column Tag is set to "Text" here, so only a Tag of "Numeric" selects number ordering.
    /// </summary>
    public int Compare(object x, object y) {
      var listviewX = (ListViewItem)x;
      var listviewY = (ListViewItem)y;

      // Setup default as "Text" sorting
      if (listviewX.ListView.Columns[Column].Tag == null) {
        listviewX.ListView.Columns[Column].Tag = "Text";
      }

      // Sorting types
      if (listviewX.ListView.Columns[Column].Tag.ToString() == "Numeric") {
        // float.Parse throws when a cell's text is not a number in the current culture.
        var valueX = float.Parse(listviewX.SubItems[Column].Text);
        var valueY = float.Parse(listviewY.SubItems[Column].Text);

        // Any Order but Ascending, None included, sorts descending here; the text branch returns 0
        // for None.
        return Order == SortOrder.Ascending ? valueX.CompareTo(valueY) : valueY.CompareTo(valueX);
      } else {
        var compareResult = ObjectComparer.Compare(listviewX.SubItems[Column].Text, listviewY.SubItems[Column].Text);
        if (Order == SortOrder.Ascending) {
          return compareResult;
        } else if (Order == SortOrder.Descending) {
          return -compareResult;
        } else {
          return 0;
        }
      }
    }

    internal void Clear() {
      Column = 1;
      Order = SortOrder.None;
    }

    internal void Setup(int aColumn) {
      if (Column == aColumn)
        return;

      Column = aColumn;
      Order = SortOrder.None;
    }

    /// <summary>
    /// Example: Setup(2) then Switch(2) gives Ascending, and a second Switch(2) gives Descending; a
    /// different column number changes nothing.
    /// </summary>
    internal void Switch(int aColumn) {
      if (Column != aColumn)
        return;

      // Determine if sorting is required
      if (Order == SortOrder.Ascending)
        Order = SortOrder.Descending;
      else
        Order = SortOrder.Ascending;
    }
  }
}
