/*
 * Supplies the session values required by IAnalyticsSession. The session id is the system drive's
 * volume serial number, or a new GUID when that lookup fails, so it stays the same across runs on
 * one machine while WMI works. Each construction also increments the persisted sessions count and
 * saves it. The visit-time methods all report the current UTC time in Unix seconds.
 */
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.Interface;
using VallaNo.Services.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Management;

namespace VallaNo.Services
{
    public class NAnalyticsSession : IAnalyticsSession
    {
        protected string SessionId { get; set; }
        protected string Cookie { get; set; }
        protected int SessionCount { get; set; }

        public NAnalyticsSession()
        {
            SessionId = GetUniqueVisitorId();
            SessionCount = GetSessionCount();
        }

        protected virtual string GetUniqueVisitorId()
        {
            return GetMachineId();
        }

        protected virtual int GetFirstVisitTime()
        {
            return DateTime.UtcNow.ToUnixTime();
        }

        protected virtual int GetPreviousVisitTime()
        {
            return DateTime.UtcNow.ToUnixTime();
        }

        protected virtual int GetCurrentVisitTime()
        {
            return DateTime.UtcNow.ToUnixTime();
        }

        protected virtual int GetSessionCount()
        {
            var settings = Settings.Default;

            // The count starts from its default of 0, so the first session returns 1. It is saved
            // at once after each increment.
            settings.sessions = settings.sessions + 1;
            Settings.Default.Save();
            return Settings.Default.sessions;
        }

        public virtual string GenerateSessionId()
        {
            // The constructor already sets SessionId, so this branch runs only when
            // GetUniqueVisitorId is overridden to return null.
            if (SessionId == null)
            {
                SessionId = Guid.NewGuid().ToString();
            }

            return SessionId;
        }

        public virtual string GenerateCacheBuster()
        {
            // Seeded from the low 32 bits of the tick count. Next's upper bound is exclusive, so
            // the result is a nine-digit number from 100000000 to 999999998.
            var rand = new Random((int)DateTime.UtcNow.Ticks);
            int buster = rand.Next(100000000, 999999999);
            return buster.ToString(CultureInfo.InvariantCulture);
        }

        private string GetMachineId()
        {
            try
            {
                // For a system directory on drive C, GetPathRoot gives C:\ and trimming the
                // backslash leaves C:, the form WMI uses for DeviceID.
                var driveLetter = Path.GetPathRoot(Environment.SystemDirectory).Trim('\\');

                if (!string.IsNullOrEmpty(driveLetter))
                {
                    var drive = new ManagementObject("win32_logicaldisk.deviceid='" + driveLetter + "'");
                    drive.Get();
                    return drive["VolumeSerialNumber"].ToString();
                }
            }
            catch (Exception)
            {
            }

            // Reached when there is no drive letter or any WMI step throws; in that case the id
            // changes on every run.
            return Guid.NewGuid().ToString();
        }
    }
}
