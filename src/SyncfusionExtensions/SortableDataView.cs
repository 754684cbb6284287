using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Sage.Windows.Forms.SyncfusionExtensions
{
  /// <summary>
  /// A bindable list of a data view's rows that can be sorted on any column, with a comparer of
  /// its own per column.
  /// </summary>
  public class SortableDataView : BindingList<DataRowView>, ITypedList
  {
    private readonly DataView _view;
    private readonly Hashtable _comparers = new Hashtable();

    public SortableDataView(DataView view)
    {
      _view = view;
      foreach (DataRowView row in view)
        Items.Add(row);
    }

    public void SetComparer(string column, IComparer comparer)
    {
      _comparers[column] = comparer;
    }

    /// <summary>
    /// Reorders the same row objects; rows with equal values keep their order.
    /// </summary>
    public void Sort(string column, ListSortDirection direction)
    {
      IComparer comparer = (IComparer) _comparers[column] ?? Comparer.Default;
      IComparer<object> values = Comparer<object>.Create(comparer.Compare);
      // OrderBy and OrderByDescending are stable.
      List<DataRowView> rows = (direction == ListSortDirection.Descending
        ? Items.OrderByDescending(row => ValueOf(row, column), values)
        : Items.OrderBy(row => ValueOf(row, column), values)).ToList();
      for (int i = 0; i < rows.Count; i++)
        Items[i] = rows[i];
      ResetBindings();
    }

    private static object ValueOf(DataRowView row, string column)
    {
      object value = row[column];
      return value == DBNull.Value ? null : value;
    }

    protected override bool SupportsSearchingCore
    {
      get { return true; }
    }

    protected override int FindCore(PropertyDescriptor prop, object key)
    {
      for (int i = 0; i < Count; i++)
        if (Equals(prop.GetValue(this[i]), key))
          return i;
      return -1;
    }

    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
    {
      return ((ITypedList) _view).GetItemProperties(listAccessors);
    }

    public string GetListName(PropertyDescriptor[] listAccessors)
    {
      return _view.Table.TableName;
    }
  }
}
