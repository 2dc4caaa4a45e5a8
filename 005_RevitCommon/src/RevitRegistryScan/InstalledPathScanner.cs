/*
 * Builds an ordered list of folders to search for texture files, and resolves texture paths from
 * render material assets against that list. ScanDocument stores the document and then calls
 * ScanRegistry, which replaces the list. The list starts with the folder of the document's file,
 * followed by folders built from a location value read under the subkeys of two keys in the 32-bit
 * view of the local machine registry. ResolveTexturePath tries a path as given, then its bare file
 * name, and finally each listed folder through FindInSearchPaths, so ScanDocument must run before
 * any lookup. FindTextureAsset walks an asset property tree depth first and skips properties whose
 * names contain any of six texts; the static helpers each wrap a single library call behind
 * object-typed parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Microsoft.Win32;
using MaterialModel;

namespace RevitRegistryScan
{
    internal partial class InstalledPathScanner
    {
        /// <summary>
        /// Search folders in the order they are tried. Only ScanRegistry assigns this field, and it
        /// stays null until then. List.Contains compares case-sensitively before each add, so
        /// folders that differ only in letter case can both appear.
        /// </summary>
        private ICollection<string> paths;
        /// <summary>
        /// Kept as object and cast back to Document in GetDocumentPath. ScanDocument sets it just
        /// before ScanRegistry reads it.
        /// </summary>
        private object document;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public InstalledPathScanner()
        {
            // Runs before the instance call below, so the static set-up is done before any other
            // constructor work.
            InitializeRuntime();
            ImBYlrUC52CnBeUf1Zj(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ClearPaths()
        {
            // Empties the current list in place. The next ScanDocument builds a new list whatever
            // this leaves behind.
            ClearCollection(paths);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ScanRegistry()
        {
            // A fresh list on each scan, so folders from an earlier document do not carry over.
            paths = new List<string>();
            // Any exception while finding the document's folder, such as from a path that
            // GetDirectoryName rejects, only skips that one entry. The registry passes below still
            // run.
            try
            {
                string documentFolder = (string)GetParentDirectory(GetDocumentPath(document));
                if (!paths.Contains(documentFolder))
                {
                    paths.Add(documentFolder);
                }
            }
            catch (Exception)
            {
            }

            // On 64-bit Windows, RegistryView.Registry32 reads the redirected 32-bit view of the
            // hive, not the native 64-bit one.
            RegistryKey key = (RegistryKey)OpenLocalMachineKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // OpenSubKey returns null when the key is absent. The early return then also skips the
            // second registry pass below.
            key = (RegistryKey)OpenRegistrySubKey(key, GetStringById(1976));
            if (key == null)
            {
                return;
            }
            // The loop bound below reads SubKeyCount on every pass. The names array was read once
            // from the same key, so the two agree while the key stays unchanged.
            string[] libraryNames = (string[])ListSubKeyNames(key);
            for (int i = 0; i < GetSubKeyCount(key); i++)
            {
                object libraryKey = OpenRegistrySubKey(key, libraryNames[i]);
                // A missing value gives null and the subkey is skipped. A value stored as a
                // non-string type would fail the string cast instead.
                string location = (string)ReadRegistryValue(libraryKey, GetStringById(2072));
                if (location != null)
                {
                    // Plain concatenation with no separator added. For a location "C:\A\B", the
                    // parent is "C:\A" and the folder is "C:\A" followed directly by the suffix
                    // text.
                    string folder = (string)CombineTwoParts(GetParentDirectory(location), GetStringById(2100));
                    if (!paths.Contains(folder))
                    {
                        paths.Add(folder);
                    }
                }
                // Each opened subkey is closed before moving on to the next one.
                CloseKey(libraryKey);
            }
            CloseKey(key);

            // Same base key as the first pass, reopened to read a second key whose subkeys are
            // named per version.
            key = (RegistryKey)OpenLocalMachineKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            key = (RegistryKey)OpenRegistrySubKey(key, GetStringById(2148));
            if (key == null)
            {
                return;
            }
            string[] versionNames = (string[])ListSubKeyNames(key);
            for (int i = 0; i < GetSubKeyCount(key); i++)
            {
                object versionKey = OpenRegistrySubKey(key, versionNames[i]);
                string location = (string)ReadRegistryValue(versionKey, GetStringById(2072));
                if (location != null)
                {
                    // The subkey name becomes part of the folder, placed between the text with id
                    // 2248 and the text with id 2254. FindInSearchPaths puts the same id 2248 text
                    // between a folder and a file name.
                    string folder = (string)JoinFourParts(GetParentDirectory(location), GetStringById(2248), versionNames[i], GetStringById(2254));
                    if (!paths.Contains(folder))
                    {
                        paths.Add(folder);
                    }
                }
                CloseKey(versionKey);
            }
            CloseKey(key);
        }

        /// <summary>
        /// Returns the first Asset found depth first, or null. Nested asset properties are searched
        /// before connected ones, and any property whose name contains one of the six texts is cut
        /// off from its connected properties.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Asset FindTextureAsset(AssetProperty property)
        {
            string name = (string)GetPropertyName(property);
            // Properties of any type other than Reference can only lead to a result through their
            // connected properties.
            if (GetPropertyType(property) != AssetPropertyType.Reference)
            {
                // A name match here stops the search on this branch before any of its connected
                // properties are visited.
                if (IndexOfText(name, GetStringById(2312), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2324), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2342), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2358), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2376), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2388), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return null;
                }
                for (int i = 0; i < GetConnectedPropertyCount(property); i++)
                {
                    Asset connected = FindTextureAsset((AssetProperty)GetConnectedPropertyAt(property, i));
                    if (connected != null)
                    {
                        return connected;
                    }
                }
                return null;
            }

            try
            {
                // The cast yields null when the property is not an Asset. A failure anywhere in
                // this try, such as that null reaching the property count, lands in the catch
                // below.
                Asset asset = property as Asset;
                if (WCg4zTZjUi(asset))
                {
                    return asset;
                }
                // An asset's own properties are searched before its name is checked. Nested
                // properties are therefore still searched under an asset whose name matches an
                // excluded text.
                for (int i = 0; i < GetAssetPropertyCount(asset); i++)
                {
                    Asset nested = FindTextureAsset((AssetProperty)GetAssetPropertyAt(asset, i));
                    if (nested != null)
                    {
                        return nested;
                    }
                }
                if (IndexOfText(name, GetStringById(2312), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2324), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2342), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2358), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2376), StringComparison.OrdinalIgnoreCase) >= 0
                    || IndexOfText(name, GetStringById(2388), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return null;
                }
                for (int i = 0; i < GetConnectedPropertyCount(property); i++)
                {
                    Asset connected = FindTextureAsset((AssetProperty)GetConnectedPropertyAt(property, i));
                    if (connected != null)
                    {
                        return connected;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                // The same six-text filter written in negated form: connected properties are
                // searched only when the name contains none of the texts.
                if (IndexOfText(name, GetStringById(2312), StringComparison.OrdinalIgnoreCase) < 0
                    && IndexOfText(name, GetStringById(2324), StringComparison.OrdinalIgnoreCase) < 0
                    && IndexOfText(name, GetStringById(2342), StringComparison.OrdinalIgnoreCase) < 0
                    && IndexOfText(name, GetStringById(2358), StringComparison.OrdinalIgnoreCase) < 0
                    && IndexOfText(name, GetStringById(2376), StringComparison.OrdinalIgnoreCase) < 0
                    && IndexOfText(name, GetStringById(2388), StringComparison.OrdinalIgnoreCase) < 0)
                {
                    for (int i = 0; i < GetConnectedPropertyCount(property); i++)
                    {
                        Asset connected = FindTextureAsset((AssetProperty)GetConnectedPropertyAt(property, i));
                        if (connected != null)
                        {
                            return connected;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Precondition: paths must have been built by ScanDocument. Returns the first existing
        /// folder-plus-name path in list order, or "" when no folder holds the file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string FindInSearchPaths(string fileName)
        {
            IEnumerator<string> enumerator = paths.GetEnumerator();
            try
            {
                while (AdvanceEnumerator(enumerator))
                {
                    string folder = enumerator.Current;
                    if (FileExists(JoinThreeParts(folder, GetStringById(2248), fileName)))
                    {
                        return (string)JoinThreeParts(folder, GetStringById(2248), fileName);
                    }
                }
                return "";
            }
            finally
            {
                // Disposing in finally releases the enumerator even when an early return or an
                // exception leaves the loop, just as foreach would.
                if (enumerator != null)
                {
                    DisposeEnumerator(enumerator);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ResolveTexturePath(string texturePath)
        {
            // An empty path resolves to "". A null path would already fail inside GetTextLength.
            if (GetTextLength(texturePath) == 0)
            {
                return "";
            }
            string result = texturePath;
            // Everything from the first '|' onward is dropped, so "maps\wood.png|1" becomes
            // "maps\wood.png".
            if (IndexOfChar(result, '|') >= 0)
            {
                result = (string)RemoveFromIndex(result, IndexOfChar(result, '|'));
            }
            // A relative path is checked against the process's current directory.
            if (FileExists(result))
            {
                return result;
            }
            // A relative path is reduced to its bare file name, so "maps\wood.png" is looked up as
            // "wood.png". A rooted path keeps its full text for the check below; the search
            // folders are asked for the bare file name either way.
            if (!IsRootedPath(result))
            {
                result = (string)GetFileNameOnly(result);
            }
            if (FileExists(result))
            {
                return result;
            }
            // Falls back to the search folders. The result is "" when none of them holds the file.
            return FindInSearchPaths((string)GetFileNameOnly(result));
        }

        /// <summary>
        /// Linear scan that returns the first property whose name matches exactly, with case
        /// counting, or null when no property matches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AssetProperty FindPropertyByName(Asset asset, string name)
        {
            for (int i = 0; i < GetAssetPropertyCount(asset); i++)
            {
                if (AreEqual(GetPropertyName(GetAssetPropertyAt(asset, i)), name))
                {
                    return (AssetProperty)GetAssetPropertyAt(asset, i);
                }
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ScanDocument(Document a)
        {
            // Must be set before ScanRegistry, which reads this field for the document's folder.
            document = a;
            ScanRegistry();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            Bootstrap.Initializer.WarmUp();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue()
        {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse()
        {
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearCollection(object a)
        {
            ((ICollection<string>)a).Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetDocumentPath(object a)
        {
            return ((Document)a).PathName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetParentDirectory(object a)
        {
            // Returns null for a null input or for a root path such as "C:\".
            return System.IO.Path.GetDirectoryName((string)a);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object OpenLocalMachineKey(RegistryHive a, RegistryView o)
        {
            // Opens whichever hive is passed in; the hive is not fixed by this method.
            return RegistryKey.OpenBaseKey(a, o);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetStringById(int a)
        {
            // Looks up a text by its number in a shared string table. Every registry key name,
            // value name, path suffix and name filter in this file comes from here.
            return global::Resources.StringTable.Lflo7wUq6q(a);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object OpenRegistrySubKey(object a, object o)
        {
            return ((RegistryKey)a).OpenSubKey((string)o);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ListSubKeyNames(object a)
        {
            return ((RegistryKey)a).GetSubKeyNames();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReadRegistryValue(object a, object o)
        {
            return ((RegistryKey)a).GetValue((string)o);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CombineTwoParts(object a, object o)
        {
            // Unlike Path.Combine, this inserts no separator between the two parts.
            return string.Concat((string)a, (string)o);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void CloseKey(object a)
        {
            ((RegistryKey)a).Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetSubKeyCount(object a)
        {
            // The count of immediate subkeys only; deeper levels are not counted.
            return ((RegistryKey)a).SubKeyCount;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object JoinFourParts(object a, object o, object s, object v)
        {
            return string.Concat((string)a, (string)o, (string)s, (string)v);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetAssetPropertyByName(object a, object o)
        {
            // Indexes the asset's properties by name rather than by position.
            return ((AssetProperties)a)[(string)o];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetStringValue(object a)
        {
            return ((AssetPropertyString)a).Value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ApplyValue(object a, object o)
        {
            ((RenderMaterial)a).Category = (string)o;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReadValue(object a)
        {
            return ((RenderMaterial)a).Category;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFileNameOnly(object a)
        {
            // Keeps only the text after the last directory separator, so "maps\wood.png" becomes
            // "wood.png".
            return Path.GetFileName((string)a);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReplaceText(object a, object o, object s)
        {
            return ((string)a).Replace((string)o, (string)s);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteText(object a, object o)
        {
            ((RenderMaterial)a).DiffuseMapPath = (string)o;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static AssetPropertyType GetPropertyType(object a)
        {
            return ((AssetProperty)a).Type;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetAssetPropertyAt(object a, int o)
        {
            return ((AssetProperties)a)[o];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetAssetPropertyCount(object a)
        {
            // Number of properties the asset holds, used as the upper bound by the index loops
            // above.
            return ((AssetProperties)a).Size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetPropertyName(object a)
        {
            return ((AssetProperty)a).Name;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int IndexOfText(object a, object o, StringComparison s)
        {
            // Returns -1 when the text is absent. The callers test for ">= 0" or "< 0" together
            // with a case-insensitive comparison.
            return ((string)a).IndexOf((string)o, s);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetConnectedPropertyAt(object a, int o)
        {
            return ((AssetProperty)a).GetConnectedProperty(o);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetConnectedPropertyCount(object a)
        {
            // Upper bound for the GetConnectedPropertyAt loops in FindTextureAsset.
            return ((AssetProperty)a).NumberOfConnectedProperties;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object JoinThreeParts(object a, object o, object s)
        {
            return string.Concat((string)a, (string)o, (string)s);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool FileExists(object a)
        {
            // File.Exists returns false, rather than throwing, for null, empty or malformed paths
            // and for paths without access.
            return File.Exists((string)a);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AdvanceEnumerator(object a)
        {
            return ((System.Collections.IEnumerator)a).MoveNext();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeEnumerator(object a)
        {
            ((IDisposable)a).Dispose();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetTextLength(object a)
        {
            return ((string)a).Length;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int IndexOfChar(object a, char o)
        {
            // Returns -1 when the character is absent, which is why ResolveTexturePath tests for
            // ">= 0" before truncating.
            return ((string)a).IndexOf(o);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object RemoveFromIndex(object a, int o)
        {
            // Keeps the characters before the index and drops the rest, including the character at
            // the index.
            return ((string)a).Remove(o);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsRootedPath(object a)
        {
            // True for drive-rooted and UNC paths, and also for paths that start with a separator
            // alone.
            return Path.IsPathRooted((string)a);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AreEqual(object a, object o)
        {
            // Ordinal and case-sensitive comparison; two nulls compare as equal.
            return (string)a == (string)o;
        }
    }
}
