using System;
using System.Windows.Forms;

using System.Collections.Generic;

using Dalledex.Core;
using Dalledex.Collections;

namespace Dalledex.Message {
    /// <summary>
    /// 	<para>
    /// 	This service manages the sending and receiving of messages in Dalledex.
    /// 	</para>
    /// </summary>
    /// <remarks>
    /// 	<para>
    /// 	This uses a channel notation, which is <c>Guid</c> based on which a message will be sent.
    /// 	When an object subscribes be way of the <see cref="Subscribe"/> method, they will receive all
    /// 	messages sent on that channel.
    /// 	</para>
    /// 	<para>
    /// 	The message sent must extend the <c>IMessage</c> interface, this is an empty interface which is
    /// 	helpful in ensuring a good decoupling between messages and any subscribers to those messages.
    /// 	</para>
    /// </remarks>
    [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
    public class MessageService : IMessageService, IDisposable {
        #region Structures
        /// <summary>
        /// One pending scheduled send; Time is compared against DateTime.Now, so it is read as
        /// local time.
        /// </summary>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        private struct MessageToSend {
            public DateTime Time;
            public Guid Channel;
            public IMessage Message;

            public MessageToSend(DateTime time, Guid channel, IMessage message) {
                this.Time 		= time;
                this.Channel 	= channel;
                this.Message 	= message;
            }
        }
        #endregion
        #region Comparers
        /// <summary>
        /// Orders scheduled sends by Time only, so the queue head is always the earliest due
        /// message; ties have no defined order.
        /// </summary>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        private struct MessageToSendComparer : IComparer<MessageToSend> {
            public int Compare(MessageToSend a, MessageToSend b) {
                return a.Time.CompareTo(b.Time);
            }
        }
        #endregion

        /// <summary>
        /// Poll period in milliseconds for scheduled messages, so a scheduled send can fire up to
        /// about this much after its time.
        /// </summary>
        private const int _timerInterval = 55;

        /// <summary>
        /// Channel to subscribers; a channel key exists only while it has at least one callback, as
        /// Unsubscribe removes empty lists.
        /// </summary>
        private Dictionary<Guid, List<Delegate>> _callbacks;
        private PriorityQueue<MessageToSend> _scheduledMessages;
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread that created it, so scheduled sends run
        /// there and only while that thread pumps messages.
        /// </summary>
        private Timer _timer;
        private bool _disposed;

        /// <summary>
        ///     <para>
        ///         Initializes a new instance of <see cref="MessageService"/> for use in a Dalledex service container.
        ///     </para>
        /// </summary>
        public MessageService() {
            _callbacks		       = new Dictionary<Guid, List<Delegate>>();
            _scheduledMessages     = new PriorityQueue<MessageToSend>(new MessageToSendComparer());
            _timer			       = new Timer();
            _timer.Interval        = _timerInterval;
            _timer.Enabled         = false;
            // The timer stays off until the first scheduled message arrives; SendAtTime enables it
            // and Update disables it once the queue empties.
            _timer.Tick += Update;
        }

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
        /// <exception cref="ObjectDisposedException">
        ///     This method will throw an <see cref="ObjectDisposedException"/> if the
        ///     object is already disposed.
        /// </exception>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        public void Subscribe<T>(Guid channel, MessageHandler<T> callback) where T:IMessage {
            if(_disposed)
                throw new ObjectDisposedException("MessageService");

            List<Delegate> delegates;

            // The first subscriber on a channel creates its list; subscribing the same callback
            // twice adds it twice and it is then called twice per message.
            if(! _callbacks.TryGetValue(channel, out delegates))
                _callbacks.Add(channel, delegates = new List<Delegate>());

