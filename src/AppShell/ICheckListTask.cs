namespace Sage.UI.AppShell
{
  public interface ICheckListTask
  {
    void LaunchChecklist(string sTaskID);
    void LaunchPage(string sPage, string sTitle);
    object ObjectReference { get; set; }
  }
}
