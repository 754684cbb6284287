// Stand-in for the grid and tools suite (not the real product): ranges, margins, styles,
// event arguments and enums of the grid.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace Syncfusion.Collections
{
  public class GridRangeInfoList : List<GridRangeInfo>
  {
  }
}

namespace Syncfusion.Styles
{
  public static class ValueConvert
  {
    /// <summary>The value as text: with the format when it is formattable, empty when null.</summary>
    public static string FormatValue(object value, Type valueType, string format, CultureInfo ci, NumberFormatInfo nfi)
    {
      if (value == null || value == DBNull.Value)
        return "";
      if (valueType != null && valueType != value.GetType() && value is IConvertible)
        value = Convert.ChangeType(value, valueType, ci ?? CultureInfo.CurrentCulture);
      IFormattable formattable = value as IFormattable;
      if (formattable != null && !string.IsNullOrEmpty(format))
        return formattable.ToString(format, (IFormatProvider) nfi ?? ci);
      return Convert.ToString(value, ci ?? CultureInfo.CurrentCulture);
    }
  }
}

namespace Syncfusion.Windows.Forms.Grid
{
  public enum GridScrollbarMode { Disabled, Automatic, Enabled }
  public enum GridCellSizeKind { ActualSize, VisibleSize }

  [Flags]
  public enum GridSelectionFlags { None = 0, Row = 1, Column = 2, Table = 4, Cell = 8, Multiple = 16, Any = 31 }

  [Flags]
  public enum GridCellActivateAction { None = 0, ClickOnCell = 1, DblClickOnCell = 2, SingleClickOnCell = 4 }

  /// <summary>A block of cells; equal when the same cells are covered.</summary>
  public sealed class GridRangeInfo
  {
    private GridRangeInfo(int top, int left, int bottom, int right)
    {
      Top = top; Left = left; Bottom = bottom; Right = right;
    }

    public int Top { get; private set; }
    public int Left { get; private set; }
    public int Bottom { get; private set; }
    public int Right { get; private set; }

    public static GridRangeInfo Cell(int row, int col) { return new GridRangeInfo(row, col, row, col); }
    public static GridRangeInfo Col(int col) { return new GridRangeInfo(0, col, int.MaxValue, col); }
    public static GridRangeInfo Cells(int top, int left, int bottom, int right) { return new GridRangeInfo(top, left, bottom, right); }

    public bool Contains(int row, int col)
    {
      return row >= Top && row <= Bottom && col >= Left && col <= Right;
    }

    public override bool Equals(object obj)
    {
      GridRangeInfo other = obj as GridRangeInfo;
      return other != null && other.Top == Top && other.Left == Left && other.Bottom == Bottom && other.Right == Right;
    }

    public override int GetHashCode() { return Top ^ (Left << 8) ^ (Bottom << 16) ^ (Right << 24); }

    public static bool operator ==(GridRangeInfo a, GridRangeInfo b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
    public static bool operator !=(GridRangeInfo a, GridRangeInfo b) { return !(a == b); }
  }

  public class GridMargins
  {
    public GridMargins(int left, int top, int right, int bottom)
    {
      Left = left; Top = top; Right = right; Bottom = bottom;
    }

    public int Left { get; set; }
    public int Top { get; set; }
    public int Right { get; set; }
    public int Bottom { get; set; }

    public static Size RemoveMargins(Size size, GridMargins margins)
    {
      return new Size(Math.Max(size.Width - margins.Left - margins.Right, 0), Math.Max(size.Height - margins.Top - margins.Bottom, 0));
    }

    public static Rectangle RemoveMargins(Rectangle rect, GridMargins margins)
    {
      return new Rectangle(new Point(rect.Left + margins.Left, rect.Top + margins.Top), RemoveMargins(rect.Size, margins));
    }
  }

  public class GridMarginsInfo : GridMargins
  {
    public GridMarginsInfo() : base(1, 0, 1, 0) { }
    public GridMargins ToMargins() { return new GridMargins(Left, Top, Right, Bottom); }
  }

  public class GridCellLayout
  {
    public GridCellLayout(Rectangle clientRectangle) { ClientRectangle = clientRectangle; }
    public Rectangle ClientRectangle { get; private set; }
  }

  /// <summary>Base for custom properties kept in a style's or column's Tag.</summary>
  public class GridStyleInfoCustomProperties
  {
  }

  /// <summary>
  /// The style of one cell. A style got from the model at a cell reads and writes its value
  /// through the grid (the bound row for bound cells); other styles hold their own value.
  /// </summary>
  public class GridStyleInfo
  {
    internal GridModel model;
    internal int row = -1, col = -1;
    private object _cellValue;
    private Font _font;

