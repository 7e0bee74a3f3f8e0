namespace PellaLor.Common.Threading
{
    /// <summary>
    /// An event bus where handlers subscribe by tag and events are fired by tag
    /// </summary>
    public interface IEventPool
    {
    }
}
