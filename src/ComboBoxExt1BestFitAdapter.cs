/*
 * Connects ComboBoxExt1 controls to a best-fit (type-ahead find) mechanism described by
 * IBestFitAdapter. AddComboBox subscribes to the combo's key-press, find-item and style-change
 * events. When a BestFit handler is attached, key presses in DropDownList style and find requests
 * in DropDown style are forwarded as BestFitEventArgs, and a find result is copied back into the
 * combo. The row accessors expect a ComboBoxExt1 whose list control is a GridListControl, reading
 * header text from grid row 0 and data rows from index plus one. Autocomplete is switched to match
 * the drop-down style each time that style changes.
 */
using System;
using System.ComponentModel;
using Sage.Windows.Forms.AOF;
using Sage.Windows.Forms.SyncfusionExtensions;
using Syncfusion.Windows.Forms.Grid;

namespace Sage.Windows.Forms.CRE.Controls
{
  // CLASS responsible to registering for ComboBoxExt1 events related to Best Fit.
  [CLSCompliant(false)]
  public class ComboBoxExt1BestFitAdapter : IBestFitAdapter
  {
    #region Constructors
    public ComboBoxExt1BestFitAdapter()
    {
    }

    public ComboBoxExt1BestFitAdapter(ComboBoxExt1 comboBox)
    {
      AddComboBox(comboBox);
    }
    #endregion

    #region Methods

    /// <summary>
    /// Nothing guards against adding the same combo twice, so a repeated call makes every handler
    /// run twice per event.
    /// </summary>
    public void AddComboBox(ComboBoxExt1 comboBox)
    {
      if (comboBox == null)
        throw new ArgumentNullException(nameof(comboBox));

      comboBox.HandleFindItem += comboBox_HandleFindItem;
      comboBox.KeyPress +=comboBox_KeyPress;
      comboBox.DropDownStyleChanged += comboBox_DropDownStyleChanged;

      // Applies the autocomplete setting now because DropDownStyleChanged only fires on later
      // changes.
      SetComboAutoComplete(comboBox);
    }

    #endregion

    #region IBestFitAdapter Members

    public int GetRowCount(object o)
    {
      var comboBox = (ComboBoxExt1) o;
      // The accessors cast the list control to GridListControl, so a combo with any other list
      // control throws InvalidCastException here.
      var gridControl = (GridListControl) comboBox.ListControl;

      return gridControl.Grid.RowCount;
    }

    public int GetCurrentRowIndex(object o)
    {
      var comboBox = (ComboBoxExt1) o;
      var rowIndex = comboBox.ListControl.SelectedIndex;

      // if there is no selected row, set index to 0
      if (rowIndex < 0)
      {
        rowIndex = 0;
      }

      return rowIndex;
    }

    public void SetCurrentRowIndex(object o, int index)
    {
      var comboBox = (ComboBoxExt1) o;

      // The saved value is only refreshed while the popup is closed, so moving through the open
      // list does not overwrite it.
      comboBox.ListControl.SelectedIndex = index;

      comboBox.UpdateText(false);

      if (!comboBox.PopupContainer.IsShowing())
      {
        comboBox.SavedValue = comboBox.Text;
      }
    }

    public string GetRowValue(object o, int rowIndex)
    {
      var comboBox = (ComboBoxExt1) o;
      var gridControl = (GridListControl) comboBox.ListControl;
      // Grid row 0 holds the headers, so zero-based index 0 reads grid row 1 in the sort column.
      return gridControl.Grid[rowIndex + GridRowIndexOffset, GetSortColumn(comboBox)].Text;
    }

    public string GetSourceTableName(object o)
    {
      var comboBox = (ComboBoxExt1) o;
      var gridControl = (GridListControl) comboBox.ListControl;

      return gridControl.Name;
    }

    public string GetCurrentFieldName(object o)
    {
      var comboBox = (ComboBoxExt1) o;
      var gridControl = (GridListControl) comboBox.ListControl;

      // Returns the header text of the sort column, since row 0 is the header row.
      return gridControl.Grid[0, GetSortColumn(comboBox)].Text;
    }

    public event EventHandler<BestFitEventArgs> BestFit;

    private void comboBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
      var comboBox = (ComboBoxExt1)sender;

      if (comboBox.DropDownStyle == System.Windows.Forms.ComboBoxStyle.DropDownList && BestFit != null)
      {
        var args = new BestFitEventArgs(e);

        BestFit(sender, args);
      }
    }

    private void comboBox_HandleFindItem(object sender, FindItemEventArgs args)
    {
      var comboBox = (ComboBoxExt1)sender;

      if (comboBox.DropDownStyle == System.Windows.Forms.ComboBoxStyle.DropDown && BestFit != null)
      {
        var findArgs = new BestFitEventArgs(args.Prefix, args.IgnoreCase);

        BestFit(sender, findArgs);

        // A negative FindIndex from the handlers means no match, and the combo's prefix is then
        // left as typed.
        args.FindIndex = findArgs.FindIndex;

        // apply find string to combo
        if (args.FindIndex >= 0)
        {
          args.Prefix = findArgs.FindString;
        }

        // set Find Handled
        args.FindHandled = true;
      }
    }

    private void comboBox_DropDownStyleChanged(object sender, EventArgs e)
    {
      var comboBox = (ComboBoxExt1)sender;

      SetComboAutoComplete(comboBox);
    }
    #endregion

    #region Properties

    private int GridRowIndexOffset
    {
      get { return 1; }
    }
    #endregion

    #region Static Methods

    /// <summary>
    /// Scans header columns 1 to ColCount and returns the first column whose header Tag is a
    /// ListSortDirection. Failing that, it returns the last column before the scan ended whose
    /// header text equals DisplayMember, and otherwise column 1. Example: headers Code and Name,
    /// DisplayMember Name and no sort tag give column 2.
    /// </summary>
    private static int GetSortColumn(ComboBoxExt1 combo)
    {
      var gridControl = (GridListControl) combo.ListControl;
      var sortColumn = -1;
      var displayColumn = -1;

      for (var colIndex = 1; colIndex <= gridControl.Grid.ColCount; colIndex++)
      {
        if (gridControl.Grid[0, colIndex].Text == combo.ListControl.DisplayMember)
        {
          displayColumn = colIndex;
        }

        if (gridControl.Grid[0, colIndex].Tag is ListSortDirection)
        {
          sortColumn = colIndex;
          break;
        }
      }

      if (sortColumn == -1 && displayColumn == -1)
      {
        sortColumn = 1;
      }
      else if (sortColumn == -1 && displayColumn != -1)
      {
        sortColumn = displayColumn;
      }

      return sortColumn;
    }

    private static void SetComboAutoComplete(ComboBoxExt1 combo)
    {
      // must disable autocomplete when in DropDownList style since it is many times slower
      if (combo.DropDownStyle == System.Windows.Forms.ComboBoxStyle.DropDownList)
      {
        combo.AutoCompleteEnabled = false;
        return;
      }
      combo.AutoCompleteEnabled = true;
    }
    #endregion
  }
}
