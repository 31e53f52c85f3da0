// Stand-ins for Xam.Plugins.Settings, Plugin.Permissions and Xamarin.Essentials (not served here): settings kept in
// a file under the local application data folder, a device that grants a permission when asked (unless a test sets
// it to deny), and the version of the program that hosts the app.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string strKey, T objDefault);
        bool AddOrUpdateValue<T>(string strKey, T objValue);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> ms_objCurrent = new Lazy<ISettings>(() => new FileSettings(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Settings.txt")));

        public static ISettings Current => ms_objCurrent.Value;

        // One "key=value" line a setting.
        class FileSettings : ISettings
        {
            readonly string m_strPath;
            readonly Dictionary<string, string> m_dicValues;

            public FileSettings(string strPath)
            {
                m_strPath = strPath;
                m_dicValues = File.Exists(strPath)
                    ? File.ReadAllLines(strPath).Select(l => l.Split('=', 2)).ToDictionary(a => a[0], a => a[1])
                    : new Dictionary<string, string>();
            }

            public T GetValueOrDefault<T>(string strKey, T objDefault)
            {
                lock (m_dicValues)
                {
                    return m_dicValues.TryGetValue(strKey, out string strValue)
                        ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(strValue)
                        : objDefault;
                }
            }

            public bool AddOrUpdateValue<T>(string strKey, T objValue)
            {
                lock (m_dicValues)
                {
                    m_dicValues[strKey] = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(objValue);
                    File.WriteAllLines(m_strPath, m_dicValues.Select(kv => kv.Key + "=" + kv.Value));
                    return true;
                }
            }
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> m_dicStatus = new Dictionary<Permission, PermissionStatus>();
        bool m_blnDenyRequests;

        public static CrossPermissions Current { get; } = new CrossPermissions();

        // The user's answer when asked; only a test sets it to deny, which also takes back what was granted.
        public bool DenyRequests
        {
            get => m_blnDenyRequests;
            set
            {
                m_blnDenyRequests = value;
                m_dicStatus.Clear();
            }
        }

        /// <summary>
        /// A permission not requested since start, or since DenyRequests was last set, reads as
        /// Unknown here, whereas Plugin.Permissions reports what the device has actually granted.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission prmPermission)
        {
            return Task.FromResult(m_dicStatus.TryGetValue(prmPermission, out var psStatus) ? psStatus : PermissionStatus.Unknown);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] aprmPermissions)
        {
            foreach (var prmPermission in aprmPermissions)
            {
                m_dicStatus[prmPermission] = m_blnDenyRequests ? PermissionStatus.Denied : PermissionStatus.Granted;
            }
            return Task.FromResult(aprmPermissions.ToDictionary(p => p, p => m_dicStatus[p]));
        }
    }
}

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static Version HostVersion => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;

        public static string VersionString => HostVersion.ToString(3);
        public static string BuildString => HostVersion.Build.ToString(CultureInfo.InvariantCulture);
    }
}
