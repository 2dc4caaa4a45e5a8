using System.IO;
using System.IO.IsolatedStorage;

namespace VMCommon
{
    /// <summary>
    /// The stored licence and trial of the current user, in the user's isolated storage. A read of
    /// something never stored gives null.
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

        /// <summary>Stores the trial under a key.</summary>
        public void zQj2rNExe(string key, string value)
        {
            Write("trial_" + key, value);
        }

        private static string Read(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!store.FileExists(name))
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(store.OpenFile(name, FileMode.Open, FileAccess.Read)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static bool Write(string name, string data)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
                using (StreamWriter writer = new StreamWriter(store.OpenFile(name, FileMode.Create, FileAccess.Write)))
                {
                    writer.Write(data);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
