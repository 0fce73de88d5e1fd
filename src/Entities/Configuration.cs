/*
 * Holds the application's settings as one shared instance that XmlSerializer reads and writes. The
 * static constructor creates the folder chain, fixes the file path and then loads the file, so
 * Instance is ready on first use. A missing or unrecognized file is replaced by saved defaults.
 * Changed values reach disk only when a caller invokes Save.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Telnoto.FeedReader.Entities
{
    /// <summary>
    /// Serialized with a FeedReader root element to config.xml in Telnoto\FeedReader under the
    /// user's application data folder.
    /// </summary>
    [XmlRoot("FeedReader")]
    public class Configuration
    {
        /// <summary>
        /// Assigned in the static constructor before Load runs, because Load and Save both read it.
        /// </summary>
        private static readonly string CONF_FILE;

        private int _refreshInterval = 5;
        private bool _hideOldFeeds = true;
        private bool _autoClosePopup = false;
        private int _expirationDelay = 30;
        private bool _leftAnchor = false;
        /// <summary>
        /// Not initialized, so a new configuration holds default(UpdateOptions) until the file sets
        /// it.
        /// </summary>
        private UpdateOptions _checkForUpdate;
        /// <summary>
        /// MinValue makes a fresh configuration look as if it had never checked, so a weekly rule
        /// sees a gap far larger than 7 days.
        /// </summary>
        private DateTime _lastUpdateCheck = DateTime.MinValue;
        private double _windowWidth = 200;

        public static readonly Configuration Instance;

        static Configuration()
        {
            // Create folder if needed
            var confFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            confFolder = Path.Combine(confFolder, "Telnoto");

            if (!Directory.Exists(confFolder))
            {
                Directory.CreateDirectory(confFolder);
            }

            confFolder = Path.Combine(confFolder, "FeedReader");

            if (!Directory.Exists(confFolder))
            {
                Directory.CreateDirectory(confFolder);
            }

            // Define the path of the configuration file
            CONF_FILE = Path.Combine(confFolder, "config.xml");

            // Runs last, because Load reads CONF_FILE, which must already be set.
            Instance = Load();
        }

        /// <summary>
        /// The collections are created here so they are never null, whether the object holds
        /// defaults or comes from XmlSerializer, which needs this parameterless constructor.
        /// </summary>
        public Configuration()
        {
            Groups = new ObservableCollection<Group>();
            FeedUrls = new ObservableCollection<FeedUrl>();
        }

        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public ObservableCollection<Group> Groups { get; private set; }

        [XmlArray("FeedUrls")]
        [XmlArrayItem("FeedUrl")]
        public ObservableCollection<FeedUrl> FeedUrls { get; private set; }


        [XmlElement("RefreshInterval")]
        public int RefreshInterval
        {
            get { return _refreshInterval; }
            set
            {
                // The clamp also applies when deserializing, because the serializer goes through
                // this setter, so a stored 0 or -5 becomes 1.
                if (value < 1)
                {
                    value = 1;
                }

                _refreshInterval = value;
            }
        }
        
        [XmlElement("HideOldFeeds")]
        public bool HideOldFeeds
        { 
            get { return _hideOldFeeds; }
            set { _hideOldFeeds = value; }
        }

        [XmlElement("AutoClosePopup")]
        public bool AutoClosePopup
        {
            get { return _autoClosePopup; }
            set { _autoClosePopup = value; }
        }

        [XmlElement("ExpirationDelay")]
        public int ExpirationDelay
        {
            get { return _expirationDelay; }
            set 
            {
                // Same clamp as RefreshInterval: any value below 1 is stored as 1.
                if (value < 1)
                {
                    value = 1;
                }

                _expirationDelay = value;
            }
        }

        [XmlElement("LeftAnchor")]
        public bool LeftAnchor
        {
            get { return _leftAnchor; }
            set { _leftAnchor = value; }
        }

        [XmlElement("CheckForUpdate")]
        public UpdateOptions CheckForUpdate
        {
            get { return this._checkForUpdate; }
            set { this._checkForUpdate = value; }
        }

        [XmlElement("LastUpdateCheck")]
        public DateTime LastUpdateCheck
        {
            get { return this._lastUpdateCheck; }
            set { this._lastUpdateCheck = value; }
        }

        [XmlElement("WindowWidth")]
        public double WindowWidth
        {
            get { return _windowWidth; }
            set { _windowWidth = value; }
        }

        /// <summary>
        /// Rewrites the whole file from the current values as indented UTF-8. CloseOutput releases
        /// the file when the using block ends.
        /// </summary>
        internal void Save()
        {
            var settings = new XmlWriterSettings();
            settings.CloseOutput = true;
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(CONF_FILE, settings))
            {
                var serializer = new XmlSerializer(typeof(Configuration));
                serializer.Serialize(writer, this);
            }
        }

        private static Configuration Load()
        {
            if (File.Exists(CONF_FILE))
            {
                using (XmlReader reader = XmlReader.Create(CONF_FILE))
                {
                    var serializer = new XmlSerializer(typeof(Configuration));

                    // CanDeserialize checks that the root element is FeedReader. If it is not,
                    // control falls through to the defaults, and saving them overwrites the file.
                    if (serializer.CanDeserialize(reader))
                    {
                        var config = (Configuration)serializer.Deserialize(reader);

                        // Feeds whose GroupId matches no loaded group are reset to Guid.Empty, so
                        // no feed points at a missing group.
                        foreach (var feedUrl in config.FeedUrls)
                        {
                            if (!config.Groups.Any(g => g.Id == feedUrl.GroupId))
                            {
                                feedUrl.GroupId = Guid.Empty;
                            }
                        }

                        return config;
                    }
                }
            }

            // Reached when the file is absent or has the wrong root. The defaults are written at
            // once, so the file exists for the next start.
            var defaultConf = new Configuration();
            defaultConf.Save();

            return defaultConf;
        }
    }
}
