/*
 * Serves localized interface text by looking up named entries in embedded resources through one
 * ResourceManager. Each property passes its matching key constant from the nested Keys class to
 * Keys.GetString, which reads the entry for the shared lookup culture. The two methods also fill
 * arguments into the entry with string.Format. That culture is static state held only by Keys and
 * is set through SRGeneral.Culture. While it is null, ResourceManager uses the current thread's UI
 * culture. Nothing is cached here, so every get performs a fresh lookup and follows later culture
 * changes.
 */
namespace dBadgeFirmwareUpgrade.Strings
{
    using System;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Static-style facade. Each string property is named after its resource key, and each method
    /// fills a formatted entry, so callers never handle key strings or the ResourceManager
    /// directly.
    /// </summary>
    internal class SRGeneral
    {
        /// <summary>
        /// Forwards to Keys.Culture, so there is one shared culture for every lookup in the
        /// program. Assigning null restores the default behaviour of using the current UI culture.
        /// A new value applies to the next property read, not to strings already fetched.
        /// </summary>
        internal static CultureInfo Culture
        {
            get
            {
                return SRGeneral.Keys.Culture;
            }
            set
            {
                SRGeneral.Keys.Culture = value;
            }
        }

        /// <summary>
        /// Like every property below, this re-reads the resource on each get rather than storing
        /// the text. A key with no entry in the resources yields null, not an exception.
        /// </summary>
        internal static string AbortedByUser
        {
            get
            {
                return Keys.GetString(Keys.AbortedByUser);
            }
        }

        internal static string Application
        {
            get
            {
                return Keys.GetString(Keys.Application);
            }
        }

        internal static string BinFilter
        {
            get
            {
                return Keys.GetString(Keys.BinFilter);
            }
        }

        internal static string BlueLED
        {
            get
            {
                return Keys.GetString(Keys.BlueLED);
            }
        }

        internal static string CancelAreYouSureQuestion
        {
            get
            {
                return Keys.GetString(Keys.CancelAreYouSureQuestion);
            }
        }

        internal static string CancelUpgradeQuestion
        {
            get
            {
                return Keys.GetString(Keys.CancelUpgradeQuestion);
            }
        }

        internal static string CheckingImageFile
        {
            get
            {
                return Keys.GetString(Keys.CheckingImageFile);
            }
        }

        internal static string ClickUpgradeButton
        {
            get
            {
                return Keys.GetString(Keys.ClickUpgradeButton);
            }
        }

        internal static string ClosingApplication
        {
            get
            {
                return Keys.GetString(Keys.ClosingApplication);
            }
        }

        internal static string CreatingDrive
        {
            get
            {
                return Keys.GetString(Keys.CreatingDrive);
            }
        }

        internal static string DBadgeNotFound
        {
            get
            {
                return Keys.GetString(Keys.DBadgeNotFound);
            }
        }

        internal static string DefaultApplicationCaption
        {
            get
            {
                return Keys.GetString(Keys.DefaultApplicationCaption);
            }
        }

        internal static string DifferentFirmware
        {
            get
            {
                return Keys.GetString(Keys.DifferentFirmware);
            }
        }

        internal static string DifferentFirmwareQuestion
        {
            get
            {
                return Keys.GetString(Keys.DifferentFirmwareQuestion);
            }
        }

        internal static string Eeprom2Flash
        {
            get
            {
                return Keys.GetString(Keys.Eeprom2Flash);
            }
        }

        internal static string EngineeringModeActive
        {
            get
            {
                return Keys.GetString(Keys.EngineeringModeActive);
            }
        }

        internal static string Error
        {
            get
            {
                return Keys.GetString(Keys.Error);
            }
        }

        internal static string ErrorBadIniVersion
        {
            get
            {
                return Keys.GetString(Keys.ErrorBadIniVersion);
            }
        }

        internal static string ErrorLaterIniVersion
        {
            get
            {
                return Keys.GetString(Keys.ErrorLaterIniVersion);
            }
        }

        internal static string ErrorWritingIniClose
        {
            get
            {
                return Keys.GetString(Keys.ErrorWritingIniClose);
            }
        }

        internal static string ExecutingBootCode
        {
            get
            {
                return Keys.GetString(Keys.ExecutingBootCode);
            }
        }

        /// <summary>
        /// Returns localized display text for the word, not a parsed boolean. True below works the
        /// same way.
        /// </summary>
        internal static string False
        {
            get
            {
                return Keys.GetString(Keys.False);
            }
        }

        internal static string FormattingDrive
        {
            get
            {
                return Keys.GetString(Keys.FormattingDrive);
            }
        }

        internal static string ImageFileCorrupt
        {
            get
            {
                return Keys.GetString(Keys.ImageFileCorrupt);
            }
        }

        internal static string ImageFileCorruptException
        {
            get
            {
                return Keys.GetString(Keys.ImageFileCorruptException);
            }
        }

        internal static string Information
        {
            get
            {
                return Keys.GetString(Keys.Information);
            }
        }

