using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Resources;

namespace NetworkInfo
{
  /// <summary>
  /// Extension class to get localized strings from resource files
  /// </summary>
  public static class ResourceExtension
  {
    public static string GetResource(string name)
    {
      string resource = null;

      try
      {
        // get the desired [language].resx resource string based on current culture set in the thread
        // ie. Resources.fr-FR.resx
        Assembly assemblyInfo = System.Reflection.Assembly.GetEntryAssembly();
        // The resource set is looked up in the entry assembly, so this only resolves when that
        // assembly holds the resources.
        ResourceManager resourceManager = new ResourceManager("MyNetView.Properties.Resources", assemblyInfo);
        resource = resourceManager.GetString(name, Thread.CurrentThread.CurrentCulture);

        // Make sure these values get re-transformed into whitespace characters
        resource = resource.Replace("\\r\\n", "\r\n");
        resource = resource.Replace("\\t", "\t");
      }
      catch
      {
        // A missing key makes resource null and Replace throws, so the key name itself is returned
        // instead.
        resource = name;
      }

      return resource;
    }
  }
}
