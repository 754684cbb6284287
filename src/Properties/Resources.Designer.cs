using System.Globalization;
using System.Resources;

namespace Sage.Windows.Forms.CRE.Controls.Properties
{
  /// <summary>
  /// Strongly typed access to the library's string resources.
  /// </summary>
  internal static class Resources
  {
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
          resourceMan = new ResourceManager("Sage.Windows.Forms.CRE.Controls.Properties.Resources", typeof(Resources).Assembly);
        return resourceMan;
      }
    }

    internal static CultureInfo Culture { get; set; }

    /// <summary>The checklist page URL: {0} the origin, {1} the page.</summary>
    internal static string ChecklistPageURL
    {
      get { return ResourceManager.GetString("ChecklistPageURL", Culture); }
    }

    /// <summary>The desktop web link XML: {0} the page, {1} the URL, {2} the title.</summary>
    internal static string DesktopWebLink
    {
      get { return ResourceManager.GetString("DesktopWebLink", Culture); }
    }
  }
}
