/*
 * Holds one shared, read-only array of button labels for message boxes.
 */
namespace MayonakaMayoiga
{
    class Common
    {
        public static string[] MsgButton { get { return msgButton; } }
        private static readonly string[] msgButton = { "OK" };
    }
}
