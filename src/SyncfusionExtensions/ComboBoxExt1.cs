using System;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Sage.Windows.Forms.SyncfusionExtensions
{
  /// <summary>
  /// A drop-down list combo that keeps a saved value, completes typed text through
  /// HandleFindItem, may be emptied when AllowNull, and lets Pasting change pasted text.
  /// </summary>
  public class ComboBoxExt1 : ComboBoxBase
  {
    public ComboBoxExt1()
    {
      // The committed text is saved: a pick from the list here, validated text in OnValidated.
      SelectionChangeCommitted += (s, e) => SavedValue = Text;
    }

    public string SavedValue { get; set; }
    public bool AllowNull { get; set; }
    public bool AutoCompleteEnabled { get; set; } = true;

    /// <summary>When set, a read-only combo shows the read-only back color.</summary>
    public bool UseColors { get; set; } = true;

    /// <summary>Raised while typing in DropDown style with autocomplete on.</summary>
    public event EventHandler<FindItemEventArgs> HandleFindItem;

    /// <summary>Raised before a paste inserts its text.</summary>
    public event PasteHandler Pasting;

    /// <summary>
    /// Selects the row whose text is the saved value. A saved value that is in no row stays as
    /// the text, unless onlyIfValid, which leaves the combo empty.
    /// </summary>
    public void RestoreSavedValue(bool onlyIfValid)
    {
      int index = FindItem(SavedValue);
      ListControl.SelectedIndex = index;
      Text = index >= 0 || !onlyIfValid ? SavedValue : "";
      UpdateText(false);
    }

    public bool IsCutEnabled()
    {
      return !ReadOnly && DropDownStyle == ComboBoxStyle.DropDown && TextBox.SelectionLength > 0;
    }

    public bool IsPasteEnabled()
    {
      return !ReadOnly && DropDownStyle == ComboBoxStyle.DropDown && Clipboard.ContainsText();
    }

    public void Cut()
    {
      TextBox.Cut();
    }

    public void Paste()
    {
      PasteEventArgs args = new PasteEventArgs(Clipboard.GetText());
      Pasting?.Invoke(this, args);
      TextBox.Paste(args.Text);
    }

    protected override bool OnPasteKey()
    {
      if (IsPasteEnabled())
        Paste();
      return true;
    }

    protected override void OnTextBoxKeyPress(KeyPressEventArgs e)
    {
      base.OnTextBoxKeyPress(e);
      if (e.Handled || char.IsControl(e.KeyChar) || DropDownStyle != ComboBoxStyle.DropDown || !AutoCompleteEnabled || HandleFindItem == null)
        return;
      string prefix = Text.Substring(0, TextBox.SelectionStart) + e.KeyChar;
      FindItemEventArgs args = new FindItemEventArgs(prefix, true);
      HandleFindItem(this, args);
      if (args.FindHandled && args.FindIndex >= 0)
      {
        // The found row is selected and its text completes the typed text; the completed part
        // stays selected so that the next key replaces it.
        ListControl.SelectedIndex = args.FindIndex;
        Text = args.Prefix;
        TextBox.Select(prefix.Length, Math.Max(Text.Length - prefix.Length, 0));
        e.Handled = true;
      }
    }

    protected override void OnTextChanged(EventArgs e)
    {
      if (AllowNull && Text.Length == 0 && ListControl != null)
        ListControl.SelectedIndex = -1;
      base.OnTextChanged(e);
    }

    protected override void OnValidated(EventArgs e)
    {
      SavedValue = Text;
      base.OnValidated(e);
    }

    protected override void OnReadOnlyChanged()
    {
      TextBox.BackColor = UseColors && ReadOnly ? SystemColors.Control : SystemColors.Window;
    }
  }
}
