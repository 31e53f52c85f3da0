/*
 * Platform contract for reporting the package name and version, and applying an update from bytes.
 */
using System;
namespace TripUpload.PlatformSpecific
{
    public interface IAppUpdate
    {
        bool UpdateCapable { get; }
        string GetPackageName();
        int GetPackageVersion();
        void DoUpdate(Byte[] abytApk);
    }
}
