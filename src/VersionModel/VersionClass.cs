/*
 * Holds the program's version parts as text constants and derives a display version from them.
 */
namespace dBadgeFirmwareUpgrade.VersionModel
{
    using System;

    internal class VersionClass
    {
        public const string PROJECT_NUMBER = "193";
        public const string CODE_NUMBER = "255";
        public const string MAJOR_NUMBER = "01";
        public const string DEVELOPMENT_NUMBER = "06";
        /// <summary>
        /// These combined strings are written out by hand, not built from the parts above. They
        /// must be edited together with those parts to stay in step.
        /// </summary>
        public const string ASSEMBLY_VERSION_NUMBER = "193.255.01.06";
        public const string DRAWING_NUMBER = "193255A";
        public const string LONG_VERSION_NUMBER = "255-01.06";
        public const string SHORT_VERSION_NUMBER = "255-01";

        public static string Version
        {
            get
            {
                // A development number of "00" drops the suffix, giving "193.255-01". Any other
                // value gives "193.255-01.06".
                return (PROJECT_NUMBER + "." + ((DEVELOPMENT_NUMBER == "00") ? SHORT_VERSION_NUMBER : LONG_VERSION_NUMBER));
            }
        }
    }
}
