/*
 * Holds the channel and message of one send, fixed when built, for handlers of the message
 * service's PeekMessage event.
 */
using System;

using Dalledex.Core;

namespace Dalledex.Message {
    [CompletionStatus(DevelopmentState.Completed)]
    public class PeekMessageEventArgs : EventArgs {
        private Guid _channel;
        private IMessage _message;

        public Guid Channel { get { return _channel; } }
        public IMessage Message { get { return _message; } }

        public PeekMessageEventArgs(Guid channel, IMessage message) {
            _channel = channel;
            _message = message;
        }
    }
}
