// Stand-in for Unity Gaming Services core and analytics (Unity.Services.Core, Unity.Services.Analytics):
// initialisation, consent-gated data collection and events hold their state; nothing is sent anywhere.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static bool Initialized { get; private set; }

        public static Task InitializeAsync()
        {
            Initialized = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Analytics
{
    public abstract class Event
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public string Name { get; }

        protected Event(string name)
        {
            Name = name;
        }

        protected void SetParameter(string name, object value)
        {
            _parameters[name] = value;
        }

        public virtual void Validate()
        {
        }
    }

    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public bool Collecting { get; private set; }

        public void StartDataCollection()
        {
            Collecting = true;
        }

        public void RecordEvent(Event e)
        {
        }
    }
}
