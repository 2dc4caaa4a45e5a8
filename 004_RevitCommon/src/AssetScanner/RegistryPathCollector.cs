/*
 * Builds a list of folders from the scanned Revit document's own folder and from entries under two
 * 32-bit LocalMachine registry keys, then uses that list to resolve texture paths to files on
 * disk. A separate recursive walk searches an asset property graph for a nested asset, skipping
 * properties whose names contain any of six fragments. ScanDocument must run before ResolvePath or
 * ClearPaths, because the folder list stays null until CollectSearchPaths creates it. The many
 * small static helpers cast their object arguments to Revit, registry, IO and string types, so a
 * wrong argument type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using Microsoft.Win32;

//2016 and 2017
namespace AssetScanner
{
    partial class RegistryPathCollector
    {
        /// <summary>
        /// Stays null until ScanDocument runs; FindInSearchPaths and ClearPaths dereference it with
        /// no null check.
        /// </summary>
        ICollection<string> searchPaths = null;
        /// <summary>
        /// Set only by ScanDocument; CollectSearchPaths reads it as a Revit Document through
        /// GetDocumentPath.
        /// </summary>
        object document;
        public RegistryPathCollector()
        {
            // The warm-up runs again on every construction, not only once.
            InitializeDependencies();
        }
        public void ClearPaths()
        {
            // Empties the existing list in place, so a later FindInSearchPaths finds nothing and
            // returns "" until the next scan.
            ClearCollection(searchPaths);
        }
        /// <summary>
        /// Adds folders in a fixed order: document folder first, then the first key's entries, then
        /// the second key's. The order matters because FindInSearchPaths returns the first folder
        /// that holds the file. List Contains compares strings by exact, case-sensitive match, so
        /// "C:\A" and "c:\a" are both kept.
        /// </summary>
        void CollectSearchPaths()
        {
            RegistryKey registryKey;
            string[] subKeyNames;
            int index;

            // A fresh list on every call drops folders gathered by an earlier scan.
            searchPaths = new List<string>();
            try
            {
                // Any exception while reading the document path or taking its directory skips only
                // the document folder; the registry scan still runs.
                string documentDir = (string)GetDirectory(GetDocumentPath(document));
                if (!searchPaths.Contains(documentDir))
                {
                    searchPaths.Add(documentDir);
                }
            }
            catch (System.Exception)
            {
            }

            // Registry32 selects the 32-bit view of LocalMachine on 64-bit Windows; the key name
            // comes from the string table.
            registryKey = (RegistryKey)OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            registryKey = (RegistryKey)OpenSubKey2(registryKey, LookupString(1976));
            // A missing first key returns at once, so the second key is never read either.
            if (registryKey == null)
            {
                return;
            }
            subKeyNames = (string[])GetSubKeyNames2(registryKey);
            // The names are fetched once, but SubKeyCount is read again on each pass as the loop
            // bound.
            for (index = 0; index < GetSubKeyCount(registryKey); index++)
            {
                object subKey = OpenSubKey2(registryKey, subKeyNames[index]);
                // The value is cast to string, so a value of another registry type throws, and
                // this method does not catch it.
                string value = (string)GetRegistryValue(subKey, LookupString(2072));
                if (value != null)
                {
                    // Plain concatenation, so the suffix must carry its own separator; for
                    // "C:\X\app.exe" the result is "C:\X" followed directly by the suffix.
                    string path = (string)ConcatPaths(GetDirectory(value), LookupString(2100));
                    if (!searchPaths.Contains(path))
                    {
                        searchPaths.Add(path);
                    }
                }
                // Each subkey is closed after its value is read, and the parent key after the
                // loop.
                CloseKey(subKey);
            }
            CloseKey(registryKey);

            // The hive is opened again because the previous handle was closed above.
            registryKey = (RegistryKey)OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            registryKey = (RegistryKey)OpenSubKey2(registryKey, LookupString(2148));
            if (registryKey == null)
            {
                return;
            }
            subKeyNames = (string[])GetSubKeyNames2(registryKey);
            for (index = 0; index < GetSubKeyCount(registryKey); index++)
            {
                object subKey = OpenSubKey2(registryKey, subKeyNames[index]);
                string value = (string)GetRegistryValue(subKey, LookupString(2072));
                if (value != null)
                {
                    // Joins the directory, a separator piece (the same one FindInSearchPaths puts
                    // between folder and file name), the subkey's own name and a suffix.
                    string path = (string)ConcatFourParts(GetDirectory(value), LookupString(2248), subKeyNames[index], LookupString(2254));
                    if (!searchPaths.Contains(path))
                    {
                        searchPaths.Add(path);
                    }
                }
                CloseKey(subKey);
            }
            CloseKey(registryKey);
        }
        /// <summary>
        /// Depth-first search that returns the first non-null hit. A reference property may return
        /// itself, then tries its own children, then its connected properties. Any other property
        /// goes straight to the name filter and connected properties.
        /// </summary>
        Autodesk.Revit.Utility.Asset FindAsset(Autodesk.Revit.Utility.AssetProperty property)
        {
            int index;
            Autodesk.Revit.Utility.Asset found;

            if (GetPropertyType(property) == AssetPropertyType.APT_Reference)
            {
                try
                {
                    // The as-cast gives null when the reference property is not itself an Asset;
                    // exceptions raised below are handled by the catch branch.
                    Autodesk.Revit.Utility.Asset asset = property as Autodesk.Revit.Utility.Asset;
                    if (YVpCOc1Tgd(asset))
                    {
                        return asset;
                    }
                    // Children are searched before the name filter, so a filtered name still lets
                    // this asset's own children be searched.
                    for (index = 0; index < GetPropertyCount(asset); index++)
                    {
                        found = FindAsset((Autodesk.Revit.Utility.AssetProperty)GetPropertyAt(asset, index));
                        if (found != null)
                        {
                            return found;
                        }
                    }
                    // Each fragment is matched anywhere in the name, ignoring case; one match ends
                    // this branch with null, skipping connected properties.
                    if (IndexOfText(GetPropertyName(property), LookupString(2312), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        IndexOfText(GetPropertyName(property), LookupString(2324), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        IndexOfText(GetPropertyName(property), LookupString(2342), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        IndexOfText(GetPropertyName(property), LookupString(2358), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        IndexOfText(GetPropertyName(property), LookupString(2376), StringComparison.OrdinalIgnoreCase) >= 0 ||
                        IndexOfText(GetPropertyName(property), LookupString(2388), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return null;
                    }
                    // Connected properties are visited in index order, and the first non-null
                    // result wins.
                    for (index = 0; index < GetConnectedCount(property); index++)
                    {
                        found = FindAsset((Autodesk.Revit.Utility.AssetProperty)GetConnectedProperty2(property, index));
                        if (found != null)
                        {
                            return found;
                        }
                    }
                    return null;
                }
                catch (System.Exception)
                {
                    // The same six fragments with the test inverted: the connected walk runs only
                    // when no fragment appears, and children are not retried.
                    if (IndexOfText(GetPropertyName(property), LookupString(2312), StringComparison.OrdinalIgnoreCase) < 0 &&
                        IndexOfText(GetPropertyName(property), LookupString(2324), StringComparison.OrdinalIgnoreCase) < 0 &&
                        IndexOfText(GetPropertyName(property), LookupString(2342), StringComparison.OrdinalIgnoreCase) < 0 &&
                        IndexOfText(GetPropertyName(property), LookupString(2358), StringComparison.OrdinalIgnoreCase) < 0 &&
                        IndexOfText(GetPropertyName(property), LookupString(2376), StringComparison.OrdinalIgnoreCase) < 0 &&
                        IndexOfText(GetPropertyName(property), LookupString(2388), StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        for (index = 0; index < GetConnectedCount(property); index++)
                        {
                            found = FindAsset((Autodesk.Revit.Utility.AssetProperty)GetConnectedProperty2(property, index));
                            if (found != null)
                            {
                                return found;
                            }
                        }
                    }
                    return null;
                }
            }

            // A non-reference property can't be a match itself, so only its connected properties
            // are searched.
            if (IndexOfText(GetPropertyName(property), LookupString(2312), StringComparison.OrdinalIgnoreCase) >= 0 ||
                IndexOfText(GetPropertyName(property), LookupString(2324), StringComparison.OrdinalIgnoreCase) >= 0 ||
                IndexOfText(GetPropertyName(property), LookupString(2342), StringComparison.OrdinalIgnoreCase) >= 0 ||
                IndexOfText(GetPropertyName(property), LookupString(2358), StringComparison.OrdinalIgnoreCase) >= 0 ||
                IndexOfText(GetPropertyName(property), LookupString(2376), StringComparison.OrdinalIgnoreCase) >= 0 ||
                IndexOfText(GetPropertyName(property), LookupString(2388), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return null;
            }
            for (index = 0; index < GetConnectedCount(property); index++)
            {
                found = FindAsset((Autodesk.Revit.Utility.AssetProperty)GetConnectedProperty2(property, index));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        /// <summary>
        /// Each folder is joined with the separator piece and the name; the first existing file
        /// wins, and "" means none matched.
        /// </summary>
        string FindInSearchPaths(string fileName)
        {
            foreach (string searchPath in searchPaths)
            {
                if (FileExists(ConcatThreeParts(searchPath, LookupString(2248), fileName)))
                {
                    return (string)ConcatThreeParts(searchPath, LookupString(2248), fileName);
                }
            }

            return "";
        }
        string ResolvePath(string path)
        {
            // An empty path returns "" before any disk access.
            if (GetLength(path) == 0)
            {
                return "";
            }

            string resolved = path;
            if (IndexOfChar(resolved, '|') >= 0)
            {
                // Keeps only the text before the first '|'; "C:\tex\a.png|1" becomes
                // "C:\tex\a.png".
                resolved = (string)RemoveFrom(resolved, IndexOfChar(resolved, '|'));
            }

            // A relative path here is checked against the process's current directory.
            if (FileExists(resolved))
            {
                return resolved;
            }

            if (!IsRooted(resolved))
            {
                // "maps\a.png" becomes "a.png", which is then checked again in the current
                // directory.
                resolved = (string)GetFileName(resolved);
            }

            if (FileExists(resolved))
            {
                return resolved;
            }

            // As a last resort, only the bare name is looked up in the collected folders, a rooted
            // path's too.
            resolved = FindInSearchPaths((string)GetFileName(resolved));
            // The result is "" when no collected folder holds the file.
            return resolved;
        }
        /// <summary>
        /// Linear scan that returns the first property whose name matches exactly and
        /// case-sensitively, or null when none does.
        /// </summary>
        Autodesk.Revit.Utility.AssetProperty FindProperty(Autodesk.Revit.Utility.Asset asset, string name)
        {
            {
                int i = 0;
                while (i < asset.Size)
                {
                    if (((Autodesk.Revit.Utility.AssetProperty)asset[i]).Name == name)
                    {
                        return (Autodesk.Revit.Utility.AssetProperty)asset[i];
                    }
                    i++;
                }
            }
            return null;
        }
        public void ScanDocument(Autodesk.Revit.DB.Document doc)
        {
            // The field is set before collecting because CollectSearchPaths reads it; a second
            // call rebuilds the list for the new document.
            document = doc;
            CollectSearchPaths();
        }

        internal static void InitializeDependencies()
        {
            Bootstrap.Initializer.WarmUp();
        }
        /// <summary>
        /// Throws when the list is still null, because no scan has run yet.
        /// </summary>
        internal static void ClearCollection(object collection)
        {
            ((ICollection<string>)collection).Clear();
        }
        internal static object GetDocumentPath(object doc)
        {
            return ((Autodesk.Revit.DB.Document)doc).PathName;
        }
        internal static object GetDirectory(object path)
        {
            return Path.GetDirectoryName((string)path);
        }
        internal static object OpenBaseKey(RegistryHive hive, RegistryView view)
        {
            return RegistryKey.OpenBaseKey(hive, view);
        }
        /// <summary>
        /// Every literal used by the search code comes through here by number; callers cast the
        /// result to string.
        /// </summary>
        internal static object LookupString(int id)
        {
            return ResourceManager.StringResources.sLeW63PtFK(id);
        }
        internal static object OpenSubKey2(object key, object name)
        {
            return ((RegistryKey)key).OpenSubKey((string)name);
        }
        internal static object GetSubKeyNames2(object key)
        {
            return ((RegistryKey)key).GetSubKeyNames();
        }
        internal static object GetRegistryValue(object key, object name)
        {
            return ((RegistryKey)key).GetValue((string)name);
        }
        /// <summary>
        /// Plain concatenation with no separator inserted, unlike Path.Combine; ConcatThreeParts
        /// and ConcatFourParts work the same way.
        /// </summary>
        internal static object ConcatPaths(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }
        internal static void CloseKey(object key)
        {
            ((RegistryKey)key).Close();
        }
        internal static int GetSubKeyCount(object key)
        {
            return ((RegistryKey)key).SubKeyCount;
        }
        internal static object ConcatFourParts(object first, object second, object third, object fourth)
        {
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }
        internal static object GetPropertyByName(object properties, object name)
        {
            return ((Autodesk.Revit.Utility.AssetProperties)properties)[(string)name];
        }
        internal static object GetStringValue(object property)
        {
            return ((Autodesk.Revit.Utility.AssetPropertyString)property).Value;
        }
        /// <summary>
        /// Assigns Category and so replaces any earlier value; nothing is appended.
        /// </summary>
        internal static void AppendEntry(object appearance, object value)
        {
            ((MaterialModel.RenderMaterial)appearance).Category = (string)value;
        }
        internal static object ReadEntry(object appearance)
        {
            return ((MaterialModel.RenderMaterial)appearance).Category;
        }
        internal static object GetFileName(object path)
        {
            return Path.GetFileName((string)path);
        }
        /// <summary>
        /// Replaces every occurrence using ordinal comparison.
        /// </summary>
        internal static object ReplaceText(object text, object oldValue, object newValue)
        {
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }
        /// <summary>
        /// Assigns the diffuse map path; nothing is removed.
        /// </summary>
        internal static void RemoveEntry(object appearance, object value)
        {
            ((MaterialModel.RenderMaterial)appearance).DiffuseMapPath = (string)value;
        }
        internal static Autodesk.Revit.Utility.AssetPropertyType GetPropertyType(object property)
        {
            return ((Autodesk.Revit.Utility.AssetProperty)property).Type;
        }
        internal static object GetPropertyAt(object properties, int index)
        {
            return ((Autodesk.Revit.Utility.AssetProperties)properties)[index];
        }
        internal static int GetPropertyCount(object properties)
        {
            return ((Autodesk.Revit.Utility.AssetProperties)properties).Size;
        }
        internal static object GetPropertyName(object property)
        {
            return ((Autodesk.Revit.Utility.AssetProperty)property).Name;
        }
        /// <summary>
        /// Returns -1 when the value is absent, which the callers test with &gt;= 0 or &lt; 0.
        /// </summary>
        internal static int IndexOfText(object text, object value, StringComparison comparison)
        {
            return ((string)text).IndexOf((string)value, comparison);
        }
        internal static object GetConnectedProperty2(object property, int index)
        {
            return ((Autodesk.Revit.Utility.AssetProperty)property).GetConnectedProperty(index);
        }
        internal static int GetConnectedCount(object property)
        {
            return ((Autodesk.Revit.Utility.AssetProperty)property).NumberOfConnectedProperties;
        }
        internal static object ConcatThreeParts(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }
        /// <summary>
        /// Returns false rather than throwing for null, empty or malformed paths and for missing
        /// files.
        /// </summary>
        internal static bool FileExists(object path)
        {
            return File.Exists((string)path);
        }
        internal static bool AdvanceEnumerator(object enumerator)
        {
            return ((System.Collections.IEnumerator)enumerator).MoveNext();
        }
        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }
        internal static int GetLength(object text)
        {
            return ((string)text).Length;
        }
        /// <summary>
        /// Returns -1 when the character is absent; ResolvePath only cuts when the result is 0 or
        /// more.
        /// </summary>
        internal static int IndexOfChar(object text, char value)
        {
            return ((string)text).IndexOf(value);
        }
        internal static object RemoveFrom(object text, int startIndex)
        {
            return ((string)text).Remove(startIndex);
        }
        /// <summary>
        /// Both "C:\x" and "\x" count as rooted; "x\y" does not.
        /// </summary>
        internal static bool IsRooted(object path)
        {
            return Path.IsPathRooted((string)path);
        }
        /// <summary>
        /// Ordinal, case-sensitive comparison; two nulls are equal.
        /// </summary>
        internal static bool AreEqual(object first, object second)
        {
            return (string)first == (string)second;
        }
    }
}
