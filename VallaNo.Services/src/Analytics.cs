/*
 * Sends analytics hits through a MyTracker built in the constructor, and skips each hit while
 * OptOut is true. The constructor reads the OS version from WMI, or from the runtime, and builds a
 * user agent and tracker environment from it. It also sets custom dimension 1 from a certificate
 * check. Every page view, screen view and event passes CustomDimensions along. TrackScreenView
 * stores the screen name on the tracker before it checks OptOut, so MyTracker can write that name
 * onto the parameters it amends.
 */
using VallaNo.Infrastructure.Helpers;
using VallaNo.Services.GoogleAnalytics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Threading.Tasks;

namespace VallaNo.Services
{
    public interface IAnalytics
    {
        Task TrackPageView(string pageView, string url);
        Task TrackScreenView(string screenView);
        Task TrackEvent(string category, string action, string label);
        Task TrackEvent(string category, string action, string label, long value);
    }

    public class Analytics : IAnalytics
    {
        readonly string appName;
        readonly string appVersion;
        readonly string appId;
        readonly string appInstallerId;
        readonly MyTracker Tracker;

        public bool OptOut { get; set; }
        public Dictionary<int, string> CustomDimensions { get; set; }

        /// <summary>
        /// Builds an instance with a built-in tracking id and the name of
        /// CultureInfo.CurrentCulture, not the UI culture.
        /// </summary>
        public static Analytics CreateDefault(string AppName, string AppVersion, bool optOut = false)
        {
            return new Analytics("UA-00000000-0", AppName, AppVersion, System.Globalization.CultureInfo.CurrentCulture.Name, optOut);
        }

        public Analytics(string trackingId, string AppName, string AppVersion, string CultureName, bool optOut = false)
        {
            appName = AppName;
            appVersion = AppVersion;
            appInstallerId = string.Empty;
            appId = string.Empty;

            OptOut = optOut;

            // GetOsVer returns null only when WMI's Version value is not a string; only then is
            // the runtime's version used.
            var osVer = GetOsVer() ?? Environment.OSVersion.Version.ToString();
            // For example, an OS version of 10.0.19045 gives "Microsoft Windows NT 10.0.19045".
            var userAgent = string.Format("Microsoft Windows NT {0}", osVer);
            var os = Environment.OSVersion.Platform.ToString();

            Tracker = new MyTracker(trackingId,
                new NAnalyticsSession(), new GoogleAnalyticsTracker.Simple.SimpleTrackerEnvironment(os, osVer, userAgent),
                AppName, AppVersion, CultureName);

            // The returned task is discarded, so the constructor goes on without waiting for it.
            _ = DRARORO.IsIntranetConnectedAsync(Properties.Settings.Default.IntranetProbeAddress);

            // Dimension 1 is "Corporate" when the certificate check against the configured issuer
            // returns true, else "Generic". The dictionary is public and settable, so callers may
            // replace or extend it.
            CustomDimensions = new Dictionary<int, string> { { 1, DRARORO.HasPrivateRootCertificate(Properties.Settings.Default.PrivateRootIssuer) ? "Corporate" : "Generic" } };
        }

        public async Task TrackPageView(string pageView, string url)
        {
            // OptOut is read on every call, so a change takes effect from the next hit.
            if (!OptOut)
            {
                await Tracker.TrackPageViewAsync(pageView, url, CustomDimensions);
            }
        }

        public async Task TrackScreenView(string screenView)
        {
            // This is set before the opt-out check, so the screen name is kept even when nothing
            // is sent.
            Tracker.CurrentScreenName = screenView;

            if (!OptOut)
            {
                await Tracker.TrackScreenviewAsync(appName, appId: appId, appVersion: appVersion, appInstallerId: appInstallerId, screenName: screenView, customDimensions: CustomDimensions);
            }
        }

        public async Task TrackEvent(string category, string action, string label)
        {
            if (!OptOut)
            {
                // This overload sends 1 as the event value.
                await Tracker.TrackEventAsync(category, action, label, CustomDimensions, null, 1);
            }
        }

        public async Task TrackEvent(string category, string action, string label, long value)
        {
            if (!OptOut)
            {
                await Tracker.TrackEventAsync(category, action, label, CustomDimensions, null, value);
            }
        }

        /// <summary>
        /// Returns the first non-null instance of the given WMI class, or null when the class has
        /// none. WMI errors propagate to the caller.
        /// </summary>
        ManagementObject GetMngObj(string className)
        {
            var wmi = new ManagementClass(className);
            foreach (ManagementObject obj in wmi.GetInstances())
            {
                if (obj != null)
                {
                    return obj;
                }
            }

            return null;
        }

        /// <summary>
        /// No instance, or any exception during the WMI lookup, yields an empty string. A
        /// non-string Version yields null.
        /// </summary>
        string GetOsVer()
        {
            try
            {
                var os = GetMngObj("Win32_OperatingSystem");

                if (os == null)
                {
                    return string.Empty;
                }

                return os["Version"] as string;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
