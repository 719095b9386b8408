using System;

namespace Galbetor.Service
{
    /// <summary>
    /// The connection to the background service that talks to the devices.
    /// </summary>
    public interface IDeamonClient
    {
        /// <summary>
        /// Writes a request and waits up to writeTimeout milliseconds for the service's status
        /// reply; returns that reply, or null when none came in time.
        /// </summary>
        PrimitiveMessage SendMessage(PrimitiveMessage msg, int writeTimeout = 1000);

        /// <summary>Writes a request and returns; its reply comes later as a message.</summary>
        void SendMessageWithoutStatus(PrimitiveMessage msg);

        /// <summary>Every message the service sends: replies, acknowledgements and events.</summary>
        IObservable<PrimitiveMessage> Messages { get; }
    }

    /// <summary>PrimitiveMessage.Method: 0 reads, 1 writes.</summary>
    public enum PIPE_COMMAND_TYPE
    {
        PIPE_GET = 0,
        PIPE_SET = 1,
    }

    /// <summary>PrimitiveMessage.Method: 0 reads, 1 writes.</summary>
    public enum Verb
    {
        Sync = 0,
        Post = 1,
    }

    /// <summary>PrimitiveMessage.Method: 0 reads, 1 writes.</summary>
    public static class HttpVerb
    {
        public const int Get = 0;
        public const int Post = 1;
    }

    /// <summary>PrimitiveMessage.Method: 0 reads, 1 writes.</summary>
    public static class HttpMethod
    {
        public const int Get = 0;
        public const int Post = 1;
    }

    /// <summary>PrimitiveMessage.Method: 0 reads, 1 writes.</summary>
    public static class PipeMethod
    {
        public const int Read = 0;
        public const int Write = 1;
    }
}
