// Stand-in for the grid and tools suite (not the real product): popups and message filters.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools.Enums;

namespace Syncfusion.Windows.Forms.Tools.Enums
{
  public enum PopupCloseType { Done, Cancel, Deactivated }
}

namespace Syncfusion.Windows.Forms
{
  public delegate void PopupClosedEventHandler(object sender, PopupClosedEventArgs e);

  public class PopupClosedEventArgs : EventArgs
  {
    public PopupClosedEventArgs(PopupCloseType popupCloseType) { PopupCloseType = popupCloseType; }
    public PopupCloseType PopupCloseType { get; private set; }
  }

  /// <summary>Adds a message filter to the application once, and removes it.</summary>
  public static class MessageFilterEntryHelper
  {
    private static readonly List<IMessageFilter> filters = new List<IMessageFilter>();

    public static void AddMessageFilter(IMessageFilter filter, bool allowDuplicate)
    {
      if (!allowDuplicate && filters.Contains(filter))
        return;
      filters.Add(filter);
      Application.AddMessageFilter(filter);
    }

    public static void RemoveMessageFilter(IMessageFilter filter)
    {
      while (filters.Remove(filter))
        Application.RemoveMessageFilter(filter);
    }
  }
}

namespace Syncfusion.Windows.Forms.Tools
{
  /// <summary>
  /// A borderless window that shows a popup control under its owner; a mouse press outside
  /// the popup and the owner closes it as Deactivated.
  /// </summary>
  public class PopupControlContainer : Form, IMessageFilter
  {
    private Control _owner;

    public PopupControlContainer()
    {
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
    }

    public event PopupClosedEventHandler CloseUp;

    protected override bool ShowWithoutActivation
    {
      get { return true; }
    }

    public bool IsShowing()
    {
      return Visible;
    }

    public void ShowPopup(Control owner, Control content)
    {
      _owner = owner;
      content.Parent = this;
      content.Location = Point.Empty;
      content.Visible = true;
      ClientSize = content.Size;
      Location = owner.PointToScreen(new Point(0, owner.Height));
      Owner = owner.FindForm();
      Show();
      MessageFilterEntryHelper.AddMessageFilter(this, false);
    }

    public void HidePopup(PopupCloseType closeType)
    {
      if (!Visible)
        return;
      MessageFilterEntryHelper.RemoveMessageFilter(this);
      Hide();
      foreach (Control c in Controls)
        c.Visible = false;
      CloseUp?.Invoke(this, new PopupClosedEventArgs(closeType));
    }

    public bool PreFilterMessage(ref Message m)
    {
      // Mouse presses (left, right, middle, in client or non-client areas).
      if (m.Msg == 0x201 || m.Msg == 0x204 || m.Msg == 0x207 || m.Msg == 0xA1 || m.Msg == 0xA4 || m.Msg == 0xA7)
      {
        Control target = Control.FromHandle(m.HWnd);
        if (target != null && target != this && !Contains(target) && target != _owner && !_owner.Contains(target))
          HidePopup(PopupCloseType.Deactivated);
      }
      return false;
    }
  }
}
