using System;

namespace Sage.Diagnostics
{
  public static class ArgumentValidator
  {
    public static void ValidateNonNullReference(object value, string name, string context)
    {
      if (value == null)
        throw new ArgumentNullException(name, name + " must not be null (" + context + ").");
    }
  }
}
