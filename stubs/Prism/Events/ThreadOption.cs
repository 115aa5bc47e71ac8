// Stand-in for the Prism library: the thread a subscriber is called on.
namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }
}
