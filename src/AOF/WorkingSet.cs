using System.Collections;
using Sage.Messaging;

namespace Sage.AOF
{
  /// <summary>
  /// A named store of values shared by the agents and controls of one scope, with the scope's
  /// message board.
  /// </summary>
  public class WorkingSet
  {
    protected Hashtable values = new Hashtable();
    private readonly MessageBoard _messageBoard = new MessageBoard();

    public bool Contains(string name)
    {
      return values.ContainsKey(name);
    }

    /// <summary>
    /// Returns null when the working set holds no value of that name.
    /// </summary>
    public object GetValue(string name)
    {
      return values[name];
    }

    public IMessageBoard MessageBoard()
    {
      return _messageBoard;
    }
  }
}
