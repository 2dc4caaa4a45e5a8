using System;
using System.IO;

namespace VMCommon
{
    /// <summary>
    /// The stored licence and trial of the current user, in the user's application data, the same
    /// for every add-in and every copy of it. A read of something never stored gives null.
    /// </summary>
    public class LicenseStorage
    {
        /// <summary>Reads the licence stored for a product.</summary>
        public string yH4WmK0cs(string product)
        {
            return Read("license_" + product);
        }

        /// <summary>Stores the licence of a product and says whether it did.</summary>
        public bool vU1eGou9H(string data, string product)
        {
            return Write("license_" + product, data);
        }

        /// <summary>Reads the trial stored under a key.</summary>
        public string bli5HqZfo(string key)
        {
            return Read("trial_" + key);
        }

        /// <summary>Stores the trial under a key; a store that fails throws, so no trial starts.</summary>
        public void zQj2rNExe(string key, string value)
        {
            Store("trial_" + key, value);
        }

        private static string Read(string name)
        {
            string path = Path.Combine(Folder, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private static bool Write(string name, string data)
        {
            try
            {
                Store(name, data);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private static void Store(string name, string data)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, name), data);
        }

        private static string Folder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VMCommon"); }
        }
    }
}
