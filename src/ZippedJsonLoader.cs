using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace App.FontData
{
  public static class ZippedJsonLoader
  {
    #region JSON

    /// <summary>
    /// Unpacks filePath plus the archive suffix and reads the JSON extracted from it. Returns
    /// default(T) when the archive is missing or any step fails; errors are only logged.
    /// </summary>
    public static T ReadZippedJson<T>(string filePath)
    {
      T entries = default(T);

      try
      {
        string zipFile = filePath + FontConstants.ResourceText03;
        string jsonFilePath = filePath + FontConstants.ResourceText02;

        if (File.Exists(zipFile) == false)
        {
          return entries;
        }

        using (var zip = ZipFile.Read(zipFile))
        {
          zip.Password = FontConstants.ResourceText01;
          // A leftover extracted file is replaced, so the archive content is read.
          zip.ExtractAll(FontConstants.CommonAppDataFolder, ExtractExistingFileAction.OverwriteSilently);
        }

        entries = JsonConvert.DeserializeObject<T>(File.ReadAllText(jsonFilePath));

        // Deleted only after a successful parse. On failure the extracted file stays until the next
        // call replaces it.
        if (File.Exists(jsonFilePath))
        {
          File.Delete(jsonFilePath); // It's temporary.
        }
      }
      catch (Exception ex)
      {
        AppLog.LogError(Process.GetCurrentProcess().ProcessName,
            MethodBase.GetCurrentMethod().DeclaringType.Name,
            MethodBase.GetCurrentMethod().Name,
            ex.Message + ex.StackTrace, 49);
      }

      return entries;
    }

    #endregion JSON
  }
}