        internal static string LookingForDBadge
        {
            get
            {
                return Keys.GetString(Keys.LookingForDBadge);
            }
        }

        internal static string Low
        {
            get
            {
                return Keys.GetString(Keys.Low);
            }
        }

        internal static string NewerFirmwareQuestion
        {
            get
            {
                return Keys.GetString(Keys.NewerFirmwareQuestion);
            }
        }

        internal static string No
        {
            get
            {
                return Keys.GetString(Keys.No);
            }
        }

        /// <summary>
        /// Returns whatever text is stored under the key "Null", which is a string and not a null
        /// reference.
        /// </summary>
        internal static string Null
        {
            get
            {
                return Keys.GetString(Keys.Null);
            }
        }

        internal static string Ok
        {
            get
            {
                return Keys.GetString(Keys.Ok);
            }
        }

        internal static string OlderFirmware
        {
            get
            {
                return Keys.GetString(Keys.OlderFirmware);
            }
        }

        internal static string OlderFirmwareQuestion
        {
            get
            {
                return Keys.GetString(Keys.OlderFirmwareQuestion);
            }
        }

        internal static string OpenCloseSyncException
        {
            get
            {
                return Keys.GetString(Keys.OpenCloseSyncException);
            }
        }

        internal static string PartNumber
        {
            get
            {
                return Keys.GetString(Keys.PartNumber);
            }
        }

        internal static string RemovingDrive
        {
            get
            {
                return Keys.GetString(Keys.RemovingDrive);
            }
        }

        internal static string SameFirmwareQuestion
        {
            get
            {
                return Keys.GetString(Keys.SameFirmwareQuestion);
            }
        }

        internal static string SelectImagePath
        {
            get
            {
                return Keys.GetString(Keys.SelectImagePath);
            }
        }

        internal static string SendingBaseCode
        {
            get
            {
                return Keys.GetString(Keys.SendingBaseCode);
            }
        }

        internal static string SendingBootCode
        {
            get
            {
                return Keys.GetString(Keys.SendingBootCode);
            }
        }

        internal static string SendingStartBootstrap
        {
            get
            {
                return Keys.GetString(Keys.SendingStartBootstrap);
            }
        }

        internal static string True
        {
            get
            {
                return Keys.GetString(Keys.True);
            }
        }

        internal static string Unknown
        {
            get
            {
                return Keys.GetString(Keys.Unknown);
            }
        }

        internal static string UnknownFirmware
        {
            get
            {
                return Keys.GetString(Keys.UnknownFirmware);
            }
        }

        internal static string UnknownFirmwareQuestion
        {
            get
            {
                return Keys.GetString(Keys.UnknownFirmwareQuestion);
            }
        }

        internal static string UpgradeDelimiter
        {
            get
            {
                return Keys.GetString(Keys.UpgradeDelimiter);
            }
        }

        internal static string UpgradeFail
        {
            get
            {
                return Keys.GetString(Keys.UpgradeFail);
            }
        }

        internal static string UpgradeSuccess
        {
            get
            {
                return Keys.GetString(Keys.UpgradeSuccess);
            }
        }

        internal static string UpgradingDBadge
        {
            get
            {
                return Keys.GetString(Keys.UpgradingDBadge);
            }
        }

        internal static string USBNotFound
        {
            get
            {
                return Keys.GetString(Keys.USBNotFound);
            }
        }

        internal static string Version
        {
            get
            {
                return Keys.GetString(Keys.Version);
            }
        }

        internal static string Waiting
        {
            get
            {
                return Keys.GetString(Keys.Waiting);
            }
        }

        internal static string Warning
        {
            get
            {
                return Keys.GetString(Keys.Warning);
            }
        }

        internal static string Yes
        {
            get
            {
                return Keys.GetString(Keys.Yes);
            }
        }

        /// <summary>
        /// Uses the entry as a composite format string with the language name as its only argument.
        /// If the entry is missing, string.Format receives a null format and throws
        /// ArgumentNullException.
        /// </summary>
        internal static string BadLanguage(string language)
        {
            return Keys.GetString(Keys.BadLanguage, language);
        }

        /// <summary>
        /// The limit is formatted by string.Format with the thread's current culture, not with the
        /// Culture property. For example, 3.5 may appear as "3,5" under a culture that uses comma
        /// decimals, whichever culture chose the message text.
        /// </summary>
        internal static string BatteryTooLow(double limit)
        {
            return Keys.GetString(Keys.BatteryTooLow, limit);
        }

        /// <summary>
        /// Owns the ResourceManager and the lookup culture, and names every resource entry. Each
        /// constant's value must match an entry name in the resources exactly. Renaming a value
        /// without renaming the entry makes its lookup return null.
        /// </summary>
        internal class Keys
        {
            /// <summary>
            /// Backing accessor for the shared culture. It is read on every GetString call, so
            /// changes take effect immediately for all later lookups.
            /// </summary>
            internal static CultureInfo Culture
            {
                get
                {
                    return _culture;
                }
                set
                {
                    _culture = value;
                }
            }

