using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;

namespace Sage.AOF
{
  /// <summary>
  /// Supplies the rows, columns and rules of a drop-down list. The library's caller implements it.
  /// </summary>
  public interface IListDataProvider
  {
    string MetaDataTableName { get; }
    string DefaultDisplayMember { get; }
    string DefaultValueMember { get; }
    DataTable GridDataSource { get; }
    StringCollection HiddenColumns { get; }
    StringCollection ColumnHeadings { get; }

    IComparer GetComparer(string columnName);
    /// <summary>Widths are in characters; zero or less means no width.</summary>
    int GetMaxColumnWidth(string heading);
    int GetDefaultColumnWidth(string heading);
    string Format(string text);
    bool FindExact(string text, out string value);
    DataRow GetRow(object value);
    void Validate(object sender, CancelEventArgs e);

    event EventHandler DataSourceRequeried;
  }
}
