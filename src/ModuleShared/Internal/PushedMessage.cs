using Newtonsoft.Json;
using System;

namespace ModuleShared
{
    public class PushedMessage
    {
        /// <summary>
        /// Create a pushed message notification
        /// </summary>
        /// <param name="source">Uniquely identifiable source of the message</param>
        /// <param name="message">The notification text</param>
        /// <param name="expires">Expire time in seconds. -1 for never expire</param>
        public PushedMessage(string source, string message, int expires = 5, string requiredPermission = null)
        {
            // The parameter names are passed as literal strings and must be kept in step if the
            // parameters are renamed.
            Source = source ?? throw new ArgumentNullException("source");
            Message = message ?? throw new ArgumentNullException("message");
            RequiredPermission = requiredPermission;

            // Any negative value, not only -1, leaves Expires null, so the message never expires.
            // A value of 0 expires as soon as the clock moves past construction.
            if (expires > -1)
                Expires = DateTime.UtcNow.AddSeconds(expires);
        }

        public Guid Id { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Expires, Timestamp and RequiredPermission are left out of JSON. The computed Expired and
        /// AgeMinutes values are serialized in their place.
        /// </summary>
        [JsonIgnore]
        public DateTime? Expires { get; set; }

        [JsonIgnore]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        [JsonIgnore]
        public string RequiredPermission { get; set; }

        public bool Expired
        {
            get
            {
                if (Expires.HasValue)
                    return Expires.Value < DateTime.UtcNow;

                return false;
            }
        }

        public string Source { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Truncates toward zero, so 90 seconds of age reads as 1.
        /// </summary>
        public int AgeMinutes => (int)(DateTime.UtcNow.Subtract(Timestamp).TotalMinutes);

        public override string ToString()
        {
            return $"[{Source}] {Message}";
        }
    }

    public class PushedMessage<T> : PushedMessage
    {
        /// <summary>
        /// Create a pushed message notification
        /// </summary>
        /// <param name="source">Uniquely identifiable source of the message</param>
        /// <param name="message">The notification text</param>
        /// <param name="expires">Expire time in seconds. -1 for never expire</param>
        public PushedMessage(string source, string message, T parameters, int expires = 5, string requiredPermission = null) : base(source, message, expires, requiredPermission)
        {
            Parameters = parameters;
        }

        public T Parameters { get; set; }

        public override string ToString()
        {
            // Null parameters print as "No Parameters" instead of an empty suffix.
            return $"[{Source}] {Message} : {Parameters?.ToString() ?? "No Parameters"}";
        }
    }
}
