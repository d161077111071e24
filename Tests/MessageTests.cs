/*
 * Tests the message service plugin. It covers per-channel subscribers for one message type, a
 * PeekMessage event that sees every send, and unsubscribing, including from inside a callback. It
 * also covers scheduled delivery, which the test waits for by pumping the Windows Forms message
 * queue, and what a disposed service does. Finally it checks the text writer, which turns written
 * text into one information message per line, and how exceptions convert to messages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dalledex.Message;
using Xunit;

namespace Dalledex.Tests
{
    public class MessageTests : TempFolder
    {
        /// <summary>
        /// Three fresh channel ids, shared by every test in this class.
        /// </summary>
        static readonly Guid Channel = Guid.NewGuid(), Other = Guid.NewGuid(), Nobody = Guid.NewGuid();

        /// <summary>
        /// The plugin is loaded by its assembly-qualified type name at stage 0.
        /// </summary>
        IMessageService StartService()
        {
            IMessageService service = Start("<Core><Plugins Stage='0'><Plugin>" + typeof(MessageServicePlugin).AssemblyQualifiedName +
                "</Plugin></Plugins></Core>").GetService<IMessageService>();
            Assert.NotNull(service);
            return service;
        }

        [Fact]
        public void MessagesReachTheCallbacksOfTheirChannel()
        {
            IMessageService service = StartService();
            List<string> received = new List<string>();
            List<Guid> peeked = new List<Guid>();
            service.Subscribe<InformationMessage>(Channel, (channel, message) => received.Add("first " + message.Message));
            service.Subscribe<InformationMessage>(Channel, (channel, message) => received.Add("second " + message.Message));
            service.Subscribe<InformationMessage>(Other, (channel, message) => received.Add("other " + message.Message));
            service.PeekMessage += (sender, e) => peeked.Add(e.Channel);

            service.Send(Channel, new InformationMessage("topic", "hi"));
            service.Send(Nobody, new InformationMessage("topic", "lost"));
            // Callbacks run in subscription order, the Other subscriber is never called, and a
            // send to a channel nobody subscribes to still raises PeekMessage.
            Assert.Equal(new[] { "first hi", "second hi" }, received);
            Assert.Equal(new[] { Channel, Nobody }, peeked);

            service.Subscribe<InformationMessage>(Nobody, (channel, message) => { throw new InvalidOperationException("callback failed"); });
            // An exception thrown by a callback reaches the caller of Send with its original
            // message.
            Assert.Equal("callback failed", Assert.Throws<InvalidOperationException>(() => service.Send(Nobody, new InformationMessage("topic", "x"))).Message);
        }

        [Fact]
        public void UnsubscribeStopsACallback()
        {
            IMessageService service = StartService();
            int calls = 0;
            MessageHandler<InformationMessage> callback = (channel, message) => calls++;
            service.Subscribe(Channel, callback);
            service.Unsubscribe(Channel, callback);
            service.Send(Channel, new InformationMessage("topic", "hi"));
            Assert.Equal(0, calls);

            // Unsubscribing a callback that is not subscribed throws ArgumentException, even when
            // the channel has other subscribers.
            Assert.Throws<ArgumentException>(() => service.Unsubscribe(Channel, callback));
            service.Subscribe<InformationMessage>(Channel, (channel, message) => { });
            Assert.Throws<ArgumentException>(() => service.Unsubscribe(Channel, callback));

            List<string> received = new List<string>();
            MessageHandler<InformationMessage> once = null;
            // The "once" callback removes itself while a message is being delivered. The "after"
            // callback still receives message 1, and only "after" receives message 2.
            once = (channel, message) => { received.Add("once " + message.Message); service.Unsubscribe(Other, once); };
            service.Subscribe(Other, once);
            service.Subscribe<InformationMessage>(Other, (channel, message) => received.Add("after " + message.Message));
            service.Send(Other, new InformationMessage("topic", "1"));
            service.Send(Other, new InformationMessage("topic", "2"));
            Assert.Equal(new[] { "once 1", "after 1", "after 2" }, received);
        }

        [Fact]
        public void ScheduledMessagesGoOutOnceDueEarliestFirst()
        {
            IMessageService service = StartService();
            List<string> received = new List<string>();
            List<bool> onTime = new List<bool>();
            DateTime now = DateTime.Now;
            DateTime early = now.AddMilliseconds(200), late = now.AddMilliseconds(400);
            service.Subscribe<InformationMessage>(Channel, (channel, message) =>
            {
                received.Add(message.Message);
                onTime.Add(DateTime.Now >= (message.Message == "early" ? early : late));
            });

            // The messages are sent in the reverse order of their due times, and neither arrives
            // during Send.
            service.Send(Channel, new InformationMessage("topic", "late"), late);
            service.Send(Channel, new InformationMessage("topic", "early"), early);
            Assert.Empty(received);

            DateTime giveUp = now.AddSeconds(10);
            // The loop pumps the Windows Forms queue while waiting and gives up after 10 seconds,
            // so a missing delivery fails the test instead of hanging it.
            while (received.Count < 2 && DateTime.Now < giveUp)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.Equal(new[] { "early", "late" }, received);
            // Each message must arrive no earlier than its due time.
            Assert.Equal(new[] { true, true }, onTime);
        }

        [Fact]
        public void ADisposedServiceIgnoresSendsAndRefusesSubscribers()
        {
            IMessageService service = StartService();
            int calls = 0;
            service.Subscribe<InformationMessage>(Channel, (channel, message) => calls++);
            ((IDisposable)service).Dispose();

            // After Dispose, Send is silently ignored while Subscribe throws
            // ObjectDisposedException.
            service.Send(Channel, new InformationMessage("topic", "hi"));
            Assert.Equal(0, calls);
            Assert.Throws<ObjectDisposedException>(() => service.Subscribe<InformationMessage>(Channel, (channel, message) => { }));
        }

        [Fact]
        public void TheTextWriterSendsOneMessagePerLine()
        {
            IMessageService service = StartService();
            List<InformationMessage> received = new List<InformationMessage>();
            service.Subscribe<InformationMessage>(Channel, (channel, message) => received.Add(message));
            MessageServiceTextWriter writer = new MessageServiceTextWriter(service, Channel, "Log", InformationMessage.Type.Warning);

            // The writer holds text until a newline. "hel" and 'l' send nothing, "o" plus a
            // newline completes "hello", and WriteLine completes "world".
            writer.Write("hel");
            writer.Write('l');
            Assert.Empty(received);
            writer.Write("o" + Environment.NewLine + "wor");
            writer.WriteLine("ld");
            // An information message formats as "[topic] message", and each one carries the type
            // given to the writer.
            Assert.Equal(new[] { "[Log] hello", "[Log] world" }, received.ConvertAll(m => m.ToString()));
            Assert.Equal(InformationMessage.Type.Warning, received[1].MessageType);

            // Converting an exception gives the topic "Errors" and the Error type. The message
            // shows the source, then the exception's own message on the next line, indented.
            InformationMessage error = new ExceptionMessage(new InvalidOperationException("broken") { Source = "Parser" }).ToInformationMessage();
            Assert.Equal("Errors", error.Topic);
            Assert.Equal(InformationMessage.Type.Error, error.MessageType);
            Assert.Equal("Exception received from: Parser" + Environment.NewLine + "     broken", error.Message);
        }
    }
}
