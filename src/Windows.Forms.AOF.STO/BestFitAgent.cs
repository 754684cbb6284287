using System;
using Sage.AOF;

namespace Sage.Windows.Forms.AOF.STO
{
  /// <summary>
  /// Picks the first row whose value starts with what was typed, through the best fit adapter
  /// named in the working set.
  /// </summary>
  public class BestFitAgent : Agent
  {
    private string _prefix = "";
    private object _prefixOwner;

    public string BestFitAdapterName { get; set; }

    protected override void OnActivate()
    {
      ((IBestFitAdapter) workingSet.GetValue(BestFitAdapterName)).BestFit += Adapter_BestFit;
    }

    private void Adapter_BestFit(object sender, BestFitEventArgs e)
    {
      IBestFitAdapter adapter = (IBestFitAdapter) workingSet.GetValue(BestFitAdapterName);
      if (e.KeyPressEventArgs == null)
      {
        e.FindIndex = FindRow(adapter, sender, e.Prefix, e.IgnoreCase);
        if (e.FindIndex >= 0)
          e.FindString = adapter.GetRowValue(sender, e.FindIndex);
        return;
      }

      char key = e.KeyPressEventArgs.KeyChar;
      if (char.IsControl(key))
        return;
      // Keys typed in a row build a prefix; a key that fits no row with the longer prefix starts
      // a new one.
      if (_prefixOwner != sender)
        _prefix = "";
      _prefixOwner = sender;
      _prefix += key;
      int index = FindRow(adapter, sender, _prefix, true);
      if (index < 0 && _prefix.Length > 1)
      {
        _prefix = key.ToString();
        index = FindRow(adapter, sender, _prefix, true);
      }
      if (index >= 0)
      {
        adapter.SetCurrentRowIndex(sender, index);
        e.KeyPressEventArgs.Handled = true;
      }
    }

    private static int FindRow(IBestFitAdapter adapter, object o, string prefix, bool ignoreCase)
    {
      StringComparison comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
      int count = adapter.GetRowCount(o);
      for (int row = 0; row < count; row++)
      {
        string value = adapter.GetRowValue(o, row);
        if (value != null && value.StartsWith(prefix, comparison))
          return row;
      }
      return -1;
    }
  }
}
