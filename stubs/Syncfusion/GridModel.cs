// Stand-in for the grid and tools suite (not the real product): the grid's model, its cell
// models and renderers, and the current cell.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Syncfusion.Collections;
using Syncfusion.Styles;
using Syncfusion.Windows.Forms.Tools.Enums;

namespace Syncfusion.Windows.Forms.Grid
{
  public interface IGraphicsProvider
  {
    Graphics Graphics { get; }
  }

  public class GridModelOptions
  {
    public GridCellActivateAction ActivateCurrentCellBehavior { get; set; } = GridCellActivateAction.DblClickOnCell;
  }

  public class GridModelSelections
  {
    public GridRangeInfoList Ranges { get; } = new GridRangeInfoList();
  }

  public class GridColHidden
  {
    private readonly GridModel _model;
    private readonly HashSet<int> _hidden = new HashSet<int>();

    internal GridColHidden(GridModel model) { _model = model; }

    public bool this[int col]
    {
      get { return _hidden.Contains(col); }
      set { if (value) _hidden.Add(col); else _hidden.Remove(col); _model.Owner.Invalidate(); }
    }

    /// <summary>The column whose header (row 0) holds the name.</summary>
    public bool this[string name]
    {
      get { return this[IndexOf(name)]; }
      set { this[IndexOf(name)] = value; }
    }

    private int IndexOf(string name)
    {
      for (int c = 1; c <= _model.Owner.ColCount; c++)
        if (_model[0, c].Text == name)
          return c;
      return -1;
    }
  }

  public class GridModelColumns
  {
    internal GridModelColumns(GridModel model) { Hidden = new GridColHidden(model); }
    public GridColHidden Hidden { get; private set; }
    public int HeaderCount { get; set; }
  }

  public class GridCellModelCollection
  {
    private readonly Dictionary<string, GridCellModelBase> _models = new Dictionary<string, GridCellModelBase>();

    public void Add(string cellType, GridCellModelBase model) { _models[cellType] = model; }

    public GridCellModelBase this[string cellType]
    {
      get { GridCellModelBase model; return cellType != null && _models.TryGetValue(cellType, out model) ? model : null; }
    }
  }

  public class GridCellRendererCollection
  {
    private readonly GridControlBase _grid;
    private readonly Dictionary<GridCellModelBase, GridCellRendererBase> _renderers = new Dictionary<GridCellModelBase, GridCellRendererBase>();

    internal GridCellRendererCollection(GridControlBase grid) { _grid = grid; }

    /// <summary>The renderer of a cell type's model, made on first use; null for an unknown type.</summary>
    public GridCellRendererBase this[string cellType]
    {
      get
      {
        GridCellModelBase model = _grid.CellModels[cellType];
        if (model == null)
          return null;
        GridCellRendererBase renderer;
        if (!_renderers.TryGetValue(model, out renderer))
          _renderers[model] = renderer = model.CreateRenderer(_grid);
        return renderer;
      }
    }
  }

  /// <summary>The cells of one grid: their styles, cell models and options.</summary>
  public class GridModel : IGraphicsProvider
  {
    private readonly Dictionary<long, GridStyleInfo> _styles = new Dictionary<long, GridStyleInfo>();
    private Graphics _graphics;

    internal GridModel(GridControlBase owner)
    {
      Owner = owner;
      Cols = new GridModelColumns(this);
      // Only the Static and Header cell types are registered, both with the same plain static-text
      // model; the real grid model also registers its standard cell types such as TextBox,
      // CheckBox and ComboBox, so in this stub any other cell type finds no model or renderer
      // unless it is added.
      CellModels.Add("Static", new GridStaticCellModel(this));
      CellModels.Add("Header", new GridStaticCellModel(this));
    }

    internal GridControlBase Owner { get; private set; }

