/*
 * Wraps a System.Diagnostics Activity in a disposable scope, so a using block starts the activity
 * and stops it. SetApplicationDescriptor registers a descriptor once. Every activity started after
 * that gets the application version and name attached as baggage. If no descriptor has been set,
 * activities carry no such baggage.
 */
using System.Diagnostics;

namespace TaskManager.Extensions.Diagnostics.Tracing
{
    public class ActivityScope : IDisposable
    {
        private static IDescribeApplication? _describeApplication;
        private readonly Activity _activity;
        
        public static void SetApplicationDescriptor(IDescribeApplication descriptor)
        {
            _describeApplication = descriptor;
        }

        private ActivityScope(string activityName, IDescribeApplication? describeApplication)
        {
            var activity = new Activity(activityName).Start();
            if (describeApplication != null)
            {
                // Baggage is added only when the key is missing. GetBaggageItem also sees values
                // inherited from a parent activity, so a nested scope does not add a second copy.
                if (!string.IsNullOrWhiteSpace(describeApplication.Version) && activity.GetBaggageItem("appVersion") == null)
                {
                    activity.AddBaggage("appVersion", describeApplication.Version);
                }

                if (!string.IsNullOrWhiteSpace(describeApplication.ApplicationName) && activity.GetBaggageItem("appName") == null)
                {
                    activity.AddBaggage("appName", describeApplication.ApplicationName);
                }
            }

            _activity = activity;
        }

        public static ActivityScope Start(string activityName) => new (activityName, _describeApplication);

        public void Dispose() => _activity.Stop();
    }
}
