// Stand-in for the application shell that hosts the library (not the real shell): its local
// message board is a real MessageBoard, on which the program can listen.
using Sage.Messaging;
using Sage.UI.AppShell;

namespace AppShellStandIn
{
  public class LocalAppShell : IAppShell
  {
    private readonly MessageBoard _board = new MessageBoard();

    public IMessageBoard LocalMessageBoard
    {
      get { return _board; }
    }
  }
}