    public GridModelOptions Options { get; } = new GridModelOptions();
    public GridModelSelections Selections { get; } = new GridModelSelections();
    public GridModelColumns Cols { get; private set; }
    public GridCellModelCollection CellModels { get; } = new GridCellModelCollection();

    public event GridCellTextEventHandler QueryCellFormattedText;

    public GridStyleInfo this[int row, int col]
    {
      get
      {
        long key = ((long) row << 32) | (uint) col;
        GridStyleInfo style;
        if (!_styles.TryGetValue(key, out style))
        {
          _styles[key] = style = new GridStyleInfo { model = this, row = row, col = col };
          Owner.InitializeStyle(row, col, style);
        }
        return style;
      }
    }

    internal void ResetStyles() { _styles.Clear(); }

    public void RaiseQueryCellFormattedText(GridCellTextEventArgs e)
    {
      QueryCellFormattedText?.Invoke(Owner, e);
    }

    /// <summary>The cell borders: one line on the right and at the bottom.</summary>
    public GridMargins StyleInfoBordersToMargins(GridStyleInfo style)
    {
      // The style argument is ignored and the margins never change; the real grid model derives
      // these margins from the borders set on the style.
      return new GridMargins(0, 0, 1, 1);
    }

    public IGraphicsProvider GetGraphicsProvider() { return this; }

    /// <summary>Measures as the screen does, without making the grid's window.</summary>
    Graphics IGraphicsProvider.Graphics
    {
      get { return _graphics ?? (_graphics = Graphics.FromImage(new Bitmap(1, 1))); }
    }
  }

  /// <summary>What a cell type is: how its value becomes text and back, and its renderer.</summary>
  public abstract class GridCellModelBase
  {
    protected GridCellModelBase(GridModel grid) { Grid = grid; }

    public GridModel Grid { get; private set; }
    public bool AllowFloating { get; set; }
    public Size ButtonBarSize { get; set; }

    public abstract GridCellRendererBase CreateRenderer(GridControlBase control);

    /// <summary>Parses the text into the style's value type; false when it can't be parsed.</summary>
    public virtual bool ApplyFormattedText(GridStyleInfo style, string text, int textInfo)
    {
      try
      {
        style.CellValue = style.CellValueType == null || string.IsNullOrEmpty(text) ? (object) text
          : Convert.ChangeType(text, style.CellValueType, style.CultureInfo ?? CultureInfo.CurrentCulture);
        return true;
      }
      catch (FormatException)
      {
        return false;
      }
    }

    public virtual string GetFormattedText(GridStyleInfo style, object value, int textInfo)
    {
      return ValueConvert.FormatValue(value, style.CellValueType, style.Format, style.CultureInfo, null);
    }

    /// <summary>Keeps the text being edited in the current cell, which draws it while editing.</summary>
    public void SetActiveText(int rowIndex, int colIndex, string text)
    {
      if (Grid.Owner.CurrentCell.HasCurrentCellAt(rowIndex, colIndex))
        Grid.Owner.CurrentCell.ActiveText = text;
    }

    public Size GetCellClientSize(int rowIndex, int colIndex, GridStyleInfo style)
    {
      Size size = new Size(Grid.Owner.GetColWidth(colIndex) - ButtonBarSize.Width, Grid.Owner.RowHeights[rowIndex]);
      return GridMargins.RemoveMargins(size, Grid.StyleInfoBordersToMargins(style));
    }
  }

  public class GridStaticCellModel : GridCellModelBase
  {
    public GridStaticCellModel(GridModel grid) : base(grid) { }

    public override GridCellRendererBase CreateRenderer(GridControlBase control)
    {
      return new GridStaticCellRenderer(control, this);
    }
  }

  /// <summary>A header cell with an arrow for the sort direction held in its Tag.</summary>
  public class GridSortColumnHeaderCellModel : GridStaticCellModel
  {
    public GridSortColumnHeaderCellModel(GridModel grid) : base(grid) { }

