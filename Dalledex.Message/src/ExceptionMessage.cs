/*
 * Wraps an exception so it can be sent through the message service. It renders either as the
 * exception's own message text or as an Error-type InformationMessage under the topic "Errors".
 */
using System;

using Dalledex.Core;

namespace Dalledex.Message {
    [CompletionStatus(DevelopmentState.Completed)]
    public class ExceptionMessage : IMessage {
        private Exception _exception;

        public Exception UnhandledException { get { return _exception; } set { _exception = value; } }

        public ExceptionMessage(Exception exception) {
            this.UnhandledException = exception;
        }

        public override string ToString() {
            return UnhandledException.Message;
        }
        
        public InformationMessage ToInformationMessage() {
            // The exception's Source and Message go on separate lines, with the second line
            // indented by five spaces.
            return new InformationMessage("Errors", 
                                          "Exception received from: " + 
                                          UnhandledException.Source + Environment.NewLine + "     " + 
                                          UnhandledException.Message, InformationMessage.Type.Error);
        }
    }
}
