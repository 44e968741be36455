// Stand-in for the Windows registry (Microsoft.Win32.Registry and RegistryKey), kept in memory
// and compiled into the tests alone: only the members that RegistryManagement calls.
namespace Microsoft.Win32
{
    public static class Registry
    {
        public static readonly RegistryKey CurrentUser = new RegistryKey("HKEY_CURRENT_USER");
    }

    public sealed class RegistryKey : IDisposable
    {
        private static readonly Dictionary<string, Dictionary<string, object>> Keys = new(StringComparer.OrdinalIgnoreCase);

        private readonly string _path;

        internal RegistryKey(string path)
        {
            _path = path;
            lock (Keys)
            {
                Keys.TryAdd(path, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Opens the subkey, creating it and every missing key above it.
        /// </summary>
        public RegistryKey CreateSubKey(string subkey)
        {
            var path = _path;
            foreach (var part in subkey.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            {
                path = $"{path}\\{part}";
                _ = new RegistryKey(path);
            }
            return new RegistryKey(path);
        }

        /// <summary>
        /// Null when the subkey does not exist.
        /// </summary>
        public RegistryKey? OpenSubKey(string name)
        {
            var path = $"{_path}\\{name.Trim('\\')}";
            lock (Keys)
            {
                return Keys.ContainsKey(path) ? new RegistryKey(path) : null;
            }
        }

        public void SetValue(string? name, object value)
        {
            ArgumentNullException.ThrowIfNull(value);
            lock (Keys)
            {
                Keys[_path][name ?? string.Empty] = value;
            }
        }

        public object? GetValue(string? name) => GetValue(name, null);

        public object? GetValue(string? name, object? defaultValue)
        {
            lock (Keys)
            {
                return Keys[_path].TryGetValue(name ?? string.Empty, out var value) ? value : defaultValue;
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
