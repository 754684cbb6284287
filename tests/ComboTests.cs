/*
 * Tests a grid-list combo that an agent binds to a data provider. Each fact gets a prepared form
 * from Ui.Run and reads the combo's GridListControl. The facts then assert on the bound rows,
 * column sizing, header sorting, requery, validation, paste and typing. The helpers List, Column
 * and Center turn a combo into its grid list, a grid column into its cell texts and a cell into a
 * click point for Ui.Click.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Example;
using Sage.Windows.Forms.CRE.Controls;
using Sage.Windows.Forms.SyncfusionExtensions;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace Tests
{
  public class ComboTests
  {
    /// <summary>
    /// The cast throws InvalidCastException, failing the test, when the combo's list is not a
    /// GridListControl.
    /// </summary>
    private static GridListControl List(ComboBoxExt1 combo) { return (GridListControl) combo.ListControl; }

    private static string[] Column(GridListControl list, int col)
    {
      // Range(1, RowCount) starts at row 1, so header row 0 is left out: with RowCount 8 the rows
      // read are 1 to 8.
      return Enumerable.Range(1, list.Grid.RowCount).Select(row => list.Grid[row, col].Text).ToArray();
    }

    private static Point Center(GridControlBase grid, int row, int col)
    {
      Rectangle rect = grid.ViewLayout.RangeInfoToRectangle(GridRangeInfo.Cell(row, col), GridCellSizeKind.ActualSize);
      // Integer halves give the cell's middle: a rectangle at (10, 20) sized 100 by 31 gives (60,
      // 35).
      return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
    }

    [Fact]
    public void ActivateBindsTheProviderRowsSortedOnTheDisplayMember() => Ui.Run(form =>
    {
      GridListControl list = List(form.Combo);
      // Column 2 holds the display member, and the rows are expected in ascending order of it.
      Assert.Equal(new[] { "Central", "East", "Export", "North", "Northeast", "South", "Southwest", "West" }, Column(list, 2));
      Assert.Equal("Name", list.DisplayMember);
      Assert.Equal("Code", list.ValueMember);
      // The "Secret" column is bound but expected to be hidden.
      Assert.True(list.Grid.Cols.Hidden["Secret"]);
      Assert.Equal("Region name", list.Grid.GetViewStyleInfo(0, 2).Text);
    });

    [Fact]
    public void ValueMemberPropertyAndFirstVisibleColumnAreUsedAndNoProviderFails() => Ui.Run(form =>
    {
      ComboDropGridAgent agent = new ComboDropGridAgent { InstanceName = "second" };
      ComboBoxExt1 combo = new ComboBoxExt1();
      form.Controls.Add(combo);
      // An empty default display member is expected to make the list fall back to the first
      // visible column, "Code".
      form.Provider.DefaultDisplayMember = "";
      agent.SetDataProvider(combo, form.Provider);
      agent.SetValueMember(combo, "Manager");
      agent.Activate(form.WorkingSet);
      Assert.Equal("Code", List(combo).DisplayMember);
      Assert.Equal("Manager", List(combo).ValueMember);
      // Column 1 then holds the codes, sorted on them as the display member.
      Assert.Equal(new[] { "C", "E", "N", "NE", "S", "SW", "W", "X" }, Column(List(combo), 1));
      // A combo given no data provider is expected to make AttachComboBox throw.
      Assert.Throws<ArgumentNullException>(() => agent.AttachComboBox(new ComboBoxExt1()));
    });

    [Fact]
    public void OpeningTheListSizesColumnsHeaderAndHeight() => Ui.Run(form =>
    {
      GridListControl list = List(form.Combo);
      form.Combo.Width = 420;
      // The vertical scroll bar is expected to be off until the list is opened.
      Assert.Equal(GridScrollbarMode.Disabled, list.Grid.VScrollBehavior);
      form.Combo.DroppedDown = true;
      Ui.Pump();
      int widths = Enumerable.Range(1, list.Grid.ColCount).Sum(col => list.Grid.GetColWidth(col));
      // The visible columns are expected to share the combo's width less 4 pixels.
      Assert.Equal(form.Combo.Width - 4, widths);
      Assert.Equal(form.Combo.Width, form.Combo.DropDownWidth);
      Assert.True(list.Grid.RowHeights[0] >= list.Grid.DefaultRowHeight + 4);
      Point top = form.PointToScreen(form.Combo.Location);
      // The list is capped by the room below the combo but allowed at least 120: a work area
      // ending at 1040 with top.Y 900 and a combo 21 high leaves 119, so the cap is 120.
      Assert.True(list.Height <= Math.Max(Screen.FromPoint(top).WorkingArea.Bottom - top.Y - form.Combo.Height, 120));
      Assert.Equal(GridScrollbarMode.Automatic, list.Grid.VScrollBehavior);
    });

    [Fact]
    public void HeaderClicksSortAndToggleKeepingTheSelection() => Ui.Run(form =>
    {
      GridListControl list = List(form.Combo);
      form.Combo.DroppedDown = true;
      list.SelectedValue = "S";
      Ui.Click(list.Grid, Center(list.Grid, 0, 2));
      Assert.Equal("ColumnHeaderCell", list.Grid.GetViewStyleInfo(0, 2).CellType);
      // The first header click sorts ascending and marks that header with a sort cell type and a
      // direction Tag; other headers keep "Header".
      Assert.Equal(ListSortDirection.Ascending, list.Grid.GetViewStyleInfo(0, 2).Tag);
      Assert.Equal("Header", list.Grid.GetViewStyleInfo(0, 1).CellType);
      Ui.Click(list.Grid, Center(list.Grid, 0, 2));
      // A second click on the same header reverses the order, so "West" comes first.
      Assert.Equal("West", Column(list, 2)[0]);
      Assert.Equal(ListSortDirection.Descending, list.Grid.GetViewStyleInfo(0, 2).Tag);
      Ui.Click(list.Grid, Center(list.Grid, 0, 3));
      Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dee", "Eve", "Fay", "Gus", "Hal" }, Column(list, 3));
      // Sorting is expected to keep the selected value and leave the list open.
      Assert.Equal("S", list.SelectedValue);
      Assert.True(form.Combo.DroppedDown);
    });

    [Fact]
    public void RequeryRebindsResortsAndRestoresTheSavedValue() => Ui.Run(form =>
    {
      GridListControl list = List(form.Combo);
      form.Combo.DroppedDown = true;
      // Row 4 in name order is "North", and this click picks it.
      Ui.Click(list.Grid, Center(list.Grid, 4, 2));
      form.Provider.Requery();
      // After requery the rows include "R1" and no longer include "X", yet the picked value "N" is
      // kept.
      Assert.Equal(new[] { "C", "E", "N", "NE", "R1", "S", "SW", "W" }, Column(list, 1));
      Assert.Equal("North", form.Combo.Text);
      Assert.Equal("N", form.Combo.SelectedValue);

      form.Combo.SavedValue = "Export";
      form.Provider.Requery();
      // "Export" no longer matches a row, but the saved value is still restored as text by
      // default.
      Assert.Equal("Export", form.Combo.Text);
      form.Agent.SetRestoreOnlyIfValid(form.Combo, true);
      form.Provider.Requery();
      // With restore-only-if-valid set, a saved value matching no row leaves the text empty.
      Assert.Equal("", form.Combo.Text);
      Assert.False(form.Agent.IsRequeryingDataSource);
    });

    [Fact]
    public void ValidationGoesToTheProviderUnlessASuperTargetHasFocus() => Ui.Run(form =>
    {
      form.Combo.Text = "Nowhere";
      CancelEventArgs e = new CancelEventArgs();
      Ui.Raise(form.Combo, "OnValidating", e);
      // Text matching no row fails validation through the provider, which is called once.
      Assert.True(e.Cancel);
      Assert.Equal(1, form.Provider.ValidateCalls);

      form.Agent.SuperTargetControls = new[] { form.LaunchButton };
      form.Combo.Text = "";
      form.LaunchButton.Focus();
      Ui.Pump();
      form.Combo.Text = "Nowhere";
      // The count is taken after the focus change, so only the validation raised next is measured.
      int calls = form.Provider.ValidateCalls;
      e = new CancelEventArgs();
      Ui.Raise(form.Combo, "OnValidating", e);
      Assert.False(e.Cancel);
      // With a super target focused, validation is skipped: nothing is cancelled and the provider
      // is not called.
      Assert.Equal(calls, form.Provider.ValidateCalls);
    });

    [Fact]
    public void PasteRunsTheTextThroughFormat() => Ui.Run(form =>
    {
      Clipboard.SetText("  North  ");
      form.Combo.Paste();
      // Pasted text is run through the format, which trims the surrounding spaces here.
      Assert.Equal("North", form.Combo.Text);
      form.Combo.Text = "";
      Clipboard.SetText("   ");
      form.Combo.Paste();
      // Text that is only spaces is expected to be pasted as it stands.
      Assert.Equal("   ", form.Combo.Text);
    });

    [Fact]
    public void TypingInDropDownListStylePicksTheBestFitRow() => Ui.Run(form =>
    {
      form.Combo.DropDownStyle = ComboBoxStyle.DropDownList;
      // DropDownList style is expected to turn auto-complete off.
      Assert.False(form.Combo.AutoCompleteEnabled);
      Ui.Type(form.Combo.TextBox, 'n');
      Assert.Equal("North", form.Combo.Text);
      Ui.Type(form.Combo.TextBox, 'o');
      Ui.Type(form.Combo.TextBox, 'r');
      Ui.Type(form.Combo.TextBox, 't');
      Ui.Type(form.Combo.TextBox, 'h');
      Ui.Type(form.Combo.TextBox, 'e');
      // The typed prefix "northe" is expected to select the row whose value is "NE".
      Assert.Equal("NE", form.Combo.SelectedValue);
      Ui.Type(form.Combo.TextBox, 'w');
      Assert.Equal("West", form.Combo.Text);
      // The test expects a key that continues no row's name to pick the row that best fits it, and
      // the saved value to follow the text.
      Assert.Equal("West", form.Combo.SavedValue);
    });

    [Fact]
    public void TypingInDropDownStyleCompletesTheText() => Ui.Run(form =>
    {
      FindItemEventArgs last = null;
      form.Combo.HandleFindItem += (s, e) => last = e;
      Assert.True(form.Combo.AutoCompleteEnabled);
      Ui.Type(form.Combo.TextBox, 's');
      Assert.Equal("South", form.Combo.Text);
      Assert.Equal(1, form.Combo.TextBox.SelectionStart);
      // Auto-complete fills in "South" and selects the added part: the caret is after the typed
      // "s" and the remaining 4 letters are selected.
      Assert.Equal(4, form.Combo.TextBox.SelectionLength);
      Assert.Equal("S", form.Combo.SelectedValue);

      form.Combo.Text = "";
      Ui.Type(form.Combo.TextBox, 'q');
      // A prefix that matches no row is reported through HandleFindItem as index -1, marked
      // handled, with the typed prefix.
      Assert.Equal(-1, last.FindIndex);
      Assert.True(last.FindHandled);
      Assert.Equal("q", last.Prefix);
    });

    [Fact]
    public void AClickOffTheRowsKeepsTheListOpenAndARowIsPicked() => Ui.Run(form =>
    {
      GridListControl list = List(form.Combo);
      form.Combo.SelectedValue = "S";
      // Controls[1] is the drop button, the second control the combo adds, and a mouse press on it
      // opens the list.
      Ui.Raise(form.Combo.Controls[1], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
      Ui.Pump();
      Assert.True(form.Combo.DroppedDown);
      Assert.Equal("S", list.SelectedValue);
      Ui.Click(list.Grid, Center(list.Grid, 0, 1));
      // A click on a header cell is expected to leave the list open.
      Assert.True(form.Combo.DroppedDown);
      Ui.Click(list.Grid, Center(list.Grid, 2, 2));
      Assert.False(form.Combo.DroppedDown);
      Assert.Equal(list.GetItemText(list.SelectedItem), form.Combo.Text);
      // A click on row 2 closes the list and shows that row's display text in the combo.
      Assert.Equal(list.Grid[2, 2].Text, form.Combo.Text);
    });
  }
}
