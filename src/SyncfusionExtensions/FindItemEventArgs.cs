using System;

namespace Sage.Windows.Forms.SyncfusionExtensions
{
  /// <summary>
  /// Asks a handler to find the row that fits a typed prefix; the handler answers with
  /// FindIndex, the completed text in Prefix, and FindHandled.
  /// </summary>
  public class FindItemEventArgs : EventArgs
  {
    public FindItemEventArgs(string prefix, bool ignoreCase)
    {
      Prefix = prefix;
      IgnoreCase = ignoreCase;
    }

    public string Prefix { get; set; }
    public bool IgnoreCase { get; private set; }
    public int FindIndex { get; set; } = -1;
    public bool FindHandled { get; set; }
  }
}