            delegates.Add(callback);
        }

        /// <summary>
        ///     Allows a channel to be unsubscribed from a particular callback.
        /// </summary>
        /// <typeparam name="T">The message type which is being sent.</typeparam>
        /// <param name="channel">
        ///     The channel which is message is being sent one, which we wish to stop
        ///     receiving messages from.
        /// </param>
        /// <param name="callback">
        ///     The method being removed as a callback.
        /// </param>
        /// <exception cref="ObjectDisposedException">
        ///     This method will throw an <see cref="ObjectDisposedException"/> if the
        ///     object is already disposed.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     This method will throw an <see cref="ArgumentException"/> if the
        ///     channel has not been created or if the callback has not been subscribed
        ///     to that channel
        /// </exception>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        public void Unsubscribe<T>(Guid channel, MessageHandler<T> callback) where T:IMessage {
            if(_disposed)
                throw new ObjectDisposedException("MessageService");

            List<Delegate> delegates = null;

            if(! _callbacks.TryGetValue(channel, out delegates))
                throw new ArgumentException("Unsubscribe called on channel which has not been created. [" + channel.ToString() + "]", "channel");

            // Remove drops only the first matching entry, so a callback subscribed twice must be
            // unsubscribed twice.
            if(! delegates.Remove(callback))
                throw new ArgumentException("Unsubscribe called on unsubscribed channel. [" + channel.ToString() + "]", "channel");

            // Dropping the empty list keeps ContainsKey in SendMessage meaning "has subscribers".
            if(delegates.Count == 0)
                _callbacks.Remove(channel);
        }

        /// <summary>
        /// 	Allows a message to be sent on a channel.
        /// </summary>
        /// <typeparam name="T">The type of the message.</typeparam>
        /// <param name="channel">
        /// 	The <c>Guid</c> identifier of the channel on which to send the message.
        /// </param>
        /// <param name="message">The message being sent.</param>
        /// <remarks>
        /// 	The message is passed to the registered callbacks immediately. Any exception
        /// 	thrown by a callback is rethrown to the sender.
        /// </remarks>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        public void Send<T>(Guid channel, T message) where T:IMessage {
            // After disposal, sends are silently ignored rather than throwing, unlike Subscribe
            // and Unsubscribe.
            if(_disposed)
                return;

            SendMessage(channel, message);
        }
        
        /// <summary>
        ///     Sends a message over a channel at a specified time.
        /// </summary>
        /// <typeparam name="T">The message type being sent.</typeparam>
        /// <param name="channel">The channel on which the message is being sent.</param>
        /// <param name="message">
        ///     The message being sent. The <c>IMessage</c> type is an empty interface, which 
        ///     is used because this service allows any type of message to be sent, and uses the
        ///     delegates to indicate what message should be listened too.
        /// </param>
        /// <param name="time">The time the message should be sent.</param>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        public void Send<T>(Guid channel, T message, DateTime time) where T:IMessage {
            if(_disposed)
                return;

            // A time already in the past is still queued and goes out on the next timer tick,
            // never synchronously.
            SendAtTime(channel, message, time);
        }

        #region IMessageService Implementation
        /// <summary>
        /// 	Allows objects to peek at the messages being sent on the service.
        /// </summary>
        public event EventHandler<PeekMessageEventArgs> PeekMessage;
       
        #endregion
        #region Dispose Pattern
        /// <summary>
        ///     Destructor which is declared to ensure that <see cref="M:Dispose"/>
        ///     is called.
        /// </summary>
        /// <remarks>
        ///     Destructors in C# are translated to a <c>Finalize</c> method by
        ///     the underlying system.
        /// </remarks>
        ~MessageService() {
            Dispose(false);
        }
        
        /// <summary>
        /// 	Implementation of IDisposable.<see cref="M:System.IDisposable.Dispose"/>
        /// </summary>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Both paths run the same cleanup, including from the finalizer.
        /// </summary>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        protected virtual void Dispose(bool disposing) {
            if(disposing) {
            }
            
            _timer.Enabled = false;
            _timer.Dispose();
            
            _disposed = true;
        }
        #endregion

        #region Message Handling
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        private void Update(object sender, EventArgs e) {
            // Drains every message that is already due in one tick; returns with the timer left
            // running as soon as the head is still in the future.
            while(_scheduledMessages.Count > 0) {
                // Only the head needs checking because the queue is ordered by time.
                if(_scheduledMessages.Peek().Time <= DateTime.Now) {
                    MessageToSend next = _scheduledMessages.Dequeue();
                    
                    // Send the message
                    SendMessage(next.Channel, next.Message);
                    
                    // If a callback throws, the exception leaves this loop and the timer stays
                    // enabled, so the remaining messages are retried on later ticks.
                    if(_scheduledMessages.Count == 0)
                        break;

                } else 
                    return;
            }
            
            // Reached only when the queue is empty; SendAtTime turns the timer back on with the
            // next scheduled message.
            _timer.Enabled = false;
        }

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        private void SendAtTime(Guid channel, IMessage message, DateTime when) {
            MessageToSend newMessage = new MessageToSend(when, channel, message);
            
            // Enabled only on the empty to non-empty transition, since an existing non-empty queue
            // implies the timer is already running.
            if(_scheduledMessages.Count == 0)
                _timer.Enabled = true;

            _scheduledMessages.Enqueue(newMessage);
        }

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        private void SendMessage(Guid channel, IMessage message) {
            // Observers see every message, including messages on channels that have no
            // subscribers, and they see it before any subscriber does.
            if(PeekMessage != null)
                PeekMessage(this, new PeekMessageEventArgs(channel, message));

            // No Callbacks
            if(! _callbacks.ContainsKey(channel))
                return;
            
            // Go through a copy of the callbacks, so a callback may subscribe or unsubscribe on
            // this channel while the message is delivered
            foreach(Delegate callback in _callbacks[channel].ToArray()) {
                // Reflection failures for an individual callback are swallowed so that the
                // remaining subscribers still get the message.
                try {
                    // DynamicInvoke lets one list hold MessageHandler<T> for differing T; a
                    // message whose type does not match the handler's T fails here with an
                    // ArgumentException, which is not caught.
                    callback.DynamicInvoke(channel, message);
                }
                catch(System.MemberAccessException) {
                }
                catch(System.Reflection.TargetException) {
                    // This exception is thrown if the subscriber method is an instance method and target for the instance is null
                    // and if the method is not declared or  inherited by target.
                }
                catch(System.Reflection.TargetInvocationException e) {
                    // throw the inner exception
                    throw e.InnerException;
                }
            }
        }
        #endregion
    }
}
