/*
 * Drives the example form's data-bound grid through the Ui helpers and checks two things: the text
 * the ComboBoxExt1 cells in column 2 show, and the codes that end up in the Offices table. The
 * helpers at the top find the renderer and the combo, click a cell's drop-down button, raise keys
 * and pick a list value. Most tests chain them: start an edit, change the value, move the current
 * cell so the edit commits, then read the bound row. Grid row r maps to Offices row r-1, so grid
 * row 2 is Rows[1].
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Example;
using Sage.AOF;
using Sage.Windows.Forms.CRE.Controls;
using Sage.Windows.Forms.SyncfusionExtensions;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace Tests
{
  public class GridCellTests
  {
    /// <summary>
    /// Looks the renderer up under the name its cell type is registered with; the cast throws if
    /// another renderer type is stored there.
    /// </summary>
    private static ComboBoxExt1GridCellRenderer Renderer(MainForm form)
    {
      return (ComboBoxExt1GridCellRenderer) form.Grid.CellRenderers["ComboBoxExt1"];
    }

    /// <summary>
    /// Returns the first ComboBoxExt1 among the grid's child controls, or null when the grid holds
    /// none.
    /// </summary>
    private static ComboBoxExt1 Combo(MainForm form)
    {
      foreach (Control control in form.Grid.Controls)
        if (control is ComboBoxExt1)
          return (ComboBoxExt1) control;
      return null;
    }

    private static void ClickButton(MainForm form, int row)
    {
      // Clicks 6 pixels in from the right edge of the column-2 cell, at mid height, to hit the
      // drop-down button; a cell with Right 200, Top 40 and Height 20 is clicked at (194, 50).
      Rectangle rect = form.Grid.ViewLayout.RangeInfoToRectangle(GridRangeInfo.Cell(row, 2), GridCellSizeKind.ActualSize);
      Ui.Click(form.Grid, new Point(rect.Right - 6, rect.Top + rect.Height / 2));
    }

    private static void Key(MainForm form, Keys key)
    {
      // Calls the grid's protected OnKeyDown directly rather than through the window system, then
      // pumps 50 ms so the grid can react.
      Ui.Raise(form.Grid, "OnKeyDown", new KeyEventArgs(key));
      Ui.Pump(50);
    }

    private static void Pick(MainForm form, string code)
    {
      // Selects by code, not by display text, then closes the popup with the Done close type and
      // pumps so the close is handled.
      ComboBoxExt1 combo = Combo(form);
      ((GridListControl) combo.ListControl).SelectedValue = code;
      combo.PopupContainer.HidePopup(Syncfusion.Windows.Forms.Tools.Enums.PopupCloseType.Done);
      Ui.Pump(50);
    }

    [Fact]
    public void CellsShowTheDisplayMemberAndTextBecomesTheValue() => Ui.Run(form =>
    {
      GridModel model = form.Grid.Model;
      // Cells show the display text for the stored code, and grid row 4 shows an empty string.
      Assert.Equal("East", model[1, 2].FormattedText);
      Assert.Equal("", model[4, 2].FormattedText);
      // Text is trimmed and matched without regard to case, so " north " stores N; "Nowhere"
      // matches nothing and leaves N in place.
      model[1, 2].FormattedText = " north ";
      Assert.Equal("N", form.Offices.Rows[0]["Region"]);
      model[1, 2].FormattedText = "Nowhere";
      Assert.Equal("N", form.Offices.Rows[0]["Region"]);

      // A model built with its own instance name and a provider named by string converts "west" to
      // W on a bare style, with no grid cell involved.
      ComboBoxExt1GridCellModel byKey = new ComboBoxExt1GridCellModel(model, form.WorkingSet, "byKey", "RegionProvider");
      GridStyleInfo style = new GridStyleInfo();
      Assert.True(byKey.ApplyFormattedText(style, "west", 0));
      Assert.Equal("W", style.CellValue);

      // A handled QueryCellFormattedText handler takes precedence over the display lookup.
      model.QueryCellFormattedText += (s, e) => { e.Text = "custom"; e.Handled = true; };
      Assert.Equal("custom", model[1, 2].FormattedText);
    });

    [Fact]
    public void AClickOnTheButtonEditsAndAPickedValueIsSaved() => Ui.Run(form =>
    {
      ClickButton(form, 2);
      Assert.True(form.Grid.CurrentCell.IsEditing);
      Assert.True(Combo(form).DroppedDown);
      Pick(form, "X");
      // MoveTo returning true means the commit was not refused; the new code X is then displayed
      // as Export.
      Assert.True(form.Grid.CurrentCell.MoveTo(1, 1));
      Assert.Equal("X", form.Offices.Rows[1]["Region"]);
      Assert.Equal("Export", form.Grid.Model[2, 2].FormattedText);
    });

    [Fact]
    public void EscapeRejectsAndF2TogglesTheEdit() => Ui.Run(form =>
    {
      ClickButton(form, 3);
      Pick(form, "N");
      Assert.True(form.Grid.CurrentCell.IsModified);
      // The escape character typed into the combo's text box rejects the pending pick, so the text
      // returns to South and the row keeps S.
      Ui.Type(Combo(form).TextBox, (char) 27);
      Assert.Equal("South", Combo(form).Text);
      Assert.True(form.Grid.CurrentCell.MoveTo(1, 1));
      Assert.Equal("S", form.Offices.Rows[2]["Region"]);

      // F2 starts an edit on an idle cell and ends it on one being edited.
      form.Grid.CurrentCell.MoveTo(1, 2);
      Key(form, Keys.F2);
      Assert.True(form.Grid.CurrentCell.IsEditing);
      Key(form, Keys.F2);
      Assert.False(form.Grid.CurrentCell.IsEditing);

      form.Grid.Focus();
      // Alt+Down is sent as real keys through the X server; it starts the edit and opens the list.
      Ui.HoldKeys(0xffe9 /* Alt_L */, 0xff54 /* Down */);
      Assert.True(form.Grid.CurrentCell.IsEditing);
      Assert.True(Combo(form).DroppedDown);
    });

    [Fact]
    public void DeleteClearsTheCellOnlyWhenTheColumnAllowsNull() => Ui.Run(form =>
    {
      form.Grid.CurrentCell.MoveTo(1, 2);
      Key(form, Keys.F2);
      Key(form, Keys.F2);
      Key(form, Keys.Delete);
      // With the column's default properties, Delete stores DBNull once the cell is left.
      Assert.True(form.Grid.CurrentCell.MoveTo(2, 2));
      Assert.Equal(DBNull.Value, form.Offices.Rows[0]["Region"]);

      // Properties built with false on the bound column stop Delete from clearing the cell, so
      // grid row 2 keeps W.
      form.Grid.GridBoundColumns[1].Tag = new ComboBoxExt1CustomProperties(false);
      Key(form, Keys.F2);
      Key(form, Keys.F2);
      Key(form, Keys.Delete);
      Assert.True(form.Grid.CurrentCell.MoveTo(1, 1));
      Assert.Equal("W", form.Offices.Rows[1]["Region"]);
    });

    [Fact]
    public void DropDownListRejectsTextNotInTheList() => Ui.Run(form =>
    {
      // An exclusive choice list makes the combo a DropDownList; text outside the list marks the
      // cell modified, but MoveTo is refused and the edit stays open.
      form.Grid.Model[3, 2].ExclusiveChoiceList = true;
      ClickButton(form, 3);
      Combo(form).DroppedDown = false;
      Assert.Equal(ComboBoxStyle.DropDownList, Combo(form).DropDownStyle);
      Combo(form).Focus();
      Combo(form).Text = "Nowhere";
      Assert.True(form.Grid.CurrentCell.IsModified);
      Assert.False(form.Grid.CurrentCell.MoveTo(1, 1));
      Assert.True(form.Grid.CurrentCell.IsEditing);
    });

    [Fact]
    public void AClickOutsideEndsTheEditAndPasteGoesToTheCombo() => Ui.Run(form =>
    {
      ClickButton(form, 4);
      Combo(form).DroppedDown = false;
      Clipboard.SetText(" West ");
      // Pasting through the renderer trims " West " and matches it to West in the combo.
      Assert.True(Renderer(form).Paste());
      Assert.Equal("West", Combo(form).Text);
      // A message built for the launch button's handle and fed to the renderer's filter acts as a
      // click outside, ending the edit and committing W.
      Message click = Message.Create(form.LaunchButton.Handle, 0x201, IntPtr.Zero, IntPtr.Zero);
      Renderer(form).PreFilterMessage(ref click);
      Assert.False(form.Grid.CurrentCell.IsEditing);
      Assert.Equal("W", form.Offices.Rows[3]["Region"]);
    });

    [Fact]
    public void TheRendererSendsControlInitialize()
    {
      // Runs without the form: once the model is registered, the renderer can be looked up, and by
      // then one ControlInitialize message has been posted carrying the instance name, source
      // table and mapping column.
      WorkingSetV1 ws = new WorkingSetV1();
      string message = null;
      ws.MessageBoard().MessagePosted += (xml, sender) => message = xml;
      GridDataBoundGrid grid = new GridDataBoundGrid();
      grid.Model.CellModels.Add("ComboBoxExt1", new ComboBoxExt1GridCellModel(grid.Model, ws, "init", new RegionProvider()));
      Assert.NotNull(grid.CellRenderers["ComboBoxExt1"]);
      Assert.Equal("<Message Type=\"ControlInitialize\"><InitializeParameters InstanceName='init' SourceTableName='Regions' MappingName='Code' /></Message>", message);
    }

    [Fact]
    public void ALetterTypedOnTheCellBeginsTheEditWithIt() => Ui.Run(form =>
    {
      form.Grid.CurrentCell.MoveTo(1, 2);
      form.Grid.Focus();
      Ui.Pump();
      // A typed letter on an idle cell starts the edit and completes to the first matching entry,
      // so w gives West.
      Ui.Raise(form.Grid, "OnKeyPress", new KeyPressEventArgs('w'));
      Ui.Pump(500);
      Assert.True(form.Grid.CurrentCell.IsEditing);
      Assert.Equal("West", Combo(form).Text);

      Assert.True(form.Grid.CurrentCell.MoveTo(2, 2));
      form.Grid.Focus();
      Ui.Pump();
      Ui.HoldKeys('e');
      Assert.True(form.Grid.CurrentCell.IsEditing);
      Assert.Equal("East", Combo(form).Text);

      Assert.True(form.Grid.CurrentCell.MoveTo(3, 2));
      form.Grid.Focus();
      // A character outside ASCII also starts the edit; only the start of editing is checked.
      Ui.Raise(form.Grid, "OnKeyPress", new KeyPressEventArgs('\u0416'));
      Assert.True(form.Grid.CurrentCell.IsEditing);
    });

    [Fact]
    public void CtrlVOnACellNotBeingEditedSavesTheText() => Ui.Run(form =>
    {
      form.Grid.CurrentCell.MoveTo(1, 2);
      form.Grid.Focus();
      Clipboard.SetText(" west ");
      // Ctrl+V on a cell that is not being edited stores the matched code in the row with no move
      // needed to commit.
      Ui.HoldKeys(0xffe3 /* Control_L */, 'v');
      Assert.Equal("W", form.Offices.Rows[0]["Region"]);
    });
  }
}
