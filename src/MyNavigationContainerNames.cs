/*
 * Defines one string constant naming the main navigation container.
 */
namespace TripUpload
{
    public class MyNavigationContainerNames
    {
        public const string MainContainer = "MainContainer";
    }
}
