using System;

namespace Sage.Windows.Forms.AOF
{
  /// <summary>
  /// Lets a best fit agent read and move the rows of a list control.
  /// </summary>
  public interface IBestFitAdapter
  {
    int GetRowCount(object o);
    int GetCurrentRowIndex(object o);
    void SetCurrentRowIndex(object o, int index);
    string GetRowValue(object o, int rowIndex);
    string GetSourceTableName(object o);
    string GetCurrentFieldName(object o);

    event EventHandler<BestFitEventArgs> BestFit;
  }
}