    public override GridCellRendererBase CreateRenderer(GridControlBase control)
    {
      return new SortHeaderRenderer(control, this);
    }

    private class SortHeaderRenderer : GridStaticCellRenderer
    {
      public SortHeaderRenderer(GridControlBase grid, GridCellModelBase model) : base(grid, model) { }

      protected override void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
      {
        Rectangle text = new Rectangle(clientRectangle.X, clientRectangle.Y, Math.Max(clientRectangle.Width - 12, 0), clientRectangle.Height);
        base.OnDraw(g, text, rowIndex, colIndex, style);
        if (!(style.Tag is System.ComponentModel.ListSortDirection))
          return;
        int x = clientRectangle.Right - 10, y = clientRectangle.Top + clientRectangle.Height / 2;
        Point[] arrow = (System.ComponentModel.ListSortDirection) style.Tag == System.ComponentModel.ListSortDirection.Ascending
          ? new[] { new Point(x, y + 2), new Point(x + 6, y + 2), new Point(x + 3, y - 2) }
          : new[] { new Point(x, y - 2), new Point(x + 6, y - 2), new Point(x + 3, y + 2) };
        g.FillPolygon(SystemBrushes.ControlDarkDark, arrow);
      }
    }
  }

  /// <summary>
  /// Draws cells of a type and, for the current cell, handles its clicks, keys and edits.
  /// </summary>
  public abstract class GridCellRendererBase : IDisposable
  {
    private Control _control;

    protected GridCellRendererBase(GridControlBase grid, GridCellModelBase cellModel)
    {
      Grid = grid;
      Model = cellModel;
    }

    public GridControlBase Grid { get; private set; }
    public GridCellModelBase Model { get; private set; }
    public GridCurrentCell CurrentCell { get { return Grid.CurrentCell; } }
    public int RowIndex { get { return CurrentCell.RowIndex; } }
    public int ColIndex { get { return CurrentCell.ColIndex; } }
    public GridStyleInfo StyleInfo { get { return Grid.Model[RowIndex, ColIndex]; } }
    public object ControlValue { get; set; }
    public string ControlText { get { return _control == null ? StyleInfo.Text : _control.Text; } }
    public bool SupportsFocusControl { get; protected set; }
    internal Control Control { get { return _control; } }
    protected bool Initalized { get; private set; }
    protected virtual bool IsDroppedDown { get { return false; } }

    /// <summary>The control that edits the current cell; its unhandled keys go to OnKeyPress.</summary>
    protected void SetControl(Control control)
    {
      _control = control;
      control.KeyPress += (s, e) => { if (!e.Handled && CurrentCell.IsEditing) OnKeyPress(e); };
    }

    public void Initialize(int rowIndex, int colIndex) { OnInitialize(rowIndex, colIndex); }

    public GridCellLayout GetCellLayout(int rowIndex, int colIndex, GridStyleInfo style)
    {
      return new GridCellLayout(GridMargins.RemoveMargins(Grid.CellRectangle(rowIndex, colIndex), Grid.Model.StyleInfoBordersToMargins(style)));
    }

    public bool IsReadOnly() { return StyleInfo.ReadOnly; }

    public bool NotifyCurrentCellChanging() { return CurrentCell.RaiseChanging(); }

    protected void InitializeControlText(object value)
    {
      if (_control != null)
        _control.Text = StyleInfo.GetFormattedText(value);
      ControlValue = value;
    }

