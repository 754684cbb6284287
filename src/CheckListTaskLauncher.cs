using System;
using System.Globalization;
using System.Windows.Forms;
using Sage.AOF;
using Sage.HubService;
using Sage.Messaging;
using Sage.UI.AppShell;
using Sage.Windows.Forms.CRE.Controls.Properties;

namespace Sage.Windows.Forms.CRE.Controls
{
  /// <summary>
  /// Bridges a task checklist to page display. It goes through the app shell's message board when a
  /// shell was supplied, and otherwise through Windows Help.
  /// </summary>
  public class CheckListTaskLauncher : IDisposable, ICheckListTask
  {
    #region Constructor

    public CheckListTaskLauncher()
    {
    }

#pragma warning disable 3002
    // CLS compliant, but prevents whole asm from being CLS compliant
    [CLSCompliant(false)]
    public CheckListTaskLauncher(IAppShell appShell) { _appShell = appShell; }

		~CheckListTaskLauncher()
		{
			//this destructor will run only if Dispose does not get called
			Dispose(false);
		}
		#endregion


		#region Disposable implementation

		/// <summary>
		/// Call the private method passing a value of true
		/// </summary>
		public void Dispose()
		{
			Dispose(true);

			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SuppressFinalize to
			// take this object off the finalization queue and prevent finalization code for this object from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Determines if the dispose method call was user generated or from GC and delegate the dispose based on the disposing parameter
		/// </summary>
		/// <param name="disposing"><c>true</c> if called from user, <c>false</c> otherwise </param>
		private void Dispose(bool disposing)
		{

		}
		#endregion Disposable implementation


		#region ICheckListTask Members

		/// <summary>
		/// Launches a checklist for the specified task by ID
		/// </summary>
		/// <param name="sTaskID"></param>
		public virtual void LaunchChecklist(string sTaskID) { }

		/// <summary>
    /// Launches a page from the checklist
    /// </summary>
    /// <param name="sPage">The name of the page to launch</param>
    /// <param name="sTitle">The web browser tab title</param>
    public void LaunchPage(string sPage, string sTitle)
    {
      if (sPage == null)
        throw new ArgumentNullException(nameof(sPage));

      // A null page name throws, but an empty one returns quietly without launching anything.
      if(sPage.Length <= 0)
        return;
        
      var originalPage = string.Empty;
      // The origin is optional. When there is no working set, or it lacks the origin, or the
      // origin is empty, the page name itself is used as the URL.
      if (_wSet != null && _wSet.Contains("CheckListFileOrigin"))
        originalPage = (string)_wSet.GetValue("CheckListFileOrigin");

      // With a known origin, the origin and page are filled into the ChecklistPageURL resource
      // template to build the full address.
      var webPageUrl = originalPage.Length > 0 ? string.Format(CultureInfo.CurrentCulture, Resources.ChecklistPageURL, originalPage, sPage) : sPage;
      if (_appShell != null)
      {
        IMessageTypeDescriptor descriptor = new MessageTypeDescriptor(tsAppShellMessages.EXECUTE_TASK)
        {
          ExtendedXml = string.Format(CultureInfo.CurrentCulture, Resources.DesktopWebLink, sPage, webPageUrl, sTitle)
        };
        _appShell.LocalMessageBoard.SendMessage(descriptor.Xml, null);
      }
      else
      {
        // Without an app shell, the URL is handed to Windows Help as a topic.
        Help.ShowHelp(null, webPageUrl, HelpNavigator.Topic);
      }
    }

		/// <summary>
		/// Gets or sets the working set object
		/// </summary>
		public object ObjectReference
		{
			get { return _wSet; }
			// Anything that is not a WorkingSet leaves the reference null, because of the "as"
			// cast.
			set { _wSet = value as WorkingSet; }
		}

		#endregion ICheckListTask Members
		
		#region Variables

		private IAppShell _appShell;
		private WorkingSet _wSet;
    #endregion
  }
}
