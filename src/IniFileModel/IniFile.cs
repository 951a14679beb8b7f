using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using dBadgeFirmwareUpgrade.CommandLineModel;

namespace dBadgeFirmwareUpgrade.IniFileModel
{
	/// <summary>
    /// This class removes all common middleware .ini file manipultion functions
    /// from the remaining code.
	/// </summary>
    public class IniFile
    {
        // XML parser creates empty string as follows
        private const string EMPTY_STRING = "\"\"";

        // constants used in version processing
        public const int BAD_VERSION = -1;
        /// <summary>
        /// A stored version above this is rejected on Read, so raise it when the file layout
        /// changes, which makes older builds refuse newer files.
        /// </summary>
        public const int WRITE_VERSION = 1;
        public const string FILE_EXTENSION = ".xml";
        public const string DEFAULT_DIR = "default";

        // constants that represent .ini file entries
        public const string SECTION = "section";
        public const string NAME = "name";
        public const string ENTRY = "entry";
        public const string THIS_FILE = "thisFile";
        public const string STARTUP = "startup";
        public const string MAIN_FORM = "mainForm";
        public const string DEBUG = "debug";
        public const string LANGUAGE = "language";
        public const string COMMUNICATIONS = "communications";
        public const string SETTINGS = "settings";
        public const string SEARCH_INTERVAL = "searchInterval";
        public const string VERSION = "version";
        public const string USE_DEFAULT_LANGUAGE = "useDefaultLanguage";

        // used to specify default load path
        public const string DEFAULT = "default";
        public const string LANGUAGE_DEFAULT = "en-US";
        // general constants used to represent some primitive settings
        public const string TRUE = "true";
        public const string FALSE = "false";
        public const string YES = "yes";
        public const string NO = "no";
        public const string MINIMISED = "minimised";
        public const string NORMAL = "normal";
        public const string MAXIMISED = "maximised";
        public const string PATH = "path";

        /// <summary>
        /// True only after the file has loaded and its version was accepted. Until then reads
        /// return their defaults and Write does nothing.
        /// </summary>
        private static bool initialised = false;
        /// <summary>
        /// Set by every WriteString, even when the value is unchanged. Cleared only by a successful
        /// Write.
        /// </summary>
        private static bool dirty = false;
        private static string path;
        private static string root;
        private static Encoding encoding = Encoding.UTF8;
        private static int writeVersion = WRITE_VERSION;

        private static XmlDocument xmlDocument;
        private static string environment = DEFAULT;
        private static int readVersion;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public IniFile()
        {
        }

        /// <summary>
        /// Read-only property to get version number of .ini file that was previously
        /// read and is now stored in memory.
        /// </summary>
        /// <returns>Version number if read ok, BAD_VERSION if
        /// not, no mater whether it was a valid version.</returns>
        public static int ReadVersion
        {
            get
            {
                return readVersion;
            }
        }

        /// <summary>
        /// Read-only property to show which environment is being used.
        /// </summary>
        public static string Environment
        {
            get
            {
                return environment;
            }
        }

        /// <summary>
        /// Read-only property so that caller can determine if .ini file requires writing.
        /// </summary>
        public static bool IsDirty
        {
            get
            {
                return dirty;
            }
        }

        /// <summary>
        /// Call this function once when the programme is started to initialise the .ini
        /// file.  Opens .ini file with environment specific directory name or default
        /// directory name if no environment specified.
        /// </summary>
        public static void Initialise()
        {
            // Needs CommandLine.Process to have run first. Otherwise no switch is seen and the
            // "default" folder is used.
            environment = CommandLine.GetParameter(CommandLine.PARAM_ENV);
            if (environment == null)
            {
                environment = DEFAULT;
            }
            Read();
        }

        /// <summary>
        /// Reads in a settings file on disk.
        /// This version reads an XML file.
        /// </summary>
        private static void Read()
        {
            root = Application.ProductName;
            // Builds AppData\Company\Product\environment\Product.xml and creates each folder when
            // it is missing. With "/env:test" the file lives under a "test" folder.
            path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            // Add company name to path if required.
            path += "\\" + Application.CompanyName;
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A failed folder creation leaves initialised false, so every setting falls
                    // back to its default.
                    return;
                }
            }

