/*
 * Turns text written to a TextWriter into messages: each completed line is sent on one channel of
 * an IMessageService as an InformationMessage with a fixed topic and type. Text with no line break
 * yet is held in a StringBuilder until a later write completes the line. Write(char) and
 * WriteLine(string) both pass through Write(string), so all splitting happens there.
 */
using System;
using System.IO;
using System.Text;

namespace Dalledex.Message {
    [Dalledex.Core.CompletionStatus(Dalledex.Core.DevelopmentState.Completed)]
    public class MessageServiceTextWriter : TextWriter {
        private IMessageService _service;
        private Guid _channel;
        private string _topic;
        private InformationMessage.Type _type;

        /// <summary>
        /// Null whenever nothing is buffered; concatenating a null builder with a string yields
        /// just the string.
        /// </summary>
        private StringBuilder _builder;

        public MessageServiceTextWriter(IMessageService service, Guid channel, string topic, InformationMessage.Type type) {
            this._service = service;
            this._channel = channel;
            this._topic   = topic;
            this._type    = type;
        }

        public override void Write(char value) {
            Write(value.ToString());
        }

        public override void Write(string value) {
            // Contains throws on null, so Write(null) raises ArgumentNullException rather than
            // writing nothing. The buffered text is checked with the new piece too, so a newline
            // written in pieces, such as "\r" then "\n", still ends the line.
            if(value.Contains(Environment.NewLine) || (_builder + value).Contains(Environment.NewLine)) {
                string remaining;
                int index;
                if(_builder != null) {
                    _builder.Append(value);
                    remaining = _builder.ToString();
                    _builder = null;
                } else
                    remaining = value;

                // Example with "\r\n" as the newline: buffer "ab" plus written "c\r\nd" gives
                // "abc\r\nd", which sends "abc" and keeps "d".
                while(remaining.Contains(Environment.NewLine)) {
                    index = remaining.IndexOf(Environment.NewLine);

                    string message = remaining.Substring(0, index);
                    remaining = remaining.Substring(index + Environment.NewLine.Length);
                    // Two newlines in a row send a message with empty text.
                    _service.Send(_channel, new InformationMessage(_topic, message, _type));
                }

                // A write that ends exactly on a newline leaves _builder null, so nothing is
                // carried over.
                if(remaining.Length > 0)
                    _builder = new StringBuilder(remaining);
            } else
                Buffer(value);
        }

        public override void WriteLine(string value) {
            Write(value + Environment.NewLine);
        }

        public override Encoding Encoding { get { return Encoding.Default; } }

        private void Buffer(string text) {
            if(_builder == null) _builder = new StringBuilder();
            _builder.Append(text);
        }
    }
}