    public object CellValue
    {
      get { object value; return row >= 0 && model.Owner.GetBoundValue(row, col, out value) ? value : _cellValue; }
      set { if (row < 0 || !model.Owner.SetBoundValue(row, col, value)) _cellValue = value; }
    }

    public string Text
    {
      get { return Convert.ToString(CellValue, CultureInfo ?? CultureInfo.CurrentCulture); }
      set { CellValue = value; }
    }

    public string FormattedText
    {
      get { return GetFormattedText(CellValue); }
      set { CellModel.ApplyFormattedText(this, value, 0); }
    }

    public string CellType { get; set; } = "Static";
    public object Tag { get; set; }
    public bool ReadOnly { get; set; }
    public bool ExclusiveChoiceList { get; set; }
    public bool WrapText { get; set; }
    public CultureInfo CultureInfo { get; set; }
    public Type CellValueType { get; set; }
    public string Format { get; set; } = "";
    public GridMarginsInfo TextMargins { get; private set; } = new GridMarginsInfo();
    public GridMarginsInfo ReadOnlyTextMargins { get { return TextMargins; } }

    public Font GdipFont
    {
      get { return _font ?? (model != null ? model.Owner.Font : Control.DefaultFont); }
      set { _font = value; }
    }

    public GridCellModelBase CellModel
    {
      get { return model == null ? null : model.CellModels[CellType]; }
    }

    public GridControlBase GetActiveGridView()
    {
      return model == null ? null : model.Owner;
    }

    public string GetFormattedText(object value)
    {
      return CellModel != null ? CellModel.GetFormattedText(this, value, 0) : Syncfusion.Styles.ValueConvert.FormatValue(value, CellValueType, Format, CultureInfo, null);
    }

    /// <summary>A copy that holds its own value.</summary>
    internal GridStyleInfo Copy()
    {
      GridStyleInfo copy = (GridStyleInfo) MemberwiseClone();
      copy._cellValue = CellValue;
      copy.row = copy.col = -1;
      copy.TextMargins = new GridMarginsInfo { Left = TextMargins.Left, Top = TextMargins.Top, Right = TextMargins.Right, Bottom = TextMargins.Bottom };
      return copy;
    }
  }

  public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);
  public delegate void GridPrepareViewStyleInfoEventHandler(object sender, GridPrepareViewStyleInfoEventArgs e);
  public delegate void GridCellTextEventHandler(object sender, GridCellTextEventArgs e);
  public delegate void GridCurrentCellMovingEventHandler(object sender, GridCurrentCellMovingEventArgs e);
  public delegate void GridCurrentCellMovedEventHandler(object sender, GridCurrentCellMovedEventArgs e);
  public delegate void GridCurrentCellMoveFailedEventHandler(object sender, GridCurrentCellMoveFailedEventArgs e);

  public class GridCellClickEventArgs : EventArgs
  {
    public GridCellClickEventArgs(int rowIndex, int colIndex, MouseEventArgs e)
    {
      RowIndex = rowIndex; ColIndex = colIndex; MouseEventArgs = e;
    }
    public int RowIndex { get; private set; }
    public int ColIndex { get; private set; }
    public MouseEventArgs MouseEventArgs { get; private set; }
  }

  public class GridPrepareViewStyleInfoEventArgs : EventArgs
  {
    public GridPrepareViewStyleInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style)
    {
      RowIndex = rowIndex; ColIndex = colIndex; Style = style;
    }
    public int RowIndex { get; private set; }
    public int ColIndex { get; private set; }
    public GridStyleInfo Style { get; private set; }
  }

  public class GridCellTextEventArgs : EventArgs
  {
    public GridCellTextEventArgs(string text, GridStyleInfo style, object value, int textInfo)
    {
      Text = text; Style = style; Value = value; TextInfo = textInfo;
    }
    public string Text { get; set; }
    public GridStyleInfo Style { get; private set; }
    public object Value { get; private set; }
    public int TextInfo { get; private set; }
    public bool Handled { get; set; }
  }

  public class GridCurrentCellMovingEventArgs : CancelEventArgs
  {
    public GridCurrentCellMovingEventArgs(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
    public int RowIndex { get; private set; }
    public int ColIndex { get; private set; }
  }

  public class GridCurrentCellMovedEventArgs : EventArgs
  {
    public GridCurrentCellMovedEventArgs(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
    public int RowIndex { get; private set; }
    public int ColIndex { get; private set; }
  }

  public class GridCurrentCellMoveFailedEventArgs : EventArgs
  {
    public GridCurrentCellMoveFailedEventArgs(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
    public int RowIndex { get; private set; }
    public int ColIndex { get; private set; }
  }
}
