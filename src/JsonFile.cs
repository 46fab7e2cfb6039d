/*
 * Reads and writes whole JSON files with Newtonsoft.Json. ReadJson returns default(T) when the
 * file is missing or when reading or parsing fails, logging the failure. WriteJson logs and then
 * rethrows, so callers see write failures.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace App.FontData
{
  public static class JsonFile
  {
    public static T ReadJson<T>(string filePath)
    {
      T @object = default(T);

      try
      {
        if (File.Exists(filePath) == false)
        {
          return @object;
        }

        @object = JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath));
      }
      catch (Exception ex)
      {
        AppLog.LogError(Process.GetCurrentProcess().ProcessName,
            MethodBase.GetCurrentMethod().DeclaringType.Name,
            MethodBase.GetCurrentMethod().Name,
            ex.Message + ex.StackTrace, 39);
      }

      return @object;
    }

    public static void WriteJson<T>(T entity, string destFilePath)
    {
      try
      {
        string objString = JsonConvert.SerializeObject(entity);
        // The old file is removed before the new text is written, so a failed write leaves no file
        // at that path.
        if (File.Exists(destFilePath))
        {
          File.Delete(destFilePath);
        }

        // A bare file name has an empty directory part and is written to the current directory
        // without creating anything.
        if (!string.IsNullOrEmpty(Path.GetDirectoryName(destFilePath)) && !Directory.Exists(Path.GetDirectoryName(destFilePath)))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
        }

        File.WriteAllText(destFilePath, objString);
      }
      catch (Exception ex)
      {
        AppLog.LogError(Process.GetCurrentProcess().ProcessName,
           MethodBase.GetCurrentMethod().DeclaringType.Name,
           MethodBase.GetCurrentMethod().Name,
           ex.Message + ex.StackTrace, 73);
        // A bare throw keeps the original exception and its stack trace for the caller.
        throw;
      }
    }
  }
}
