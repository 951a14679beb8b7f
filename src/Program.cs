using System;
using System.Windows.Forms;
using dBadgeFirmwareUpgrade.CommandLineModel;
using dBadgeFirmwareUpgrade.ResourceModel;
using dBadgeFirmwareUpgrade.IniFileModel;

namespace dBadgeFirmwareUpgrade
{
    /// <summary>
    /// Start-up order matters: CommandLine.Process fills in the switches that IniFile.Initialise
    /// reads to choose the settings folder.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Process the command line
            CommandLine.Process(args);

            // Setup strongly typed resources
            Resource.Initialise();

            // Initialise the ini file framework
            IniFile.Initialise();

            Application.EnableVisualStyles();
            // Must run before the first window is created, so it comes before MainForm.Instance.
            Application.SetCompatibleTextRenderingDefault(false);

            // This is the main form, created (but not shown).
            MainForm form = MainForm.Instance;

            // This is the main loop of the programme.
            Application.Run(form);
        }
    }
}
