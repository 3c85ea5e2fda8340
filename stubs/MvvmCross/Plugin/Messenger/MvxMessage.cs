// Small replacement for MvvmCross's messenger message base (MvvmCross is not served by any
// registry), written from this program's calls: 004's messages derive from it with base(sender).
namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
        }
    }
}