            // Add product name to path if required.
            path += "\\" + Application.ProductName;
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Add environment name to path if required.
            path += "\\" + environment;
            if (!Directory.Exists(path))
            {
                // Build directory.
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Add file name to path .
            path += "\\" + Application.ProductName + FILE_EXTENSION;

            if (!File.Exists(path))
            {
                // On first run the file is seeded from the embedded default. If that fails, the
                // settings stay uninitialised.
                if (!WriteBasicIniFile())
                {
                    return;
                }
            }

            try
            {
                xmlDocument = new XmlDocument();

                using (StreamReader sr = new StreamReader(path, encoding))
                using (XmlTextReader r = new XmlTextReader(sr))
                {
                    // With no resolver, no external DTDs or entities are fetched while loading.
                    r.XmlResolver = null;
                    xmlDocument.Load(r);
                }
            }
            catch (Exception ex)
            {
                // A document that failed to load has no root, so it is dropped and writes do
                // nothing.
                xmlDocument = null;
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // .ini file read successfully, record the fact.
            initialised = true;

            // Write back our version number as soon as possible to ensure that
            // even if the programme crashes, the file will be ok next time.  Also it allows
            // us to know - for sure - what version number this .ini file was
            // written at.
            readVersion = ReadInt(THIS_FILE, VERSION, BAD_VERSION);
            // This must follow the ReadInt above, because it overwrites the same entry, and
            // ReadInt only sees the file once initialised is true. It also marks the file dirty,
            // so the next Write saves the version. If a check below fails, initialised goes false
            // and Write skips saving, leaving that file on disk as it was.
            WriteInt(THIS_FILE, VERSION, writeVersion);

            // Check whether we understand this file or not.
            if (readVersion == BAD_VERSION)
            {
                MessageBox.Show(dBadgeFirmwareUpgrade.Strings.SRGeneral.ErrorBadIniVersion, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The document stays loaded, and WriteString can still change it in memory, but
                // reads return defaults and Write will not save it.
                initialised = false;
            }
            else if (readVersion > WRITE_VERSION)
            {
                MessageBox.Show(dBadgeFirmwareUpgrade.Strings.SRGeneral.ErrorLaterIniVersion, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                initialised = false;
            }
        }

        /// <summary>
        /// Called by caller to write back .ini file to hard disc.
        /// </summary>
        /// <returns>True if Write operation did not raise any errors</returns>
        public static bool Write()
        {
            // Returns true without touching the disk when no accepted file was loaded.
            if (!initialised)
            {
                return true;
            }
            if (!dirty)
            {
                return true;
            }

            // Delete the existing settings file on disk.
            if (File.Exists(path))
            {
                try
                {
                    // If the save below then fails, the next Read finds no file and recreates it
                    // from the embedded default.
                    File.Delete(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            try
            {
                // Overwrites the file, using the same UTF-8 encoding that Read uses.
                using (StreamWriter sw = new StreamWriter(path, false, encoding))
                {
                    xmlDocument.Save(sw);
                }
            }
            catch (Exception ex)
            {
                // A partly written file is removed, so the next Read recreates it from the default.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The write completed without any errors.
            dirty = false;
            return true;
        }

        private static bool WriteBasicIniFile()
        {
            // Read the default .ini file from the assembly.
            string productName = Application.ProductName;
            try
            {
                // The assembly is loaded by product name, and the resource name is built from it
                // as "<ProductName>.IniFileModel.DefaultIniFile.xml". Both must match exactly.
                Assembly assembly = Assembly.Load(productName);

                using (Stream stream = assembly.GetManifestResourceStream(productName + ".IniFileModel.DefaultIniFile.xml"))
                using (XmlTextReader reader = new XmlTextReader(stream))
                using (XmlTextWriter writer = new XmlTextWriter(path, encoding))
                {
                    XmlDocument document = new XmlDocument();
                    reader.XmlResolver = null;

                    document.Load(reader);
                    // Loading and saving the resource writes the default settings out in UTF-8.
                    document.Save(writer);
                }
            }
            catch (Exception ex)
            {
                // A partly written file would fail to load at every start, so it is removed.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                MessageBox.Show(ex.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a string from a previously opened .ini file.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry for which the value is required.</param>
        /// <param name="defaultValue">Default value that is returned if the .ini file
        /// was not opened previously, or the section or entry was not found in the .ini
        /// file or the value found in the .ini file was not parseable as a
        /// valid value of this type.</param>
        /// <returns></returns>
        public static string ReadString(string section, string entry, string defaultValue)
        {
            // File must have been initialised properly.
            if (!initialised)
            {
                return defaultValue;
            }
            if (xmlDocument == null)
            {
                return defaultValue;
            }

            XmlElement root = xmlDocument.DocumentElement;
            // Looks up root/section[@name=...]/entry[@name=...]. When names repeat, only the first
            // match is used.
            XmlNode node = root.SelectSingleNode(GetSectionPath(section) + "/" + GetEntryPath(entry));
            if (node != null)
            {
                // The two-quote marker reads back as empty. A stored value that is literally two
                // quotes also reads as empty.
                if (node.InnerText == EMPTY_STRING)
                {
                    return string.Empty;
                }
                return node.InnerText;
            }

            return defaultValue;
        }

        /// <summary>
        /// Writes a string to an open .ini file.  Will be written to the end of the
        /// section, created if necessary, and to the end of the file, also created
        /// if necessary.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry to be written.</param>
        /// <param name="newValue">Value to be written.</param>
        public static void WriteString(string section, string entry, string newValue)
        {
            // File must have been initialised properly.
            if (xmlDocument == null)
            {
                // Checks only that a document exists, so after a rejected version, writes still
                // change memory.
                return;
            }

            XmlElement root = xmlDocument.DocumentElement;

            // Try to find the section.
            XmlNode sectionNode = root.SelectSingleNode(GetSectionPath(section));

            // If not found, add a new node carrying the new section name.
            if (sectionNode == null)
            {
                XmlElement element = xmlDocument.CreateElement(SECTION);

                XmlAttribute attribute = xmlDocument.CreateAttribute(NAME);
                attribute.Value = section;

                element.Attributes.Append(attribute);
                // New sections and new entries are always appended at the end.
                sectionNode = root.AppendChild(element);
            }

            // Try to find the node.
            XmlNode entryNode = sectionNode.SelectSingleNode(GetEntryPath(entry));

            // If not found, add a new node carrying the new entry name.
            if (entryNode == null)
            {
                XmlElement element = xmlDocument.CreateElement(ENTRY);

                XmlAttribute attribute = xmlDocument.CreateAttribute(NAME);
                attribute.Value = entry;

                element.Attributes.Append(attribute);
                entryNode = sectionNode.AppendChild(element);
            }

            // Insert the value after the section and entry were created.
            if (newValue.Length == 0)
            {
                // newValue must not be null. An empty value is stored as the two-quote marker, so
                // the entry still exists and reads back as empty rather than as the default.
                entryNode.InnerText = EMPTY_STRING;
            }
            else
            {
                entryNode.InnerText = newValue;
            }

            dirty = true;
        }

        /// <summary>
        /// Reads an int from a previously opened .ini file.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry for which the value is required.</param>
        /// <param name="defaultValue">Default value that is returned if the .ini file
        /// was not opened previously, or the section or entry was not found in the .ini
        /// file or the value found in the .ini file was not parseable as a
        /// valid value of this type.</param>
        /// <returns></returns>
        public static int ReadInt(string section, string entry, int defaultValue)
        {
            try
            {
                // The default goes through a string, so a missing entry returns it. Text that
                // cannot be parsed, including an empty stored value, makes Convert throw, and the
                // default is returned.
                return Convert.ToInt32(ReadString(section, entry, Convert.ToString(defaultValue)));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes an int to an open .ini file.  Will be written to the end of the
        /// section, created if necessary, and to the end of the file, also created
        /// if necessary.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry to be written.</param>
        /// <param name="newValue">Value to be written.</param>
        public static void WriteInt(string section, string entry, int newValue)
        {
            WriteString(section, entry, Convert.ToString(newValue));
        }

        /// <summary>
        /// Reads a long int from a previously opened .ini file.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry for which the value is required.</param>
        /// <param name="defaultValue">Default value that is returned if the .ini file
        /// was not opened previously, or the section or entry was not found in the .ini
        /// file or the value found in the .ini file was not parseable as a
        /// valid value of this type.</param>
        /// <returns></returns>
        public static long ReadLong(string section, string entry, long defaultValue)
        {
            try
            {
                // Same fallback as ReadInt, over the 64-bit range.
                return Convert.ToInt64(ReadString(section, entry, Convert.ToString(defaultValue)));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes an long int to an open .ini file.  Will be written to the end of the
        /// section, created if necessary, and to the end of the file, also created
        /// if necessary.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry to be written.</param>
        /// <param name="newValue">Value to be written.</param>
        public static void WriteLong(string section, string entry, long newValue)
        {
            WriteString(section, entry, Convert.ToString(newValue));
        }

        /// <summary>
        /// Reads a bool from a previously opened .ini file.  bool values in the .ini
        /// file are "true" or "false".
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry for which the value is required.</param>
        /// <param name="defaultValue">Default value that is returned if the .ini file
        /// was not opened previously, or the section or entry was not found in the .ini
        /// file or the value found in the .ini file was not parseable as a
        /// valid value of this type.</param>
        /// <returns></returns>
        public static bool ReadBool(string section, string entry, bool defaultValue)
        {
            // Only the exact lowercase "true" reads as true. Any other non-empty text, such as
            // "True" or "yes", reads as false. An empty or missing entry gives the default.
            string s = ReadString(section, entry, string.Empty);
            if (s == string.Empty)
            {
                return defaultValue;
            }
            else if (s == TRUE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes an bool to an open .ini file.  Will be written to the end of the
        /// section, created if necessary, and to the end of the file, also created
        /// if necessary.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry to be written.</param>
        /// <param name="newValue">Value to be written.</param>
        public static void WriteBool(string section, string entry, bool newValue)
        {
            if (newValue)
            {
                WriteString(section, entry, TRUE);
            }
            else
            {
                WriteString(section, entry, FALSE);
            }
        }

        /// <summary>
        /// Reads a double from a previously opened .ini file.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry for which the value is required.</param>
        /// <param name="defaultValue">Default value that is returned if the .ini file
        /// was not opened previously, or the section or entry was not found in the .ini
        /// file or the value found in the .ini file was not parseable as a
        /// valid value of this type.</param>
        /// <returns></returns>
        public static double ReadDouble(string section, string entry, double defaultValue)
        {
            try
            {
                // Reading here and writing in WriteDouble both use the current culture's number
                // format.
                return Convert.ToDouble(ReadString(section, entry, Convert.ToString(defaultValue)));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes an double to an open .ini file.  Will be written to the end of the
        /// section, created if necessary, and to the end of the file, also created
        /// if necessary.
        /// </summary>
        /// <param name="section">Name of the section to which the entry belongs.</param>
        /// <param name="entry">Name of the entry to be written.</param>
        /// <param name="newValue">Value to be written.</param>
        public static void WriteDouble(string section, string entry, double newValue)
        {
            WriteString(section, entry, Convert.ToString(newValue));
        }

        /// <summary>
        /// This method can be called to test whether a previously read .ini file has
        /// a section of a particular name.
        /// </summary>
        /// <param name="section">Name of the section for which the test is required.</param>
        /// <returns>Value true if the section is found in the .ini file cache and false
        /// if not or if no .ini file has been read.</returns>
        public static bool TestForSection(string section)
        {
            // File must have been initialised properly.
            if (!initialised)
            {
                return false;
            }
            if (xmlDocument == null)
            {
                return false;
            }

            XmlElement root = xmlDocument.DocumentElement;
            XmlNode sectionNode = root.SelectSingleNode(GetSectionPath(section));
            if (sectionNode == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method can be called to remove a particular section and all its entries
        /// in a previously read .ini file.
        /// </summary>
        /// <param name="section">Name of the section to delete.</param>
        /// <returns>True if the deletion was ok, false if not, e.g. previously unread
        /// .ini file.</returns>
        public static bool DeleteSection(string section)
        {
            // File must have been initialised properly.
            if (!initialised)
            {
                return false;
            }
            if (xmlDocument == null)
            {
                return false;
            }

            XmlElement root = xmlDocument.DocumentElement;
            XmlNode sectionNode = root.SelectSingleNode(GetSectionPath(section));
            if (sectionNode != null)
            {
                // Removes only the first matching section. Returns true whether or not the section
                // existed.
                root.RemoveChild(sectionNode);
            }

            return true;
        }

        /// <summary>
        /// Returns an XML path description for a section with the supplied name
        /// </summary>
        /// <param name="section">section name to use</param>
        /// <returns>XML path description</returns>
        private static string GetSectionPath(string section)
        {
            // The name is placed verbatim between double quotes, so section and entry names must
            // not contain a double quote.
            return ("section[@name=\"" + section + "\"]");
        }

        /// <summary>
        /// Returns an XML path description for an entry with the supplied name
        /// </summary>
        /// <param name="entry">entry name to use</param>
        /// <returns>XML path description</returns>
        private static string GetEntryPath(string entry)
        {
            return ("entry[@name=\"" + entry + "\"]");
        }
    }
}
