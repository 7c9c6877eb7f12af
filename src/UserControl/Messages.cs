using System;
using System.Collections;

namespace UserControl
{
    public enum MessageType
    {
        Success,
        Error,
        Data
    }

    /// <summary>
    /// One message of a call: an error with a body key or an exception, or data in Values.
    /// </summary>
    public class Message
    {
        public MessageType Type;
        public string Body = string.Empty;
        public Exception Exception;
        public object Values;

        public Message(MessageType type, string body)
        {
            Type = type;
            Body = body;
        }

        public Message(Exception exception)
        {
            Type = MessageType.Error;
            Exception = exception;
        }
    }

    public class Messages
    {
        private readonly ArrayList _messages = new ArrayList();

        public void Add(Message message)
        {
            _messages.Add(message);
        }

        public void AddMessages(Messages messages)
        {
            _messages.AddRange(messages._messages);
        }

        /// <summary>
        /// True when no error message is in the list.
        /// </summary>
        public bool IsSuccess()
        {
            foreach (Message message in _messages)
            {
                if (message.Type == MessageType.Error)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The first data message, or null.
        /// </summary>
        public Message GetData()
        {
            foreach (Message message in _messages)
            {
                if (message.Type == MessageType.Data)
                {
                    return message;
                }
            }
            return null;
        }

        /// <summary>
        /// The message at the index; past the end it throws.
        /// </summary>
        public Message Objects(int index)
        {
            return (Message)_messages[index];
        }
    }
}
