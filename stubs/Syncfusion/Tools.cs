// Stand-in for the grid and tools suite (not the real product): the drop-down combo.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools.Enums;

namespace Syncfusion.Windows.Forms.Tools
{
  public delegate void MouseClickCancelEventHandler(object sender, MouseClickCancelEventArgs args);

  /// <summary>A click in the open list, in screen coordinates; Cancel keeps the list open.</summary>
  public class MouseClickCancelEventArgs : CancelEventArgs
  {
    public MouseClickCancelEventArgs(Point mouseClickPoint) { MouseClickPoint = mouseClickPoint; }
    public Point MouseClickPoint { get; private set; }
  }

  /// <summary>
  /// A text box with a drop button that shows a popup control; F4 and Alt+Down toggle it.
  /// </summary>
  public class ComboDropDown : Control
  {
    private readonly EditBox _textBox;
    private readonly Control _button = new Control { TabStop = false };
    private readonly PopupControlContainer _popupContainer = new PopupControlContainer();
    private Control _popupControl;
    private int _dropDownWidth = -1;
    private bool _needLayout = true;

    public ComboDropDown()
    {
      _textBox = new EditBox(this) { BorderStyle = BorderStyle.None };
      _button.Paint += (s, e) => ControlPaint.DrawComboButton(e.Graphics, _button.ClientRectangle, ButtonState.Normal);
      _button.MouseDown += (s, e) => { DroppedDown = !DroppedDown; };
      Controls.Add(_textBox);
      Controls.Add(_button);
      _textBox.TextChanged += (s, e) => OnTextChanged(e);
      _popupContainer.CloseUp += (s, e) => OnCloseUp(e);
      BackColor = SystemColors.Window;
      Size = new Size(121, 21);
    }

    public event EventHandler DropDown;

    public TextBox TextBox { get { return _textBox; } }
    public PopupControlContainer PopupContainer { get { return _popupContainer; } }
    public Control PopupControl { get { return _popupControl; } set { _popupControl = value; } }
    public bool NeedLayout { get { return _needLayout; } }

    public override string Text
    {
      get { return _textBox.Text; }
      set { _textBox.Text = value; }
    }

    public override bool Focused
    {
      get { return base.Focused || _textBox.Focused; }
    }

    public int DropDownWidth
    {
      get { return _dropDownWidth < 0 ? Width : _dropDownWidth; }
      set { _dropDownWidth = value; }
    }

    public bool ReadOnly
    {
      get { return _textBox.ReadOnly; }
      set { _textBox.ReadOnly = value; OnReadOnlyChanged(); }
    }

    public bool DroppedDown
    {
      get { return _popupContainer.IsShowing(); }
      set
      {
        if (value == DroppedDown || _popupControl == null)
          return;
        if (value)
        {
          OnDropDown(EventArgs.Empty);
          _popupContainer.ShowPopup(this, _popupControl);
          // The popup window takes the focus when shown; the text box keeps the list's keys.
          _textBox.Focus();
        }
        else
          _popupContainer.HidePopup(PopupCloseType.Deactivated);
      }
    }

    /// <summary>Places the text box and the drop button in the client area.</summary>
    public new void Layout(Graphics g)
    {
      int buttonWidth = SystemInformation.VerticalScrollBarWidth;
      int textHeight = (int) Math.Ceiling(Font.GetHeight(g));
      _button.Bounds = new Rectangle(Width - buttonWidth - 1, 1, buttonWidth, Math.Max(Height - 2, 0));
      _textBox.Bounds = new Rectangle(3, Math.Max((Height - textHeight) / 2, 0), Math.Max(Width - buttonWidth - 6, 0), textHeight);
      _needLayout = false;
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
      base.OnLayout(levent);
      using (Bitmap bitmap = new Bitmap(1, 1))
      using (Graphics g = Graphics.FromImage(bitmap))
        Layout(g);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      _needLayout = true;
      base.OnSizeChanged(e);
    }

    protected override void OnFontChanged(EventArgs e)
    {
      _needLayout = true;
      base.OnFontChanged(e);
    }

    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus(e);
      _textBox.Focus();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
    }

    protected virtual void OnDropDown(EventArgs e)
    {
      DropDown?.Invoke(this, e);
    }

    protected virtual void OnCloseUp(PopupClosedEventArgs e)
    {
    }

    protected virtual void OnReadOnlyChanged()
    {
    }

    /// <summary>Called for a key typed into the text box that no KeyPress handler took.</summary>
    protected virtual void OnTextBoxKeyPress(KeyPressEventArgs e)
    {
    }

    /// <summary>Called for a key pressed while the list is open; true when it was used.</summary>
    protected virtual bool OnDroppedKey(Keys key)
    {
      return false;
    }

    /// <summary>Called for Ctrl+V in the text box; true when the paste was done.</summary>
    protected virtual bool OnPasteKey()
    {
      return false;
    }

    private class EditBox : TextBox
    {
      private readonly ComboDropDown _owner;

      public EditBox(ComboDropDown owner) { _owner = owner; }

      protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
      {
        if (keyData == (Keys.Control | Keys.V) && _owner.OnPasteKey())
          return true;
        return base.ProcessCmdKey(ref msg, keyData);
      }

      protected override bool IsInputKey(Keys keyData)
      {
        return _owner.DroppedDown && (keyData == Keys.Enter || keyData == Keys.Escape) || keyData == (Keys.Alt | Keys.Down) || base.IsInputKey(keyData);
      }

