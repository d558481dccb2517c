/*
 * Loads the settings file beside the program once, on first use, into a case-insensitive table
 * keyed "group/section/key", and serves lookups and run-time overrides from it. GetConfig and
 * SetConfig both go through the lazily built Settings table under one lock. The database path
 * properties read that table and turn relative paths into full paths under the program directory.
 * A missing file gives an empty table, so every lookup then returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CommonUtil
{
    /// <summary>
    /// The program's settings, read from AppConfig.xml beside the program:
    /// &lt;configuration&gt;&lt;sectionGroup&gt;&lt;section&gt;&lt;add key="" value=""/&gt;.
    /// </summary>
    public static class AppConfig
    {
        public const string ConfigFileName = "AppConfig.xml";
        private static readonly object sync = new object();
        private static Dictionary<string, string> settings;
        private static string sqlServerCeConn;

        public static string CurrentDomainDirectory
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // BaseDirectory may or may not end with a separator, so one is added when missing
                // and callers can append file names directly.
                return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
            }
        }

        private static Dictionary<string, string> Settings
        {
            get
            {
                lock (sync)
                {
                    // The table is built only on the first read; later reads return the same
                    // table, including values changed by SetConfig.
                    if (settings == null)
                    {
                        settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        string file = Path.Combine(CurrentDomainDirectory, ConfigFileName);
                        if (File.Exists(file))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.Load(file);
                            // Keys use the element names of the group and section levels plus the
                            // key attribute of each child element: an element named AppConfig
                            // holding one named Database, whose child has key="SqlServerCe", gives
                            // "AppConfig/Database/SqlServerCe". A repeated key keeps the last
                            // value.
                            foreach (XmlElement group in doc.DocumentElement.ChildNodes.OfType())
                            {
                                foreach (XmlElement section in group.ChildNodes.OfType())
                                {
                                    foreach (XmlElement add in section.ChildNodes.OfType())
                                    {
                                        settings[Key(group.Name, section.Name, add.GetAttribute("key"))] = add.GetAttribute("value");
                                    }
                                }
                            }
                        }
                    }
                    return settings;
                }
            }
        }

        /// <summary>
        /// Keeps only element nodes, so text, whitespace and comment nodes among the children are
        /// skipped.
        /// </summary>
        private static IEnumerable<XmlElement> OfType(this XmlNodeList nodes)
        {
            foreach (XmlNode node in nodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null) yield return e;
            }
        }

        private static string Key(string sectionGroup, string section, string key)
        {
            return sectionGroup + "/" + section + "/" + key;
        }

        public static string GetConfig(string sectionGroup, string section, string key)
        {
            string value;
            return Settings.TryGetValue(Key(sectionGroup, section, key), out value) ? value : null;
        }

        /// <summary>
        /// Changes a setting for this run only; the file stays as it is.
        /// </summary>
        public static void SetConfig(string sectionGroup, string section, string key, string value)
        {
            // lock is re-entrant on the same thread, so holding it here while the Settings getter
            // takes it again does not block.
            lock (sync) Settings[Key(sectionGroup, section, key)] = value;
        }

        private static string FullPath(string path)
        {
            // Null or empty passes through unchanged. Backslashes become the platform separator,
            // and a relative path is placed under the program directory, so "Data\shop.db" becomes
            // "<program dir>/Data/shop.db" on a system that uses '/'.
            if (string.IsNullOrEmpty(path)) return path;
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            return Path.IsPathRooted(path) ? path : Path.Combine(CurrentDomainDirectory, path);
        }

        /// <summary>
        /// The database file of the program.
        /// </summary>
        public static string SqlServerCe_Conn
        {
            // A value set here wins over the file and is returned as given, without FullPath;
            // setting null goes back to the file's value.
            get { return sqlServerCeConn ?? FullPath(GetConfig("AppConfig", "Database", "SqlServerCe")); }
            set { sqlServerCeConn = value; }
        }

        /// <summary>
        /// The old store file, read once by the data move.
        /// </summary>
        public static string AccessDataSource
        {
            get { return FullPath(GetConfig("AppConfig", "Database", "Access")); }
        }

        public static string Access_Conn
        {
            get { return AccessDataSource; }
        }
    }
}
