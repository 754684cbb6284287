using System;

namespace Sage.Windows.Forms.SyncfusionExtensions
{
  public delegate void PasteHandler(object sender, PasteEventArgs args);

  /// <summary>
  /// The text about to be pasted; a handler may change it.
  /// </summary>
  public class PasteEventArgs : EventArgs
  {
    public PasteEventArgs(string text)
    {
      Text = text;
    }

    public string Text { get; set; }
  }
}
