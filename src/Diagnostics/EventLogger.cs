using System;
using System.Diagnostics;

namespace Sage.Diagnostics
{
  public static class EventLogger
  {
    public static void LogException(Exception ex)
    {
      Trace.WriteLine(ex.ToString(), "Exception");
    }
  }
}
