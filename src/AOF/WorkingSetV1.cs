namespace Sage.AOF
{
  /// <summary>
  /// A working set whose values can be set.
  /// </summary>
  public class WorkingSetV1 : WorkingSet
  {
    public void SetValue(string name, object value)
    {
      values[name] = value;
    }
  }
}
