using System.Collections.Generic;

namespace cyviDor.Services
{
    public interface IFirebaseAnalyticsService
    {
        // Review Link to Firebase Documentation for logging events
        // https://firebase.google.com/docs/analytics/events
        void LogEvent(string eventId);
        /// <summary>
        /// One name-value pair; the dictionary overload carries several, all as strings.
        /// </summary>
        void LogEvent(string eventId, string paramName, string value);
        void LogEvent(string eventId, IDictionary<string, string> parameters);
        void SetUserId(string userId);
    }
}
