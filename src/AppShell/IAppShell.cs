using Sage.Messaging;

namespace Sage.UI.AppShell
{
  /// <summary>
  /// The application shell that hosts the library; the program hands it in.
  /// </summary>
  public interface IAppShell
  {
    IMessageBoard LocalMessageBoard { get; }
  }
}
