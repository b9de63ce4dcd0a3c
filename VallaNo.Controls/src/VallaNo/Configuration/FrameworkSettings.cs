using System;
using System.Linq;
using System.Configuration;
using System.Xml.Serialization;

using VallaNo.Data;

namespace VallaNo.Configuration
{
    /// <summary>
    /// Describes configuration settings pertinent to the VallaNo application 
    /// framework as applied to the client environment.
    /// </summary>
    public class FrameworkSettings
    {
        #region Construction
        /// <summary>
        /// Constructs a new instance of the VallaNo.Configuration.FrameworkSettings class.
        /// </summary>
        public FrameworkSettings()
            : base()
        {
            // Properties not assigned here keep their CLR defaults: SessionPingIntervalSeconds is
            // 0 and PersistSessions is false.
            this.RequiresAuthentication = false;
            this.SecurityProviderTypeName = null;
            this.AutoSubmitModals = true;
        }
        #endregion

        #region Static
        /// <summary>
        /// Gets the active VallaNo.Configuration.FrameworkSettings instance from
        /// the running application's .config file, or the default settings if no settings were declared.
        /// </summary>
        public static FrameworkSettings Current
        {
            get
            {
                // The section is looked up under the name "FrameworkSettings" on every access. The
                // result is not cached here.
                Object section = ConfigurationSettings.GetConfig("FrameworkSettings");
                if (null != section)
                {
                    // An exact type match is required, so a section handler that returns a
                    // subclass is rejected.
                    if (section.GetType() != typeof(FrameworkSettings))
                    {
                        throw new Exception("VallaNo.Configuration.FrameworkSettings section declared as invalid type in .config file.");
                    }
                }

                if (null == section)
                {
                    // With no section declared, every caller gets the same shared Default
                    // instance, so changing it affects all later reads.
                    section = Default;
                }

                return (FrameworkSettings)section;
            }
        }

        /// <summary>
        /// Gets the default configuration settings for the VallaNo framework.
        /// </summary>
        public static FrameworkSettings Default
        {
            get
            {
                // Lazy creation without a lock. Concurrent first calls can build separate
                // instances, and only one of them is kept.
                if (null == _Default)
                {
                    _Default = new FrameworkSettings();
                }
                return _Default;
            }
        }

        private static FrameworkSettings _Default;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets whether the client application requires authentication.
        /// </summary>
        [XmlAttribute]
        public Boolean RequiresAuthentication
        {
            // The [XmlAttribute] markers mean each property is read from an attribute of the
            // section element.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether modals are submitted automatically.
        /// </summary>
        [XmlAttribute]
        public Boolean AutoSubmitModals
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type name of the security provider, if any, of the VallaNo client application.
        /// </summary>
        [XmlAttribute]
        public String SecurityProviderTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets how quickly the client application pings the server application to maintain a session,
        /// expressed as a number of seconds.
        /// </summary>
        [XmlAttribute]
        public int SessionPingIntervalSeconds
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether VallaNo session state is persisted to a durable state.
        /// </summary>
        [XmlAttribute]
        public Boolean PersistSessions
        {
            get;
            set;
        }
        #endregion
    }
}
