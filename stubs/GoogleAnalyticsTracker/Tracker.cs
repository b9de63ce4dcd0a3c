// Stand-in for GoogleAnalyticsTracker, written for this project: a plain tracker that sends nothing.
// Each page view, screen view and event is kept, with the parameters a hit would carry, in Hits.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.Interface;
using GoogleAnalyticsTracker.Core.TrackerParameters.Interface;

namespace GoogleAnalyticsTracker.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static int ToUnixTime(this DateTime value)
            => (int)(value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    public class TrackingResult
    {
        public bool Success { get; set; }
        public IDictionary<string, string> Parameters { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Core.Interface
{
    public interface IAnalyticsSession
    {
        string GenerateSessionId();
        string GenerateCacheBuster();
    }

    public interface ITrackerEnvironment
    {
        string OsPlatform { get; }
        string OsVersion { get; }
        string UserAgent { get; }
    }
}

namespace GoogleAnalyticsTracker.Core.TrackerParameters.Interface
{
    public interface IGeneralParameters
    {
        string ApplicationName { get; set; }
        string ApplicationVersion { get; set; }
        string ScreenResolution { get; set; }
        string UserLanguage { get; set; }
        string ScreenName { get; set; }
    }
}

namespace GoogleAnalyticsTracker.Simple
{
    public class SimpleTrackerEnvironment : ITrackerEnvironment
    {
        public SimpleTrackerEnvironment(string osPlatform, string osVersion, string userAgent)
        {
            OsPlatform = osPlatform;
            OsVersion = osVersion;
            UserAgent = userAgent;
        }

        public string OsPlatform { get; }
        public string OsVersion { get; }
        public string UserAgent { get; }
    }

    public class SimpleTracker : IDisposable
    {
        private class GeneralParameters : IGeneralParameters
        {
            public string ApplicationName { get; set; }
            public string ApplicationVersion { get; set; }
            public string ScreenResolution { get; set; }
            public string UserLanguage { get; set; }
            public string ScreenName { get; set; }
        }

        private readonly List<TrackingResult> hits = new List<TrackingResult>();

        public SimpleTracker(string trackingAccount, IAnalyticsSession analyticsSession, ITrackerEnvironment trackerEnvironment)
        {
            TrackingAccount = trackingAccount;
            AnalyticsSession = analyticsSession;
            TrackerEnvironment = trackerEnvironment;
        }

        public string TrackingAccount { get; }
        public IAnalyticsSession AnalyticsSession { get; }
        public ITrackerEnvironment TrackerEnvironment { get; }

        /// <summary>What was tracked, oldest first.</summary>
        public IReadOnlyList<TrackingResult> Hits => hits;

        protected virtual void AmendParameters(IGeneralParameters parameters) { }

        public Task<TrackingResult> TrackPageViewAsync(string pageTitle, string pageUrl, IDictionary<int, string> customDimensions = null)
            => Track("pageview", customDimensions, null, ("dt", pageTitle), ("dp", pageUrl));

        public Task<TrackingResult> TrackScreenviewAsync(string appName, string appId = null, string appVersion = null, string appInstallerId = null,
            string screenName = null, IDictionary<int, string> customDimensions = null)
            => Track("screenview", customDimensions, null, ("an", appName), ("aid", appId), ("av", appVersion), ("aiid", appInstallerId), ("cd", screenName));

        public Task<TrackingResult> TrackEventAsync(string category, string action, string label, IDictionary<int, string> customDimensions = null,
            IDictionary<int, long?> customMetrics = null, long value = 1)
            => Track("event", customDimensions, customMetrics, ("ec", category), ("ea", action), ("el", label), ("ev", value.ToString()));

        private Task<TrackingResult> Track(string type, IDictionary<int, string> dimensions, IDictionary<int, long?> metrics, params (string Key, string Value)[] values)
        {
            var general = new GeneralParameters();
            AmendParameters(general);
            var parameters = new Dictionary<string, string>
            {
                ["t"] = type,
                ["tid"] = TrackingAccount,
                ["cid"] = AnalyticsSession?.GenerateSessionId(),
                ["an"] = general.ApplicationName,
                ["av"] = general.ApplicationVersion,
                ["sr"] = general.ScreenResolution,
                ["ul"] = general.UserLanguage,
                ["cd"] = general.ScreenName,
                ["ua"] = TrackerEnvironment?.UserAgent,
            };
            foreach (var v in values) if (v.Value != null) parameters[v.Key] = v.Value;
            if (dimensions != null) foreach (var d in dimensions) parameters["cd" + d.Key] = d.Value;
            if (metrics != null) foreach (var m in metrics) parameters["cm" + m.Key] = m.Value?.ToString();
            // In this stub Success is always true, because no request is sent. The library's
            // tracker reports the outcome of its HTTP request instead.
            var result = new TrackingResult { Success = true, Parameters = parameters };
            lock (hits) hits.Add(result);
            return Task.FromResult(result);
        }

        public void Dispose() { }
    }
}
