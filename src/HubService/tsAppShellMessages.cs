namespace Sage.HubService
{
  public static class tsAppShellMessages
  {
    public const string EXECUTE_TASK = "EXECUTE_TASK";
  }
}
