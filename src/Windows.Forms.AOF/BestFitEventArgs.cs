using System;
using System.Windows.Forms;

namespace Sage.Windows.Forms.AOF
{
  /// <summary>
  /// A best fit request: a typed key, or a prefix to find. A find answers with FindIndex (-1 when
  /// nothing fits) and FindString.
  /// </summary>
  public class BestFitEventArgs : EventArgs
  {
    public BestFitEventArgs(KeyPressEventArgs keyPressEventArgs)
    {
      KeyPressEventArgs = keyPressEventArgs;
    }

    public BestFitEventArgs(string prefix, bool ignoreCase)
    {
      Prefix = prefix;
      IgnoreCase = ignoreCase;
    }

    public KeyPressEventArgs KeyPressEventArgs { get; private set; }
    public string Prefix { get; private set; }
    public bool IgnoreCase { get; private set; }
    public int FindIndex { get; set; } = -1;
    public string FindString { get; set; }
  }
}
