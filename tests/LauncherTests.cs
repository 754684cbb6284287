/*
 * Checks that CheckListTaskLauncher posts an EXECUTE_TASK message with a DesktopWebLink on the
 * shell's local board. It also checks how the working set's CheckListFileOrigin value shapes the
 * link's URL.
 */
using System;
using System.Collections.Generic;
using AppShellStandIn;
using Sage.AOF;
using Sage.Windows.Forms.CRE.Controls;
using Xunit;

namespace Tests
{
  public class LauncherTests
  {
    [Fact]
    public void LaunchPagePostsTheDesktopWebLinkOnTheShellBoard()
    {
      LocalAppShell shell = new LocalAppShell();
      List<string> messages = new List<string>();
      shell.LocalMessageBoard.MessagePosted += (xml, sender) => messages.Add(xml);
      WorkingSetV1 ws = new WorkingSetV1();
      CheckListTaskLauncher launcher = new CheckListTaskLauncher(shell) { ObjectReference = ws };

      // Before the origin is set, URL equals the page; afterwards, the origin and the page are
      // joined with a slash. An empty page posts nothing, and a launcher with no ObjectReference
      // uses the bare page.
      launcher.LaunchPage("a.htm", "A");
      ws.SetValue("CheckListFileOrigin", "http://localhost/lists");
      launcher.LaunchPage("b.htm", "B");
      launcher.LaunchPage("", "empty");
      new CheckListTaskLauncher(shell).LaunchPage("c.htm", "C");

      Assert.Equal(new[]
      {
        "<Message Type=\"EXECUTE_TASK\"><DesktopWebLink Page=\"a.htm\" URL=\"a.htm\" Title=\"A\" /></Message>",
        "<Message Type=\"EXECUTE_TASK\"><DesktopWebLink Page=\"b.htm\" URL=\"http://localhost/lists/b.htm\" Title=\"B\" /></Message>",
        "<Message Type=\"EXECUTE_TASK\"><DesktopWebLink Page=\"c.htm\" URL=\"c.htm\" Title=\"C\" /></Message>"
      }, messages);
      // A null page throws, unlike the empty page, which is skipped.
      Assert.Throws<ArgumentNullException>(() => launcher.LaunchPage(null, "null"));
    }

    [Fact]
    public void WithoutAShellThePageGoesToHelp()
    {
      WorkingSetV1 ws = new WorkingSetV1();
      ws.SetValue("CheckListFileOrigin", "http://localhost/lists");
      CheckListTaskLauncher launcher = new CheckListTaskLauncher { ObjectReference = ws };
      // Without a shell the launch must not throw; assigning an object that is not a working set
      // leaves ObjectReference null.
      launcher.LaunchPage("c.htm", "C");
      launcher.ObjectReference = "not a working set";
      Assert.Null(launcher.ObjectReference);
    }
  }
}
