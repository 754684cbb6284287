// Stand-in for the grid and tools suite (not the real product): a list control shown as a grid.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
  /// <summary>
  /// A list control whose items are the rows of a grid: row 0 holds the column names, rows 1..n
  /// the items, read through the bound list so that a re-sort shows. A click on a row selects it.
  /// </summary>
  public class GridListControl : ListControl
  {
    private readonly ListGrid _grid;
    private int _selectedIndex = -1;
    private bool _changingIndex;
    private IBindingList _boundList;

    public GridListControl()
    {
      _grid = new ListGrid(this) { Dock = DockStyle.Fill };
      _grid.SetColWidth(0, 0, 0);
      _grid.CellClick += (s, e) => { if (e.RowIndex > 0 && e.MouseEventArgs.Button == MouseButtons.Left) SelectedIndex = e.RowIndex - 1; };
      Controls.Add(_grid);
    }

    public GridControl Grid { get { return _grid; } }
    public GridStyleInfo TableStyle { get { return _grid.TableStyle; } }
    public bool MultiColumn { get; set; }
    public bool AutoSizeColumns { get; set; }
    public bool AllowResizeColumns { get; set; } = true;

    internal IList Items { get { return DataManager == null ? null : DataManager.List; } }

    internal PropertyDescriptorCollection Columns
    {
      get
      {
        if (DataManager == null)
          return PropertyDescriptorCollection.Empty;
        if (MultiColumn || string.IsNullOrEmpty(DisplayMember))
          return DataManager.GetItemProperties();
        return new PropertyDescriptorCollection(new[] { DataManager.GetItemProperties().Find(DisplayMember, true) });
      }
    }

    public override int SelectedIndex
    {
      get { return _selectedIndex; }
      set
      {
        if (Items == null || value >= Items.Count)
          value = -1;
        // The base class moves its position back into SelectedIndex while it is being changed.
        if (value == _selectedIndex || _changingIndex)
          return;
        _selectedIndex = value;
        _grid.Model.Selections.Ranges.Clear();
        if (value >= 0)
        {
          _grid.Model.Selections.Ranges.Add(GridRangeInfo.Cells(value + 1, 1, value + 1, _grid.ColCount));
          if (DataManager.Position != value)
            DataManager.Position = value;
          _grid.ScrollCellInView(value + 1, 1);
        }
        _grid.Invalidate();
        _changingIndex = true;
        try
        {
          OnSelectedIndexChanged(EventArgs.Empty);
          OnSelectedValueChanged(EventArgs.Empty);
        }
        finally
        {
          _changingIndex = false;
        }
      }
    }

    public object SelectedItem
    {
      get { return _selectedIndex >= 0 ? Items[_selectedIndex] : null; }
      set { SelectedIndex = Items == null ? -1 : Items.IndexOf(value); }
    }

    /// <summary>The item under a client point, or -1 on the header row or below the rows.</summary>
    public int IndexFromPoint(Point pt)
    {
      int row, col;
      Point gridPoint = _grid.PointToClient(PointToScreen(pt));
      return _grid.PointToRowCol(gridPoint, out row, out col) && row > 0 ? row - 1 : -1;
    }

    protected override void RefreshItem(int index)
    {
      _grid.Invalidate();
    }

    protected override void SetItemsCore(IList items)
    {
      if (_boundList != null)
        _boundList.ListChanged -= BoundList_ListChanged;
      _boundList = items as IBindingList;
      if (_boundList != null)
        _boundList.ListChanged += BoundList_ListChanged;
      _selectedIndex = -1;
      _grid.Model.Selections.Ranges.Clear();
      _grid.Model.ResetStyles();
      _grid.UpdateScrollBar();
      _grid.Invalidate();
    }

    protected override void OnDataSourceChanged(EventArgs e)
    {
      base.OnDataSourceChanged(e);
      SetItemsCore(Items);
      // Columns fit their content when a source is bound, not when the bound list re-sorts.
      if (AutoSizeColumns)
        SizeColumnsToContent();
    }

    protected override void OnDisplayMemberChanged(EventArgs e)
    {
      base.OnDisplayMemberChanged(e);
      _grid.Model.ResetStyles();
      _grid.Invalidate();
    }

    /// <summary>When the list is opened its display is brought back to the combo.</summary>
    protected override void OnVisibleChanged(EventArgs e)
    {
      base.OnVisibleChanged(e);
      if (Visible)
        OnDisplayMemberChanged(EventArgs.Empty);
    }

    private void BoundList_ListChanged(object sender, ListChangedEventArgs e)
    {
      _grid.UpdateScrollBar();
      _grid.Invalidate();
    }

    private void SizeColumnsToContent()
    {
      using (Bitmap bitmap = new Bitmap(1, 1))
      using (Graphics g = Graphics.FromImage(bitmap))
        for (int col = 1; col <= _grid.ColCount; col++)
        {
          float width = g.MeasureString(_grid[0, col].Text, Font).Width;
          for (int row = 1; row <= _grid.RowCount; row++)
            width = Math.Max(width, g.MeasureString(_grid[row, col].Text, Font).Width);
          _grid.SetColWidth(col, col, (int) Math.Ceiling(width) + 8);
        }
    }

    private class ListGrid : GridControl
    {
      private readonly GridListControl _list;

      public ListGrid(GridListControl list) { _list = list; }

      public override int RowCount
      {
        get { return _list.Items == null ? 0 : _list.Items.Count; }
        set { throw new NotSupportedException("The rows come from the data source."); }
      }

      public override int ColCount
      {
        get { return _list.Columns.Count; }
        set { throw new NotSupportedException("The columns come from the data source."); }
      }

      internal override bool GetBoundValue(int row, int col, out object value)
      {
        value = null;
        if (col < 1 || col > ColCount)
          return false;
        if (row == 0)
          value = _list.Columns[col - 1].Name;
        else if (row <= RowCount)
          value = _list.Columns[col - 1].GetValue(_list.Items[row - 1]);
        if (value == DBNull.Value)
          value = null;
        return true;
      }

      protected override int ResizeColumnAt(Point pt)
      {
        return _list.AllowResizeColumns ? base.ResizeColumnAt(pt) : -1;
      }
    }
  }
}
