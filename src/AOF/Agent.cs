using System.ComponentModel;

namespace Sage.AOF
{
  /// <summary>
  /// A component that does its work once activated on a working set.
  /// </summary>
  public class Agent : Component
  {
    protected WorkingSet workingSet;

    public string InstanceName { get; set; }

    public void Activate(WorkingSet ws)
    {
      workingSet = ws;
      OnActivate();
    }

    protected virtual void OnActivate()
    {
    }
  }
}