    internal void Draw(Graphics g, Rectangle rect, int row, int col, GridStyleInfo style) { OnDraw(g, rect, row, col, style); }
    internal void PerformClick(int row, int col, MouseEventArgs e) { OnClick(row, col, e); }
    internal void PerformDoubleClick(int row, int col, MouseEventArgs e) { OnDoubleClick(row, col, e); }
    internal void PerformKeyDown(KeyEventArgs e) { OnKeyDown(e); }
    internal void PerformKeyPress(KeyPressEventArgs e) { OnKeyPress(e); }
    internal void PerformActivate(int row, int col) { Initialize(row, col); OnActivated(); }
    internal void PerformDeactivate(int row, int col) { OnDeactived(row, col); Initalized = false; }
    internal void PerformBeginEdit() { OnBeginEdit(); }
    internal bool PerformValidate() { return OnValidate(); }
    internal bool PerformSaveChanges() { return OnSaveChanges(); }
    internal void PerformRejectChanges() { OnRejectChanges(); }
    internal void PerformEndEdit() { OnCloseDropDown(PopupCloseType.Done); if (_control != null && _control.Visible) { _control.Hide(); Grid.Focus(); } }

    protected virtual void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style) { }
    protected virtual void OnInitialize(int rowIndex, int colIndex) { Initalized = true; ControlValue = Grid.Model[rowIndex, colIndex].CellValue; }
    protected virtual void OnActivated() { }
    protected virtual void OnDeactived(int rowIndex, int colIndex) { }
    protected virtual void OnBeginEdit() { }
    protected virtual bool OnValidate() { return ValidateString(ControlText); }
    protected virtual bool OnSaveChanges() { StyleInfo.CellValue = ControlValue; return true; }
    protected virtual void OnRejectChanges() { ControlValue = StyleInfo.CellValue; }
    protected virtual void OnCloseDropDown(PopupCloseType reason) { }
    protected virtual void NotifyCurrentCellChanged() { CurrentCell.RaiseChanged(); }
    protected virtual bool OnDeleting() { return !IsReadOnly(); }
    protected virtual void OnClick(int rowIndex, int colIndex, MouseEventArgs e) { }
    protected virtual void OnDoubleClick(int rowIndex, int colIndex, MouseEventArgs e) { }
    protected virtual void OnKeyDown(KeyEventArgs e) { }
    protected virtual void OnKeyPress(KeyPressEventArgs e) { }

    /// <summary>Text that no list or rule of the cell refuses; the base accepts any text.</summary>
    public virtual bool ValidateString(string text) { return true; }

    public virtual bool CanCopy() { return false; }
    public virtual bool CanCut() { return false; }
    public virtual bool Cut() { return false; }
    public virtual bool CanPaste() { return false; }
    public virtual bool Paste() { return false; }

