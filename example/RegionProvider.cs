using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using Sage.AOF;

namespace Example
{
  /// <summary>
  /// An in-memory list of sales regions: Code is the value, Name the display text, Secret a
  /// hidden column.
  /// </summary>
  public class RegionProvider : IListDataProvider
  {
    private DataTable _table;
    private int _requeries;

    public RegionProvider()
    {
      _table = MakeTable(new[] { "N", "North", "Ann" }, new[] { "S", "South", "Bob" }, new[] { "E", "East", "Cid" },
        new[] { "W", "West", "Dee" }, new[] { "C", "Central", "Eve" }, new[] { "NE", "Northeast", "Fay" },
        new[] { "SW", "Southwest", "Gus" }, new[] { "X", "Export", "Hal" });
    }

    public event EventHandler DataSourceRequeried;

    public string MetaDataTableName { get { return "Regions"; } }
    public string DefaultDisplayMember { get; set; } = "Name";
    public string DefaultValueMember { get { return "Code"; } }
    public DataTable GridDataSource { get { return _table; } }
    public StringCollection HiddenColumns { get; } = new StringCollection { "Secret" };
    public StringCollection ColumnHeadings { get; } = new StringCollection { "Code", "Region name", "Manager", "Secret" };
    public int ValidateCalls { get; private set; }

    public IComparer GetComparer(string columnName)
    {
      return null;
    }

    public int GetMaxColumnWidth(string heading)
    {
      return heading == "Region name" ? 12 : 0;
    }

    public int GetDefaultColumnWidth(string heading)
    {
      return heading == "Code" ? 3 : 6;
    }

    public string Format(string text)
    {
      return text.Trim();
    }

    /// <summary>The code of the region whose code or name is the text, ignoring case.</summary>
    public bool FindExact(string text, out string value)
    {
      foreach (DataRow row in _table.Rows)
        if (string.Equals((string) row["Code"], text, StringComparison.OrdinalIgnoreCase)
            || string.Equals((string) row["Name"], text, StringComparison.OrdinalIgnoreCase))
        {
          value = (string) row["Code"];
          return true;
        }
      value = null;
      return false;
    }

    public DataRow GetRow(object value)
    {
      foreach (DataRow row in _table.Rows)
        if (Equals(row["Code"], value))
          return row;
      return null;
    }

    /// <summary>A combo's text must be empty or a region's name.</summary>
    public void Validate(object sender, CancelEventArgs e)
    {
      ValidateCalls++;
      string text = ((System.Windows.Forms.Control) sender).Text;
      string value;
      e.Cancel = text.Length > 0 && !FindExact(text, out value);
    }

    /// <summary>Reloads the list: the last region is replaced by a new one.</summary>
    public void Requery()
    {
      _requeries++;
      DataTable table = _table.Copy();
      table.Rows.RemoveAt(table.Rows.Count - 1);
      table.Rows.Add("R" + _requeries, "Region " + _requeries, "New", "r" + _requeries);
      _table = table;
      DataSourceRequeried?.Invoke(this, EventArgs.Empty);
    }

    private static DataTable MakeTable(params string[][] rows)
    {
      DataTable table = new DataTable("Regions");
      foreach (string column in new[] { "Code", "Name", "Manager", "Secret" })
        table.Columns.Add(column, typeof(string));
      foreach (string[] row in rows)
        table.Rows.Add(row[0], row[1], row[2], row[0].ToLowerInvariant());
      return table;
    }
  }
}
