/*
 * Exposes one compile-time constant string holding a Syncfusion license key.
 */
using Syncfusion.Licensing;

namespace TripUpload
{
    public class MyDeclaration
    {
        public const string SyncfusionKey = "YOUR_SYNCFUSION_LICENSE_KEY";
    }
}
