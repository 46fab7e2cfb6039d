/*
 * Loads a font list from a gzip-compressed XML file and turns it into a FontListDocument of named
 * collections, each holding font records. The XML is decompressed as UTF-8, parsed, and the
 * collections node is found by XPath. CreateListCollectionUnit then walks each collection and
 * hands its fonts node to CreateListFontUnit. Child nodes are read as alternating key and value
 * pairs. A missing file or any failure while reading or validating makes LoadFontList return null;
 * failures are also logged.
 */
using a;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Xml;
using static FKModels.Utils.Defines;

namespace App.FontData
{
    public static class CompressedFontListReader
    {
      public static FontListDocument LoadFontList(string filePath)
      {
        FontListDocument fontListDocument = null;

        try
        {
          // A missing file returns null without logging, so callers cannot tell it apart from a
          // failed load by the result alone.
          if (File.Exists(filePath) == false)
          {
            return fontListDocument;
          }

          string xmlString = string.Empty;

          using (FileStream originalFileStream = File.OpenRead(filePath))
          {
            using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
            {
              StreamReader reader = new StreamReader(decompressionStream, Encoding.UTF8);
              xmlString = reader.ReadToEnd();

              // Trailing NUL characters are removed before parsing, because LoadXml rejects them
              // after the root element.
              xmlString = xmlString.TrimEnd('\0');//For round trip issue near 0 bytes.
            }
          }

          XmlDocument xmlDocument = new XmlDocument();
          xmlDocument.LoadXml(xmlString);

          XmlNode nodeCollection = xmlDocument.DocumentElement.SelectSingleNode(FontListKeys.FontCollectionsXPath);
          // The local file type replaces the COOP default from the parameterless constructor,
          // which also gives the document a fresh Setting header stamped with the current UTC
          // time.
          fontListDocument = new FontListDocument(FontConstants.BinaryChoice.FONTNAMETYPE_LOCAL) { Items = new Collection<FontEntry>(CreateListCollectionUnit(nodeCollection)) };
        }
        catch (Exception ex)
        {
          AppLog.LogError(Process.GetCurrentProcess().ProcessName,
                    MethodBase.GetCurrentMethod().DeclaringType.Name,
                    MethodBase.GetCurrentMethod().Name,
                    ex.Message + ex.StackTrace, 56);
        }

        return fontListDocument;
      }

      private static List<FontEntry> CreateListCollectionUnit(XmlNode nodeCollections)
      {
        List<FontEntry> fontEntries = new List<FontEntry>();

        foreach (XmlNode nodeCollection in nodeCollections.ChildNodes)
        {
          string collectionName = null;
          XmlNode nodeFonts = null;

          // Stopping at Count - 1 keeps i + 1 in range; with 5 children the pairs are (0,1) and
          // (2,3), and node 4 is ignored. Unrecognised keys are skipped, and a repeated key keeps
          // its last value.
          for (int i = 0; i < nodeCollection.ChildNodes.Count - 1; i = i + 2)
          {
            string key = nodeCollection.ChildNodes[i].InnerText;

            if (key == InstallerStrings.kj())
            {
              collectionName = nodeCollection.ChildNodes[i + 1].InnerText.Trim();
            }
            else if (key == InstallerStrings.kk())
            {
              nodeFonts = nodeCollection.ChildNodes[i + 1];
            }
          }

          // The exception reaches LoadFontList's catch, so one unnamed collection makes the whole
          // load return null.
          if (collectionName == null)
          {
            throw new ArgumentException();
          }

          // When no fonts key was found, nodeFonts is still null and the collection gets an empty
          // font list.
          List<FontRecord> fontUnits = CreateListFontUnit(nodeFonts);

          fontEntries.Add(new FontEntry(collectionName, fontUnits));
        }

        return fontEntries;
      }

      private static List<FontRecord> CreateListFontUnit(XmlNode nodeFonts)
      {
        List<FontRecord> fontRecords = new List<FontRecord>();

        if (nodeFonts == null)
        {
          return fontRecords;
        }

        foreach (XmlNode nodeFont in nodeFonts.ChildNodes)
        {
          string fullName = null;
          string psName = null;
          // The value -1 marks a format not found, so it fails the range check below.
          int fontFormat = -1;

          for (int i = 0; i < nodeFont.ChildNodes.Count - 1; i = i + 2)
          {
            string key = nodeFont.ChildNodes[i].InnerText;
            if (key == InstallerStrings.kl())
            {
              fullName = nodeFont.ChildNodes[i + 1].InnerText.Trim();
            }
            else if (key == InstallerStrings.km())
            {
              psName = nodeFont.ChildNodes[i + 1].InnerText.Trim();
            }
            else if (key == InstallerStrings.kn())
            {
              // A non-numeric value makes int.Parse throw, which also ends the whole load with
              // null.
              fontFormat = int.Parse(nodeFont.ChildNodes[i + 1].InnerText);
            }
          }

          // All three fields must be present and the format must be 0 through 5; otherwise the
          // whole load fails.
          if (fullName == null || psName == null || fontFormat < 0 || fontFormat > 5)
          {
            throw new ArgumentException();
          }

          // Only the OTF, TTF and TTC values keep a real format; every other accepted value
          // becomes FONTFORMAT_NONE.
          fontFormat = (int)ConvertFontFormatFromFK1ToFK2((FK1_FONTFORMAT)fontFormat);
          fontRecords.Add(new FontRecord(fontFormat, psName, fullName));
        }

        return fontRecords;
      }

      private static FONTFORMAT ConvertFontFormatFromFK1ToFK2(FK1_FONTFORMAT fk1FontFormat)
      {
        switch (fk1FontFormat)
        {
          case FK1_FONTFORMAT.FONTFORMAT_OTF:
            return FONTFORMAT.FONTFORMAT_OTF;
          case FK1_FONTFORMAT.FONTFORMAT_TTF:
            return FONTFORMAT.FONTFORMAT_TTF;
          case FK1_FONTFORMAT.FONTFORMAT_TTC:
            return FONTFORMAT.FONTFORMAT_TTC;
          default:
            return FONTFORMAT.FONTFORMAT_NONE;
        }
      }
    }
}
