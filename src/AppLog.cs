/*
 * Writes formatted debug and error messages through one shared log4net logger. Both methods fill
 * the same format template with the process name, a level marker, class, method, line and message
 * text. Only the marker argument differs between them.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;

namespace App.FontData
{
  public class AppLog
  {
    /// <summary>
    /// Created once per type; log4net names the logger after the declaring type's full name.
    /// </summary>
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static readonly string LogFilePath = Path.Combine(FontConstants.LocalAppDataVendorFolder, FontConstants.ResourceText13);

    public static void LogDebug(string processName, string className, string function, string info, [CallerLineNumber] int line = 0)
    {
      string log = string.Format(FontConstants.ResourceText14, processName, FontConstants.ResourceText16, className, function, line, info);

      logger.Debug(log);
    }

    public static void LogError(string processName, string className, string function, string exp, [CallerLineNumber] int line = 0)
    {
      string log = string.Format(FontConstants.ResourceText14, processName, FontConstants.ResourceText15, className, function, line, exp);

      logger.Error(log);
    }
  }
}
