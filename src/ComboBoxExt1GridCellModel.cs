/*
 * Defines a grid cell model for ComboBoxExt1 cells that creates ComboBoxExt1GridCellRenderer
 * instances and converts between stored values and displayed text through an IListDataProvider.
 * The provider is either set directly or fetched from the working set by key on each GetProvider
 * call, and the direct one wins. ApplyFormattedText maps typed text to a stored value only through
 * an exact provider match. GetFormattedText maps a stored value back to display text after first
 * letting QueryCellFormattedText handlers override it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Sage.AOF;
using Sage.Windows.Forms.AOF;
using Syncfusion.Styles;
using Syncfusion.Windows.Forms.Grid;

namespace Sage.Windows.Forms.CRE.Controls
{
  public class ComboBoxExt1GridCellModel : GridStaticCellModel
  {
    #region Constructors
    public ComboBoxExt1GridCellModel(GridModel grid, WorkingSet ws, string controlInitializerName)
      : base(grid)
    {
      _workingSet = ws;
      _controlInitializerName = controlInitializerName;
      AllowFloating = true;
      ButtonBarSize = new Size(SystemInformation.VerticalScrollBarWidth, 0);
    }

    public ComboBoxExt1GridCellModel(GridModel grid, WorkingSet ws, string controlInitializerName, string dataProviderKey)
      : base(grid)
    {
      _workingSet = ws;
      _controlInitializerName = controlInitializerName;
      _comboDataProviderName = dataProviderKey;
      AllowFloating = true;
      ButtonBarSize = new Size(SystemInformation.VerticalScrollBarWidth, 0);
    }

    public ComboBoxExt1GridCellModel(GridModel grid, WorkingSet ws, string controlInitializerName, IListDataProvider provider)
      : base(grid)
    {
      _workingSet = ws;
      _controlInitializerName = controlInitializerName;
      _provider = provider;
      AllowFloating = true;
      ButtonBarSize = new Size(SystemInformation.VerticalScrollBarWidth, 0);
    }
    #endregion

    public override GridCellRendererBase CreateRenderer(GridControlBase control)
    {
      // Every renderer shares this model's working set.
      return new ComboBoxExt1GridCellRenderer(control, this, _workingSet);
    }

    #region Methods
    public override bool ApplyFormattedText(GridStyleInfo style, string text, int textInfo)
    {
      if (style == null)
        throw new ArgumentNullException("style");

      if (text != null && text.Length > 0)
      {
        IListDataProvider provider = GetProvider();
        if (provider != null)
        {
          string value = text;
          // If Format throws, the unformatted text is used for the lookup instead.
          try
          {
            value = provider.Format(text); //necessary for Enumerations using Comparison codes
          }
          catch { }
          string searchValue;
          // With a provider present, text without an exact match returns false and leaves
          // CellValue unchanged. The base implementation is only reached for null or empty text or
          // when no provider is found.
          if (provider.FindExact(value, out searchValue))
          {
            style.CellValue = searchValue;
            return true;
          }
          return false;
        }

      }
      return base.ApplyFormattedText(style, text, textInfo); 
    }

    public override string GetFormattedText(GridStyleInfo style, object value, int textInfo)
    {
      // Raise QueryFormattedText events as others outside of this module will potentially require it
      GridCellTextEventArgs e = new GridCellTextEventArgs("", style, value, textInfo);
      Grid.RaiseQueryCellFormattedText(e);
      // A handler that sets Handled supplies the text and skips every lookup below.
      if (e.Handled)
        return e.Text;
 
      GridControlBase grid = style.GetActiveGridView();
      ComboBoxExt1GridCellRenderer renderer = grid.CellRenderers[style.CellType] as ComboBoxExt1GridCellRenderer;
      if (renderer != null)
      {
        // When display and value members name the same column, no row lookup is needed. The value
        // is formatted with the cell's type, format and culture, and the culture's number format
        // is used when a culture is set.
        if (renderer.DisplayMember == renderer.ValueMember)
        {
          System.Globalization.CultureInfo ci = style.CultureInfo;
          NumberFormatInfo nfi = ci != null ? ci.NumberFormat : null;
          return ValueConvert.FormatValue(value, style.CellValueType, style.Format, ci, nfi);
        }
        IListDataProvider provider = GetProvider();
        if (provider != null)
        {
          // The value is resolved to a provider row and that row's DisplayMember column is shown.
          // With no row, the value's own ToString is used, or an empty string for null.
          DataRow row = provider.GetRow(value);
          if (row != null)
          {
            return row[renderer.DisplayMember].ToString();
          }
        }
      }
      if (value != null)
        return value.ToString();
      else
        return "";
     }

     #endregion

    #region Properties
    public string DataProviderWorkingSetKey
    {
      get { return _comboDataProviderName; }
      set { _comboDataProviderName = value; }
    }

    public IListDataProvider DataProvider
    {
      get { return _provider; }
      set { _provider = value; }
    }

    public string ControlInitializerName
    {
      get { return _controlInitializerName; }
      set { _controlInitializerName = value; }
    }

    public IListDataProvider GetProvider()
    {
      IListDataProvider provider = DataProvider;
      if (provider == null && DataProviderWorkingSetKey != null && DataProviderWorkingSetKey.Length > 0)
      {
        // The lookup runs on every call, so replacing the working-set entry takes effect without
        // touching the model. An entry of another type makes this cast throw.
        provider = (IListDataProvider)_workingSet.GetValue(DataProviderWorkingSetKey);
      }
      return provider;
    }
    #endregion

    #region Variables
    private WorkingSet _workingSet;
    private IListDataProvider _provider;
    /// <summary>
    /// An empty key makes GetProvider skip the working set, which is the case for the constructors
    /// that take no key.
    /// </summary>
    private string _comboDataProviderName = string.Empty;
    private string _controlInitializerName =string.Empty;
    #endregion
  }
}