      protected override void OnKeyDown(KeyEventArgs e)
      {
        _owner.OnKeyDown(e);
        if (!e.Handled && (e.KeyCode == Keys.F4 && e.Modifiers == Keys.None || e.KeyCode == Keys.Down && e.Modifiers == Keys.Alt))
        {
          _owner.DroppedDown = !_owner.DroppedDown;
          e.Handled = true;
        }
        else if (!e.Handled && _owner.DroppedDown && _owner.OnDroppedKey(e.KeyCode))
          e.Handled = true;
        if (e.Handled)
          e.SuppressKeyPress = true;
        else
          base.OnKeyDown(e);
      }

      protected override void OnKeyPress(KeyPressEventArgs e)
      {
        _owner.OnKeyPress(e);
        if (!e.Handled)
          _owner.OnTextBoxKeyPress(e);
        base.OnKeyPress(e);
      }
    }
  }

  /// <summary>
  /// A combo whose popup is a list control: picking a row closes the list with Done and shows
  /// the row's text, Esc closes it with Cancel, Enter with Done, Up and Down move in it.
  /// </summary>
  public class ComboBoxBase : ComboDropDown
  {
    private ListControl _listControl;
    private ComboBoxStyle _dropDownStyle = ComboBoxStyle.DropDown;
    private int _indexAtDropDown = -1;

    public event EventHandler DropDownStyleChanged;
    public event EventHandler SelectionChangeCommitted;
    public event MouseClickCancelEventHandler DropDownCloseOnClick;

    public ListControl ListControl
    {
      get { return _listControl; }
      set
      {
        _listControl = value;
        value.Visible = false;
        HookMouseUp(value);
      }
    }

    public ComboBoxStyle DropDownStyle
    {
      get { return _dropDownStyle; }
      set
      {
        if (_dropDownStyle == value)
          return;
        _dropDownStyle = value;
        DropDownStyleChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public object SelectedValue
    {
      get { return _listControl == null || _listControl.SelectedIndex < 0 ? null : _listControl.SelectedValue; }
      set
      {
        if (value == null || value == DBNull.Value)
          _listControl.SelectedIndex = -1;
        else
          _listControl.SelectedValue = value;
        Text = _listControl.SelectedIndex >= 0 ? SelectedItemText : "";
      }
    }

    private IList Items
    {
      get { return _listControl == null ? null : _listControl.DataSource as IList; }
    }

    private string SelectedItemText
    {
      get { return _listControl.GetItemText(Items[_listControl.SelectedIndex]); }
    }

    /// <summary>The index of the item whose text is the given text, ignoring case; -1 if none.</summary>
    public int FindItem(string text)
    {
      IList items = Items;
      if (items != null)
        for (int i = 0; i < items.Count; i++)
          if (string.Compare(_listControl.GetItemText(items[i]), text, StringComparison.CurrentCultureIgnoreCase) == 0)
            return i;
      return -1;
    }

    /// <summary>Shows the selected item's text, selected when selectText.</summary>
    public void UpdateText(bool selectText)
    {
      if (_listControl != null && _listControl.SelectedIndex >= 0 && Items != null)
        Text = SelectedItemText;
      if (selectText)
        TextBox.SelectAll();
    }

    /// <summary>Text that is an item's text selects that item.</summary>
    protected override void OnTextChanged(EventArgs e)
    {
      int index = FindItem(Text);
      if (index >= 0 && index != _listControl.SelectedIndex)
        _listControl.SelectedIndex = index;
      base.OnTextChanged(e);
    }

    protected override void OnDropDown(EventArgs e)
    {
      _indexAtDropDown = _listControl.SelectedIndex;
      base.OnDropDown(e);
    }

    protected override void OnCloseUp(PopupClosedEventArgs e)
    {
      if (e.PopupCloseType == PopupCloseType.Cancel)
        _listControl.SelectedIndex = _indexAtDropDown;
      else if (e.PopupCloseType == PopupCloseType.Done || _listControl.SelectedIndex != _indexAtDropDown)
      {
        UpdateText(false);
        SelectionChangeCommitted?.Invoke(this, EventArgs.Empty);
      }
      TextBox.Focus();
    }

    protected override void OnTextBoxKeyPress(KeyPressEventArgs e)
    {
      // Only list rows can be chosen in DropDownList style: typed text is not taken.
      if (_dropDownStyle == ComboBoxStyle.DropDownList && e.KeyChar != '\b')
        e.Handled = true;
    }

    protected override bool OnDroppedKey(Keys key)
    {
      int count = Items == null ? 0 : Items.Count;
      switch (key)
      {
        case Keys.Escape:
          PopupContainer.HidePopup(PopupCloseType.Cancel);
          return true;
        case Keys.Enter:
          PopupContainer.HidePopup(PopupCloseType.Done);
          return true;
        case Keys.Down:
        case Keys.Up:
          int index = _listControl.SelectedIndex + (key == Keys.Down ? 1 : -1);
          if (index >= 0 && index < count)
            _listControl.SelectedIndex = index;
          return true;
      }
      return false;
    }

    private void HookMouseUp(Control control)
    {
      control.MouseUp += ListControl_MouseUp;
      foreach (Control child in control.Controls)
        HookMouseUp(child);
    }

    private void ListControl_MouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left || !DroppedDown)
        return;
      MouseClickCancelEventArgs args = new MouseClickCancelEventArgs(((Control) sender).PointToScreen(e.Location));
      DropDownCloseOnClick?.Invoke(this, args);
      if (!args.Cancel)
        PopupContainer.HidePopup(PopupCloseType.Done);
    }
  }
}
