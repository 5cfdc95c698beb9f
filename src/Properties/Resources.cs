using System.Drawing;

namespace QuataLix.Client.Properties
{
    /// <summary>
    /// The tray icons, embedded from Resources\*.ico (plain one-colour placeholders). Each is loaded
    /// once, so the same icon is always the same object.
    /// </summary>
    internal class Resources
    {
        internal static Icon 离线 { get; } = Load("离线");
        internal static Icon 在线 { get; } = Load("在线");
        internal static Icon 出口网关 { get; } = Load("出口网关");

        private static Icon Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name + ".ico"))
            {
                return new Icon(stream);
            }
        }
    }
}
