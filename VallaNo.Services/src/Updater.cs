/*
 * Checks a JSON update feed and hands any update to AutoUpdater.exe, which must sit beside the
 * application. GetUpdateInfo fetches and parses the feed and returns null on any failure.
 * CheckForUpdates compares the feed version with the running assembly's version and asks the user.
 * It records the answer through IAnalytics when one is given, then launches the updater and shuts
 * the WPF application down. The updater runs elevated when the install folder is not writable.
 * Silent suppresses the no-update and failure messages, but not the update prompt.
 */
using VallaNo.Services.Updates;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace VallaNo.Services
{
    public class Updater
    {
        /// <summary>
        /// These three properties read Application.ResourceAssembly, so they depend on it being
        /// set.
        /// </summary>
        public static string AppName
        {
            get
            {
                return Application.ResourceAssembly.ManifestModule.Assembly.GetName().Name;
            }
        }

        public static string FileName
        {
            get
            {
                return Application.ResourceAssembly.ManifestModule.Name;
            }
        }

        public static string CurrentDirectory
        {
            get
            {
                return Path.GetDirectoryName(Application.ResourceAssembly.ManifestModule.Assembly.Location);
            }
        }

        public static async Task<UpdateInfo> GetUpdateInfo(string serviceURI)
        {
            UpdateInfo ui = null;

            try
            {
                // Adds TLS 1.1 and 1.2 to whatever protocols are already enabled; this setting
                // applies to the whole process.
                ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                using (var client = new HttpClient())
                {
                    // The body is parsed whatever the status code. A body that fails to
                    // deserialize throws, and the method returns null.
                    var response = await client.GetAsync(serviceURI);
                    var jsonresult = await response.Content.ReadAsStringAsync();

                    ui = JsonConvert.DeserializeObject<UpdateInfo>(jsonresult);
                }
            }
            catch (Exception)
            {
                // Nothing to do. Simply return null
            }

            return ui;
        }

        public static async Task CheckForUpdates(string serviceURI, ILocalizerService localizerService, IAnalytics analytics = null, bool Silent = true)
        {
            // Auto Update
            // Use the location of ninja to find the Autoupdater Location.
            var updaterExe = Path.Combine(CurrentDirectory, "AutoUpdater.exe");

            // Without the updater beside the app, nothing is checked and no message is shown, even
            // when Silent is false.
            if (!File.Exists(updaterExe))
                return;

            try
            {
                // A null result makes info.ServerVersion throw. That lands in the catch below,
                // which shows the unreachable-server message when not silent.
                UpdateInfo info = await GetUpdateInfo(serviceURI);

                // Get the current Semantic version of this application.
                var thisVersion = Application.ResourceAssembly.ManifestModule.Assembly.GetName().Version;

                // There is a new update available 
                if (info.ServerVersion > thisVersion)
                {
                    if (MessageBox.Show(string.Format(localizerService.GetLocalizedValue<string>("Updater_NewVersionAvailableDescription"), AppName),
                                                          "VallaNo",
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (analytics != null)
                            await analytics.TrackEvent("VallaNo", "Update", "Accepted");

                        var vallaNoexe = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                        // Quotes are removed so the values cannot end the quoted arguments early.
                        // Spaces in the release notes address become %20 because that argument is
                        // passed without quotes.
                        var updateURL = info.ReleaseNotesUri?.Replace("\"", string.Empty).Replace(" ", "%20");
                        // Only the first update file is passed, and an empty array throws into the
                        // catch below. A trailing backslash is trimmed because, before a closing
                        // quote, it would escape that quote in Windows argument parsing.
                        var updateURLs = info.UpdateFiles[0]?.Replace("\"", string.Empty).TrimEnd('\\');
                        var releaseVersion = info.ServerVersion.ToString();
                        // The updater receives, in order: current version, feed version, release
                        // notes address, update file, install directory and the entry executable's
                        // file name.
                        var arguments = string.Format("{0} {1} {2} \"{3}\" \"{4}\" \"{5}\"", thisVersion, releaseVersion, updateURL, updateURLs, CurrentDirectory, vallaNoexe);
                        ProcessStartInfo start = new ProcessStartInfo(updaterExe, arguments);

                        // Enable elevation request for directories that require it.
                        try
                        {
                            // Creating and deleting a probe file tests write access to the install
                            // folder. Any failure switches the launch to the runas verb.
                            FileInfo fi = new FileInfo(Path.Combine(Path.GetDirectoryName(Application.ResourceAssembly.ManifestModule.Assembly.Location), "WriteTest.txt"));
                            fi.Create().Close();
                            fi.Delete();
                        }
                        catch
                        {
                            start.Verb = "runas";
                        }

                        // Launch the updater
                        Process.Start(start);
                        // Invoke runs the shutdown on the application's dispatcher thread,
                        // whichever thread reaches this line.
                        Application.Current.Dispatcher.Invoke(new Action(() => { Application.Current.Shutdown(); }));
                    }
                    else if (analytics != null)
                    {
                        await analytics.TrackEvent("VallaNo", "Update", "Refused");
                    }
                }
                else
                {
                    // No new update is available but user has clicked the manual update button.
                    if (!Silent)
                    {
                        MessageBox.Show(string.Format(localizerService.GetLocalizedValue<string>("Updater_NoNewerVersion"), AppName),
                                        "VallaNo",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information
                                        );
                    }
                }
            }
            catch (Exception)
            {
                // Any failure here, including a missing or malformed feed, is shown only when
                // Silent is false.
                if (!Silent)
                {
                    string line1 = string.Format(localizerService.GetLocalizedValue<string>("Updater_UnableToContactServer"), AppName);

                    string line2 = localizerService.GetLocalizedValue<string>("Updater_ServerUnreachable");

                    MessageBox.Show(line1, line2, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