    public virtual bool IsRelatedControl(Control control, bool askPopupParent)
    {
      return _control != null && (control == _control || _control.Contains(control));
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) { }
  }

  /// <summary>Draws the cell's formatted text (the active text while it is edited).</summary>
  public class GridStaticCellRenderer : GridCellRendererBase
  {
    public GridStaticCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

    protected override void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
    {
      string text = CurrentCell.HasCurrentCellAt(rowIndex, colIndex) && CurrentCell.IsEditing && CurrentCell.ActiveText != null
        ? CurrentCell.ActiveText : style.GetFormattedText(style.CellValue);
      Rectangle rect = GridMargins.RemoveMargins(clientRectangle, style.TextMargins);
      using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
      {
        if (!style.WrapText)
          format.FormatFlags = StringFormatFlags.NoWrap;
        Brush brush = Grid.IsSelected(rowIndex, colIndex) ? SystemBrushes.HighlightText : SystemBrushes.WindowText;
        g.DrawString(text, style.GdipFont, brush, rect, format);
      }
    }
  }

  /// <summary>The grid's current cell: moving it, and beginning, ending and cancelling its edit.</summary>
  public class GridCurrentCell
  {
    private readonly GridControlBase _grid;
    private int _suspended;

    internal GridCurrentCell(GridControlBase grid)
    {
      _grid = grid;
      RowIndex = ColIndex = -1;
    }

    public int RowIndex { get; private set; }
    public int ColIndex { get; private set; }
    public bool IsEditing { get; private set; }
    public bool IsModified { get; set; }
    public bool IsInDeactivate { get; private set; }
    public bool IsInEndEdit { get; private set; }
    internal string ActiveText { get; set; }

    internal GridCellRendererBase Renderer
    {
      get { return RowIndex < 0 ? null : _grid.CellRenderers[_grid.Model[RowIndex, ColIndex].CellType]; }
    }

    public bool HasControlFocus
    {
      get { return Renderer != null && Renderer.Control != null && Renderer.Control.ContainsFocus; }
      set { if (value && Renderer != null && Renderer.Control != null) Renderer.Control.Focus(); else if (!value) _grid.Focus(); }
    }

    public bool HasCurrentCellAt(int rowIndex, int colIndex)
    {
      return RowIndex == rowIndex && ColIndex == colIndex;
    }

    /// <summary>Ends the edit of the old cell and activates the new one; false when that fails.</summary>
    public bool MoveTo(int rowIndex, int colIndex)
    {
      if (HasCurrentCellAt(rowIndex, colIndex))
        return true;
      GridCurrentCellMovingEventArgs moving = new GridCurrentCellMovingEventArgs(rowIndex, colIndex);
      _grid.RaiseCurrentCellMoving(moving);
      if (moving.Cancel || !EndEdit())
      {
        _grid.RaiseCurrentCellMoveFailed(new GridCurrentCellMoveFailedEventArgs(rowIndex, colIndex));
        return false;
      }
      if (RowIndex >= 0)
      {
        IsInDeactivate = true;
        try { Renderer.PerformDeactivate(RowIndex, ColIndex); }
        finally { IsInDeactivate = false; }
        _grid.InvalidateRange(GridRangeInfo.Cell(RowIndex, ColIndex));
      }
      RowIndex = rowIndex;
      ColIndex = colIndex;
      Renderer.PerformActivate(rowIndex, colIndex);
      _grid.InvalidateRange(GridRangeInfo.Cell(rowIndex, colIndex));
      _grid.RaiseCurrentCellMoved(new GridCurrentCellMovedEventArgs(rowIndex, colIndex));
      return true;
    }

    public bool BeginEdit()
    {
      if (RowIndex < 0 || _grid.Model[RowIndex, ColIndex].ReadOnly)
        return false;
      if (!IsEditing)
      {
        IsEditing = true;
        ActiveText = null;
        Renderer.PerformBeginEdit();
        Refresh();
      }
      return true;
    }

    /// <summary>Validates and saves a modified cell; false (still editing) when either fails.</summary>
    public bool EndEdit()
    {
      if (!IsEditing)
        return true;
      if (IsInEndEdit)
        return false;
      IsInEndEdit = true;
      try
      {
        GridCellRendererBase renderer = Renderer;
        if (IsModified && (!renderer.PerformValidate() || !renderer.PerformSaveChanges()))
          return false;
        StopEditing();
        return true;
      }
      finally
      {
        IsInEndEdit = false;
      }
    }

    public void CancelEdit()
    {
      if (IsEditing)
        StopEditing();
    }

    public void RejectChanges()
    {
      Renderer.PerformRejectChanges();
      IsModified = false;
    }

    private void StopEditing()
    {
      IsEditing = false;
      IsModified = false;
      ActiveText = null;
      Renderer.PerformEndEdit();
      Refresh();
    }

    public void Refresh()
    {
      _grid.InvalidateRange(GridRangeInfo.Cell(RowIndex, ColIndex));
      _grid.Update();
    }

    public void ScrollInView() { _grid.ScrollCellInView(RowIndex, ColIndex); }
    public void SuspendEvents() { _suspended++; }
    public void ResumeEvents() { _suspended--; }

    internal bool RaiseChanging()
    {
      return _suspended > 0 || _grid.RaiseCancelable(_grid.currentCellChanging);
    }

    internal void RaiseChanged()
    {
      if (_suspended == 0)
        _grid.currentCellChanged?.Invoke(_grid, EventArgs.Empty);
    }
  }
}
