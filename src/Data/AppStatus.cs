/*
 * Lists five client connection states; a default-initialized value is Offline.
 */
namespace QuataLix.Client.Data
{
    public enum AppStatus
    {
        Offline, Online, Dropped, Gateway, Disconnected
    }
}