            /// <summary>
            /// These are compile-time constants, so reading one does not run the static
            /// constructor; only GetString does.
            /// </summary>
            internal const string AbortedByUser = "AbortedByUser";
            internal const string Application = "Application";
            internal const string BadLanguage = "BadLanguage";
            internal const string BatteryTooLow = "BatteryTooLow";
            internal const string BinFilter = "BinFilter";
            internal const string BlueLED = "BlueLED";
            internal const string CancelAreYouSureQuestion = "CancelAreYouSureQuestion";
            internal const string CancelUpgradeQuestion = "CancelUpgradeQuestion";
            internal const string CheckingImageFile = "CheckingImageFile";
            internal const string ClickUpgradeButton = "ClickUpgradeButton";
            internal const string ClosingApplication = "ClosingApplication";
            internal const string CreatingDrive = "CreatingDrive";
            internal const string DBadgeNotFound = "DBadgeNotFound";
            internal const string DefaultApplicationCaption = "DefaultApplicationCaption";
            internal const string DifferentFirmware = "DifferentFirmware";
            internal const string DifferentFirmwareQuestion = "DifferentFirmwareQuestion";
            internal const string Eeprom2Flash = "Eeprom2Flash";
            internal const string EngineeringModeActive = "EngineeringModeActive";
            internal const string Error = "Error";
            internal const string ErrorBadIniVersion = "ErrorBadIniVersion";
            internal const string ErrorLaterIniVersion = "ErrorLaterIniVersion";
            internal const string ErrorWritingIniClose = "ErrorWritingIniClose";
            internal const string ExecutingBootCode = "ExecutingBootCode";
            internal const string False = "False";
            internal const string FormattingDrive = "FormattingDrive";
            internal const string ImageFileCorrupt = "ImageFileCorrupt";
            internal const string ImageFileCorruptException = "ImageFileCorruptException";
            internal const string Information = "Information";
            internal const string LookingForDBadge = "LookingForDBadge";
            internal const string Low = "Low";
            internal const string NewerFirmwareQuestion = "NewerFirmwareQuestion";
            internal const string No = "No";
            internal const string Null = "Null";
            internal const string Ok = "Ok";
            internal const string OlderFirmware = "OlderFirmware";
            internal const string OlderFirmwareQuestion = "OlderFirmwareQuestion";
            internal const string OpenCloseSyncException = "OpenCloseSyncException";
            internal const string PartNumber = "PartNumber";
            internal const string RemovingDrive = "RemovingDrive";
            internal const string SameFirmwareQuestion = "SameFirmwareQuestion";
            internal const string SelectImagePath = "SelectImagePath";
            internal const string SendingBaseCode = "SendingBaseCode";
            internal const string SendingBootCode = "SendingBootCode";
            internal const string SendingStartBootstrap = "SendingStartBootstrap";
            internal const string True = "True";
            internal const string Unknown = "Unknown";
            internal const string UnknownFirmware = "UnknownFirmware";
            internal const string UnknownFirmwareQuestion = "UnknownFirmwareQuestion";
            internal const string UpgradeDelimiter = "UpgradeDelimiter";
            internal const string UpgradeFail = "UpgradeFail";
            internal const string UpgradeSuccess = "UpgradeSuccess";
            internal const string UpgradingDBadge = "UpgradingDBadge";
            internal const string USBNotFound = "USBNotFound";
            internal const string Version = "Version";
            internal const string Waiting = "Waiting";
            internal const string Warning = "Warning";
            internal const string Yes = "Yes";

            /// <summary>
            /// Runs once, before the first GetString call. ResourceManager(Type) takes the type's
            /// full name as the base resource name and searches the type's own assembly. Resources
            /// must therefore be embedded under the SRGeneral namespace-qualified name.
            /// </summary>
            static Keys()
            {
                resourceManager = new ResourceManager(typeof(SRGeneral));
                _culture = null;
            }

            /// <summary>
            /// Returns the raw entry text for the key, or null when no entry exists for the key in
            /// the chosen or fallback cultures.
            /// </summary>
            internal static string GetString(string key)
            {
                return resourceManager.GetString(key, _culture);
            }

            /// <summary>
            /// Picked by the two formatting methods because they pass extra arguments. The entry's
            /// placeholders are matched by position to args, so the entry text and the caller's
            /// argument order must agree.
            /// </summary>
            internal static string GetString(string key, params object[] args)
            {
                string format = resourceManager.GetString(key, _culture);
                // Throws FormatException if the entry refers to a placeholder index beyond the
                // supplied arguments.
                return string.Format(format, args);
            }

            /// <summary>
            /// Created once in the static constructor and shared by every lookup.
            /// </summary>
            private static ResourceManager resourceManager;
            /// <summary>
            /// Null until assigned through Culture, which makes lookups use the current UI culture.
            /// </summary>
            private static CultureInfo _culture;
        }
    }
}
