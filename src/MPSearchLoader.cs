/*
 * Builds the search entries from a password-protected zip archive. The archive is extracted into
 * the common app data folder and the JSON file it contains is read. The text is deserialized into
 * MPSearchData, then parsed again as a JObject to fill each entry's Selections from a names object
 * keyed by the entry's Value. It returns null when the archive is missing or any step fails;
 * failures are logged.
 */
using a;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using FKModels.SearchMP;

namespace App.FontData
{
  public static class MPSearchLoader
  {
    public static IEnumerable<MPSearchEntry> LoadMPSearchEntries()
    {
      List<MPSearchEntry> mpSearchEntries = null;

      try
      {
        string zipFilePath = MPSearchData.DefaultFilePath + FontConstants.ResourceText03;
        // The read expects the archive to extract to exactly this path; DefaultFilePath lies in
        // the same common app data folder that ExtractAll targets.
        string jsonFilePath = MPSearchData.DefaultFilePath + FontConstants.ResourceText02;

        if (File.Exists(zipFilePath) == false)
        {
          return mpSearchEntries;
        }

        using (var zip = ZipFile.Read(zipFilePath))
        {
          zip.Password = FontConstants.ResourceText01;
          // An extracted file left over from an earlier call is replaced by the archive content.
          zip.ExtractAll(FontConstants.CommonAppDataFolder, ExtractExistingFileAction.OverwriteSilently);
        }

        // The text is read once and used twice: for the typed entries and for the name lists
        // parsed below.
        string mpSearchJson = File.ReadAllText(jsonFilePath);

        // If the JSON has no entries array, ToList throws and the method returns null through the
        // catch.
        mpSearchEntries = JsonConvert.DeserializeObject<MPSearchData>(mpSearchJson).MPSearchEntries.ToList();

        JObject json = JObject.Parse(mpSearchJson);
        JToken namesObject = json[InstallerStrings.kp()];

        for (int i = 0; i < mpSearchEntries.Count; i++)
        {
          // An entry whose Value is not a key in the names object gives a null token; Count then
          // throws and the whole load returns null.
          int localCount = namesObject[mpSearchEntries[i].Value].Count();
          for (int j = 0; j < localCount; j++)
          {
            string name = namesObject[mpSearchEntries[i].Value][j][InstallerStrings.kq()].ToString();
            string value = namesObject[mpSearchEntries[i].Value][j][InstallerStrings.kr()].ToString();
            // Each selection is built from two named fields of one element in that entry's list.
            mpSearchEntries[i].Selections.Add(new MPSelectionEntry(name, value));
          }
          // The expand button is shown only for entries that received at least one selection.
          mpSearchEntries[i].ShowExpandButton = mpSearchEntries[i].Selections.Count() > 0;
        }

        // The extracted file is deleted only after success. After a failure it stays until the next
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
            ex.Message + ex.StackTrace, 73);
      }

      return mpSearchEntries;
    }
  }
}
