using Dalledex.Core;

namespace Dalledex.Message {
    /// <summary>
    ///     The empty interface that every message sent through the <see cref="IMessageService"/>
    ///     extends, which keeps messages decoupled from their subscribers.
    /// </summary>
    [CompletionStatus(DevelopmentState.Completed)]
    public interface IMessage {
    }
}
