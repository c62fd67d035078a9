using System;
using Microsoft.Win32;

namespace Bloomberg.Util
{
    /// <summary>
    /// A registry key that is read.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        /// <summary>
        /// Opens the named sub key.
        /// </summary>
        IRegistryKey OpenKey(string name, bool writable);

        /// <summary>
        /// Gets the named value; null when it is not there.
        /// </summary>
        object GetValue(string name);
    }

    /// <summary>
    /// A key of the current user's registry; a key that is not there holds no values.
    /// </summary>
    public class BaseRegistryKey : IRegistryKey
    {
        private const string BLP_ROOT = @"Software\Bloomberg L.P.";
        private readonly RegistryKey _key;

        private BaseRegistryKey(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// Opens the current user's Bloomberg L.P. key.
        /// </summary>
        public static IRegistryKey GetBlpRegistryRoot()
        {
            return new BaseRegistryKey(Registry.CurrentUser.OpenSubKey(BLP_ROOT));
        }

        /// <summary>
        /// Opens the named sub key.
        /// </summary>
        public IRegistryKey OpenKey(string name, bool writable)
        {
            return new BaseRegistryKey(_key == null ? null : _key.OpenSubKey(name, writable));
        }

        /// <summary>
        /// Gets the named value; null when it or the key is not there.
        /// </summary>
        public object GetValue(string name)
        {
            return _key == null ? null : _key.GetValue(name);
        }

        /// <summary>
        /// Closes the key.
        /// </summary>
        public void Dispose()
        {
            if (_key != null)
            {
                _key.Dispose();
            }
        }
    }
}
