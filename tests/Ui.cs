/*
 * Gives every test one long-lived STA thread that owns all forms. Run queues a body onto that
 * thread, shows a fresh MainForm at the top-left, blocks until the body and cleanup finish, and
 * rethrows any failure. Raise, Click and Type deliver input by calling protected On... methods
 * through reflection, while Focus and HoldKeys use the X server through the X11 and XTest
 * libraries to produce real events. Pump keeps the message loop turning between steps.
 * Parallelization is off, so with Run blocking, one body is queued at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>Runs each test's body on one long-lived UI thread, with the example's form shown.</summary>
  public static class Ui
  {
    /// <summary>
    /// The work queue: test threads add to it, and the single consumer below takes items in order.
    /// </summary>
    private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Ui()
    {
      // A background thread does not keep the test process alive; STA is needed by Windows Forms
      // and the clipboard.
      Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
    }

    public static void Run(Action<MainForm> test)
    {
      Exception failure = null;
      using (ManualResetEventSlim done = new ManualResetEventSlim())
      {
        work.Add(() =>
        {
          // Manual placement at (0, 0) gives each test the same screen coordinates.
          MainForm form = new MainForm { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
          try
          {
            form.Show();
            Pump();
            Focus(form);
            test(form);
          }
          catch (Exception ex) { failure = ex; }
          finally { form.Close(); form.Dispose(); Pump(); done.Set(); }
        });
        // The finally block sets done, so the test thread also waits for the form to close and be
        // disposed.
        done.Wait();
      }
      // Rethrown on the test thread with the original kept as InnerException, so the test runner
      // reports it.
      if (failure != null)
        throw new Exception(failure.Message, failure);
    }

    [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);
    [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
    [DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);
    [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
    [DllImport("libXtst.so.6")] private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, UIntPtr delay);

    /// <summary>Gives the form the X input focus, as a window manager would on a click.</summary>
    private static void Focus(Form form)
    {
      IntPtr display = XOpenDisplay(IntPtr.Zero);
      XSetInputFocus(display, form.Handle, 1, IntPtr.Zero);
      XCloseDisplay(display);
      Pump();
    }

    /// <summary>Presses keys (X keysyms) through the X server and holds them a moment, as a person does.</summary>
    public static void HoldKeys(params uint[] keysyms)
    {
      IntPtr display = XOpenDisplay(IntPtr.Zero);
      // Keysyms are mapped to keycodes for the current keyboard, pressed in order, flushed and
      // held for 500 ms. They are released in reverse, so a modifier such as Control stays down
      // around the key it modifies.
      byte[] codes = Array.ConvertAll(keysyms, keysym => XKeysymToKeycode(display, (UIntPtr) keysym));
      foreach (byte code in codes)
        XTestFakeKeyEvent(display, code, true, UIntPtr.Zero);
      XFlush(display);
      Pump(500);
      for (int i = codes.Length - 1; i >= 0; i--)
        XTestFakeKeyEvent(display, codes[i], false, UIntPtr.Zero);
      XCloseDisplay(display);
      Pump();
    }

    public static void Pump(int milliseconds = 100)
    {
      DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
      // DoEvents runs at least once even for 0 ms, with a 10 ms sleep between passes.
      do { Application.DoEvents(); Thread.Sleep(10); } while (DateTime.Now < end);
    }

    /// <summary>Calls a protected On... method, as a mouse or key would.</summary>
    public static void Raise(Control control, string method, EventArgs e)
    {
      MethodInfo info = null;
      // Walks up from the runtime type, asking each class only for methods it declares itself; if
      // no class declares the name, type becomes null and the next lookup throws.
      for (Type type = control.GetType(); info == null; type = type.BaseType)
        info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
      info.Invoke(control, new object[] { e });
    }

    public static void Click(Control control, Point point)
    {
      // Press and release are raised at one point in control-relative coordinates, with a click
      // count of 1.
      MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
      Raise(control, "OnMouseDown", e);
      Raise(control, "OnMouseUp", e);
      Pump(50);
    }

    public static void Type(Control control, char key)
    {
      // Only the key press is raised, with no key down or key up.
      Raise(control, "OnKeyPress", new KeyPressEventArgs(key));
      Pump(50);
    }
  }
}
