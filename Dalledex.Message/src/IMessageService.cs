using System;

using Dalledex.Core;

namespace Dalledex.Message {
    /// <summary>
    /// 	Describes a common interface for sending, and subscribing to messages, by channel.
    /// </summary>
    [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
    public interface IMessageService {
        /// <summary>
        /// 	Allows a object to respond to a messages being sent to a particular channel.
        /// </summary>
        /// <typeparam name="T">The type of the message.</typeparam>
        /// <param name="channel">
        /// 	The <c>Guid</c> identifier of a channel on which the messages will be sent.
        /// </param>
        /// <param name="callback">
        /// 	The callback method which will be called each time a message is placed on the channel.
        /// </param>
        void Subscribe<T>(Guid channel, MessageHandler<T> callback) where T:IMessage;
        
        /// <summary>
        /// 	Stop a particular callback from receiving messages from a channel.
        /// </summary>
        /// <typeparam name="T">The type of the message.</typeparam>
        /// <param name="channel">
        /// 	The <c>Guid</c> identifier of channel from which the callback is to be listening.
        /// </param>
        /// <param name="callback">
        /// 	The callback method which will be called each time a message is placed on the channel.
        /// </param>
        void Unsubscribe<T>(Guid channel, MessageHandler<T> callback) where T:IMessage;

        /// <summary>
        /// 	Allows a message to be sent on a channel.
        /// </summary>
        /// <typeparam name="T">The type of the message.</typeparam>
        /// <param name="channel">
        /// 	The <c>Guid</c> identifier of the channel on which to send the message.
        /// </param>
        /// <param name="message">The message being sent.</param>
        void Send<T>(Guid channel, T message) where T:IMessage;

        /// <summary>
        /// 	Allows a message to be sent on a channel at a specified time.
        /// </summary>
        /// <typeparam name="T">The type of the message.</typeparam>
        /// <param name="channel">
        /// 	The <c>Guid</c> identifier of the channel on which to send the message.
        /// </param>
        /// <param name="message">The message being sent.</param>
        /// <param name="time">The time at which the message should be sent.</param>
        void Send<T>(Guid channel, T message, DateTime time) where T:IMessage;

        /// <summary>
        /// 	Allows objects to peek at the messages being sent on the service.
        /// </summary>
        event EventHandler<PeekMessageEventArgs> PeekMessage;
    }
    
    /// <summary>
    /// 	Delegate definition of the callback method which will be called when a message is sent
    /// 	through the <see cref="IMessageService"/> object.
    /// </summary>
    /// <typeparam name="T">The type of the message.</typeparam>
    /// <param name="channel">
    /// 	The <c>Guid</c> identifier of the channel on which the message was received,
    /// 	in case the receiver is listening on multiple channels.
    /// </param>
    /// <param name="message">The message received.</param>
    [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
    public delegate void MessageHandler<T>(Guid channel, T message) where T:IMessage;
}
