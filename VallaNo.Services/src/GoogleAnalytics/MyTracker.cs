/*
 * Extends SimpleTracker so that hits carry application details captured once in the constructor.
 * They also carry whatever screen name was last set on CurrentScreenName. AmendParameters writes
 * these values onto the general parameters and then runs the base amendment.
 */
using GoogleAnalyticsTracker.Core.Interface;
using GoogleAnalyticsTracker.Core.TrackerParameters.Interface;
using GoogleAnalyticsTracker.Simple;
using System.Globalization;
using System.Net;
using System.Windows;

namespace VallaNo.Services.GoogleAnalytics
{
    public class MyTracker : SimpleTracker
    {
        readonly string AppVersion;
        readonly string AppName;
        readonly string HostName;
        readonly string CultureName;
        readonly string ScreenResolution;

        /// <summary>
        /// Analytics.TrackScreenView sets this; it stays null until first set.
        /// </summary>
        public string CurrentScreenName { get; set; }

        public MyTracker(string trackingAccount, IAnalyticsSession analyticsSession, ITrackerEnvironment trackerEnvironment, string appName, string appVersion, string cultureName) : base(trackingAccount, analyticsSession, trackerEnvironment)
        {
            AppVersion = appVersion;
            AppName = appName;
            HostName = Dns.GetHostName();
            // Takes the primary screen width and height from WPF; for example, 1920 and 1080 give
            // "1920x1080".
            ScreenResolution = string.Format("{0}x{1}", SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            CultureName = string.IsNullOrEmpty(cultureName) ? CultureInfo.CurrentCulture.Name : cultureName;
        }

        protected override void AmendParameters(IGeneralParameters parameters)
        {
            parameters.ApplicationName = AppName;
            parameters.ApplicationVersion = AppVersion;
            parameters.ScreenResolution = ScreenResolution;
            parameters.UserLanguage = CultureName;
            parameters.ScreenName = CurrentScreenName;

            // The base amendment runs after these assignments, so any value it also assigns
            // replaces the one set here.
            base.AmendParameters(parameters);
        }
    }
}
