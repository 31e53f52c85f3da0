/*
 * Declares a platform-specific hook for closing the running app.
 */
namespace TripUpload.Interfaces
{
    public interface IAndroidMethods
    {
        void CloseApp();
    }
}
