/*
 * Carries a text with a topic and a severity type. The two-argument constructor sets the type to
 * General, and all three values can be changed afterwards through their properties.
 */
using Dalledex.Core;

namespace Dalledex.Message {
    [CompletionStatus(DevelopmentState.Completed)]
    public class InformationMessage : IMessage {
        [CompletionStatus(DevelopmentState.Completed)]
        public enum Type {
            General,
            Information,
            Question,
            Warning,
            Error
        }

        private string _message;
        private string _topic;
        private Type _messageType;

        public string Message { get { return _message; } set { _message = value; } }
        public string Topic { get { return _topic; } set { _topic = value; } }
        public Type MessageType { get { return _messageType; } set { _messageType = value; } }

        public InformationMessage(string topic, string message) {
            this._messageType = Type.General; 
            this._message = message;
            this._topic = topic;
        }

        public InformationMessage(string topic, string message, Type type) {
            _messageType =  type; 
            this._message = message;
            this._topic = topic;
        }

        /// <summary>
        /// The topic is shown in square brackets before the text, so topic "Errors" with message
        /// "disk full" renders as "[Errors] disk full".
        /// </summary>
        public override string ToString() {
            return "[" + Topic + "] " + this.Message;
        }
    }
}
