/*
 * Upgrades an instrument's firmware over a serial link from a ribbon form and carries the byte
 * protocol used for it. A click on the upgrade button runs CheckFile, which parses the image
 * file's two text header lines into the static TransferMembers fields and verifies a checksum,
 * then starts a CommunicationThread worker. On that worker OnDoWork reads the instrument's header
 * block for its version and battery voltage, asks the user through message boxes marshalled to the
 * UI thread, and calls UpgradeFirmware, which runs bootstrap, boot code transfer, boot execution,
 * base code transfer and the flash update in that order, stopping at the first failure. Every
 * exchange is a command block built by MakeCommandBlock and a reply validated by CheckReplyBlock,
 * both resting on CalcCheckSum. The Idle handler enables or hides controls from the worker's mode,
 * and a cancel flag set on the UI thread is polled by the transfer loops.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using dBadgeFirmwareUpgrade.CommandLineModel;
using dBadgeFirmwareUpgrade.IniFileModel;
using dBadgeFirmwareUpgrade.ResourceModel;
using dBadgeFirmwareUpgrade.SerialPortModel;
using dBadgeFirmwareUpgrade.ConversionModel;
using dBadgeFirmwareUpgrade.HelpModel;
using dBadgeFirmwareUpgrade.Strings;

namespace dBadgeFirmwareUpgrade
{
    //*********************************************************************************
    /// <summary>
    /// The main form of the application.
    /// </summary>
    //*********************************************************************************
    public partial class MainForm : DevExpress.XtraBars.Ribbon.RibbonForm
    {
        #region General constants

        /// <summary>
        /// Used when the INI file has no communications entry: MainForm_Shown splits it on commas
        /// into the port's settings array, and FormClosed joins that array back with commas and
        /// stores it, so the default has two fields.
        /// </summary>
        public const string DEFAULT_SETTINGS = "COM1,Y";
        /// <summary>
        /// Number of characters ReadSerialNumber copies out of the header block, starting at header
        /// byte 10, so a successful read yields exactly seven characters.
        /// </summary>
        public const int SERIAL_NUMBER_LENGTH = 7;
        public const string COMMAND_TERMINATION = ")\r";
        public const string GLSERIAL_COMMAND = "glserial";
        public const string GVERSION_COMMAND = "gversion";
        public const string GDATA_COMMAND = "gdata(";
        public const string GMODEL_COMMAND = "gmodel";
        public const string ZSRV_COMMAND = "zsrv";
        public const string GTESTZL_3_COMMAND = "gtestzl(3)";
        public const string DSDL_M_COMMAND = "dsdl(m)";
        public const string DSDL_COMMAND = "dsdl";
        public const string COMMAND_OPEN_BRACKET = "(";
        public const string COMMAND_CLOSE_BRACKET = ")";
        public const string COMMAND_DELIMITER = ",";
        public const int MAX_PACKET_SIZE = 69;
        #endregion

        #region Core communications constants

        public const Byte SYNC_BYTE = 0x54;
        public const Byte ACK_BYTE = 0x01;
        public const Byte ACK_RESPONSE_BYTE = 0x02;
        public const Byte NACK_RESPONSE_BYTE = 0x03;

        #endregion

        #region Extended communications constants

        /// <summary>
        /// Threshold in volts that ReadBatteryVoltage's result must reach before OnDoWork starts
        /// the upgrade; OnProgressChanged also passes it into the low-battery message. The test is
        /// greater-or-equal, so a reading of exactly 2.10 V passes.
        /// </summary>
        public const double BATTERY_CUT_OFF = 2.1;

        /// <summary>
        /// At int.MaxValue the retry loops in StartBootStrap and SendCode in practice run until a
        /// valid reply arrives or CancelClicked becomes true; a smaller value would bound the
        /// attempts made for each command.
        /// </summary>
        public const int RETRY_COUNT = int.MaxValue;

        public int SERIAL_NUMBER_LEN = 7;
        #endregion

        #region local definitions

        /// <summary>
        /// Chooses the command layout in MakeCommandBlock: SMALL gives a 22-byte block with the
        /// plain sync pair, BIG a 136-byte block with the ALT sync pair, and the checksum always
        /// lands in the last two bytes of whichever is chosen.
        /// </summary>
        [FlagsAttribute()]
        public enum EBlockSizeSelect : int
        {
            BIG = 0,
            SMALL = 1
        }

        /// <summary>
        /// Result of CompareVersion; OnDoWork switches on it to pick which yes/no question to ask
        /// before an upgrade, and UNKNOWN is returned whenever either version string is missing or
        /// not five characters long.
        /// </summary>
        public enum EFirmwareCompareResult : int
        {
            UNKNOWN = 0,
            SAME = 1,
            OLDER = 2,
            NEWER = 3,
            DIFFERENT_TYPE = 4
        }

        /// <summary>
        /// Values for the first two bytes of a block. MakeCommandBlock writes the plain command
        /// pair for small blocks and the ALT pair for big ones, while CheckReplyBlock accepts
        /// either the plain or the ALT reply value in each of the two positions, checked
        /// independently.
        /// </summary>
        public enum ECommsChar : int
        {
            COMMAND_SYNC_1 = 0xE8,
            COMMAND_SYNC_2 = 0xC6,
            ALT_COMMAND_SYNC_1 = 0xF8,
            ALT_COMMAND_SYNC_2 = 0xD6,
            REPLY_SYNC_1 = 0xD7,
            REPLY_SYNC_2 = 0xB5,
            ALT_REPLY_SYNC_1 = 0xE7,
            ALT_REPLY_SYNC_2 = 0xC5
        }

        /// <summary>
        /// Byte positions inside command and reply blocks. Each checksum pair sits in the last two
        /// bytes of its block: 20 and 21 of a 22-byte block, 134 and 135 of a 136-byte command, and
        /// 132 and 133 of a 134-byte reply.
        /// </summary>
        public enum ECommsOffset : int
        {
            COMMAND_SYNC_1 = 0,
            COMMAND_SYNC_2 = 1,
            COMMAND_SIZE = 2,
            COMMAND_COMMAND = 3,
            COMMAND_DATA = 4,
            COMMAND_CS_1 = 20,
            COMMAND_CS_2 = 21,
            COMMAND_CS_1_BIG = 134,
            COMMAND_CS_2_BIG = 135,
            REPLY_SYNC_1 = 0,
            REPLY_SYNC_2 = 1,
            REPLY_DATA = 4,
            REPLY_SHORT_CS_1 = 20,
            REPLY_SHORT_CS_2 = 21,
            REPLY_LONG_CS_1 = 132,
            REPLY_LONG_CS_2 = 133,
        }

        /// <summary>
        /// Block lengths in bytes. A small command is 4 header bytes, 16 data bytes and 2 checksum
        /// bytes (22); a long reply is 4 header bytes, the 128-byte header block and 2 checksum
        /// bytes (134); a big command is 4 header bytes, a 2-byte address plus 128 data bytes and 2
        /// checksum bytes (136), the layout SendCode fills.
        /// </summary>
        public enum ECommsSize : int
        {
            COMMAND_BLOCK = 22,
            COMMAND_BLOCK_BIG = 136,
            COMMAND_DATA = 16,
            REPLY_BLOCK_SHORT = 22,
            REPLY_BLOCK_LONG = 134,
            HEADER_BLOCK = 128,
            REPLY_TRIM = 6,
            DATE_TIME = 6
        }

        /// <summary>
        /// Timeouts in milliseconds. REPLY_RX bounds each ReadBlock call, and Eeprom2Flash divides
        /// FLASH_RX by REPLY_RX to get 30 polling reads while the instrument writes its flash.
        /// </summary>
        public enum ECommsTimeOut : int
        {
            REPLY_RX = 1000,
            FLASH_RX = 30000,
            SEARCH_INTERVAL = 1000
        }

        /// <summary>
        /// Codes written into the command byte at offset 3 of a block; the upgrade path uses
        /// DOWNLOAD_HEADER for every header read, then SET_BOOT_MODE, LOAD_BOOT_CODE,
        /// EXECUTE_BOOT_CODE and EXECUTE_FLASH_UPDATE in that order.
        /// </summary>
        public enum ECommsCommand : int
        {
            DOWNLOAD_HEADER = 0x01,
            DOWNLOAD_RUN = 0x02,
            DELETE_ALL = 0x40,
            RESET_RTC = 0x24,
            SET_LCD_CONTRAST = 0x20,
            SET_CAL_TARGET = 0x21,
            SET_DISPLAY_MODE = 0x22,
            SET_LANGUAGE = 0x23,
            SET_LINE_1 = 0x25,
            SET_LINE_2 = 0x26,
            SET_ALARM_ENABLE = 0x27,
            SET_ALARM_LEVELS = 0x28,
            LOAD_BOOT_CODE = 0x70,
            EXECUTE_FLASH_UPDATE = 0x71,
            EXECUTE_BOOT_CODE = 0x72,
            SET_SERIAL_NUMBER = 0x7a,
            SET_BOOT_MODE = 0x7b,
            SET_MODEL = 0x7e
        }

        /// <summary>
        /// Returned by CheckReplyBlock: NONE when every check passes, otherwise the first check
        /// that failed, and the checks run in the same order as the members after NONE are listed.
        /// </summary>
        [Flags]
        public enum ReceiveError : int
        {
            NONE,
            NULL_BLOCK,
            BLOCK_LENGTH,
            FIRST_SYNC,
            SECOND_SYNC,
            CHECKSUM,
            ERROR_BYTE
        }

        /// <summary>
        /// Tells UpdateStatusHistory where to put Environment.NewLine around a message: nowhere,
        /// before it, after it, or on both sides.
        /// </summary>
        private enum EStatusHistoryNewLine : int
        {
            NONE = 0,
            BEFORE = 1,
            AFTER = 2,
            BOTH = 3
        }

        //******************************************************
        // models
        //******************************************************

        private const string MODEL_35X = "35X";
        /// <summary>
        /// Model names that ReadModel returns and MakeModelBlock accepts; ReadModel first compares
        /// the decoded family number with MODEL_350 and only then looks at the model id byte to
        /// choose among the three.
        /// </summary>
        private const string MODEL_350 = "350";
        private const string MODEL_352 = "352";

        //******************************************************
        // model ids
        //******************************************************

        private const string MODEL_ID_35X = "255";
        /// <summary>
        /// Model ids kept as decimal strings: ReadModel compares them with header byte 2 turned
        /// into a string by ToString, and MakeModelBlock turns them back into bytes with
        /// Convert.ToByte, so "255" becomes 0xFF.
        /// </summary>
        private const string MODEL_ID_350 = "0";
        private const string MODEL_ID_352 = "1";

        //******************************************************
        // level numbers
        //******************************************************

        private const int LEVEL_NUMBER_35X = 0;
        private const int LEVEL_NUMBER_350 = 1;
        private const int LEVEL_NUMBER_352 = 2;

        //******************************************************
        // download modes
        //******************************************************

        private const uint BOOT_CODE = 0;							// boot program flash
        /// <summary>
        /// The two values TransferMembers.codeArea takes; SendCode switches on them to pick where
        /// in the image file to start reading and how many bytes to send.
        /// </summary>
        private const uint BASE_CODE = 1;							// base code flash

        //******************************************************
        // other models
        //******************************************************

        private const string MODEL_X = "666";
        private const string MODEL_600 = "600";
        private const string MODEL_601 = "601";
        private const string MODEL_602 = "602";
        private const string MODEL_610 = "610";
        private const string MODEL_611 = "611";
        private const string MODEL_612 = "612";

        private static string[] MODELS = {MODEL_35X, MODEL_350, MODEL_352};

        //******************************************************
        // transfer members (from V3.12)
        //******************************************************

        private class TransferMembers
        {
            /// <summary>
            /// These static fields carry the state shared by CheckFile, UpgradeFirmware and its
            /// steps, and they keep their values from one upgrade to the next. CheckFile must run
            /// first so headerSize, bootStart and bootFSize describe the selected file; CheckFile
            /// resets headerSize and UpgradeFirmware resets totalBlocksSent, while the rest keep
            /// their last values until something overwrites them.
            /// </summary>
            public static string path = null;							// path to firmware image file
            public static string model = string.Empty;					// firmware image file model
            public static string version = string.Empty;				// firmware image file version
            /// <summary>
            /// Counts each header line's length plus two terminator bytes; SendCode seeks past it
            /// to reach the boot code, and CheckFile adds bootFSize to it to find the start of the
            /// checksummed base area.
            /// </summary>
            public static uint headerSize = 0;							// size of the text header at start of image file
            public static uint bootFSize = 0;							// size of boot code part of firmware image
            public static uint bootStart = 0;							// boot code start address
            public static uint checksum = 0;							// image file checksum
            public static uint startAddress = 0;						// flash start address
            public static uint baseFSize = 0;							// size of base code
            public static uint codeArea = 0;							// boot or base program select bit
            public static uint page = 0;								// flash page
            public static uint destinationOffset = 0;					// destination offset
            public static uint fSize = 0;								// actual size of boot or base program in the file
            public static uint ad = 0;									// address counter
            public static uint addr = 0;								// calculated address to send
            public static uint block = 0;								// block sent counter
            /// <summary>
            /// Drives the progress bar: SendCode adds one per block before sending it and
            /// Eeprom2Flash one per polling read, measured against the maximum that
            /// TotalNumberOfBlocks gives.
            /// </summary>
            public static uint totalBlocksSent = 0;						// total actual blocks sent
        }

        #endregion

        #region instrument communications support

        //*********************************************************************************
        /// <summary>
        /// The class that handles instrument communications.
        /// </summary>
        //*********************************************************************************
        public class CommunicationThread : BackgroundWorker
        {
            #region ECommunicationMode

            /// <summary>
            /// IDLE means no work is running. OnRunWorkerCompleted sets it back after every run,
            /// and OnIdle enables the upgrade and communication items and hides the progress and
            /// cancel items only while the worker is IDLE.
            /// </summary>
            public enum ECommunicationMode : int
            {
                IDLE = 0,
                UPGRADING = 1
            }

            #endregion

            #region EProgressId

            /// <summary>
            /// ReportProgress's percentage argument carries one of these ids instead of a
            /// percentage, and OnProgressChanged casts it back to decide how to read UserState.
            /// </summary>
            protected enum EProgressId : int
            {
                COMMUNICATION_PROGRESS = 0,
                FILE_PROGRESS = 1
            }

            #endregion

            #region ECommunicationProgress

            /// <summary>
            /// Sent as UserState together with COMMUNICATION_PROGRESS; OnProgressChanged turns
            /// LOOKING, ABORTED_BY_USER, FIRMWARE_NO, BATTERY_NO and BATTERY_LOW into status
            /// history lines and passes the others over.
            /// </summary>
            protected enum ECommunicationProgress : int
            {
                LOOKING = 0,
                ABORTED_BY_USER = 1,
                FOUND_NO = 2,
                FOUND_YES = 3,
                FIRMWARE_YES = 4,
                FIRMWARE_NO = 5,
                BATTERY_YES = 6,
                BATTERY_NO = 7,
                BATTERY_LOW = 8
            }

            #endregion

            #region EFileProgress

            protected enum EFileProgress : int
            {
                UNKNOWN = 0,
                SAME = 1,
                OLDER = 2,
                NEWER = 3,
                DIFFERENT_TYPE = 4
            }

            #endregion

            #region members

            /// <summary>
            /// The current communication mode.
            /// </summary>
            private ECommunicationMode communicationMode;

            /// <summary>
            /// A reference to the main form.
            /// </summary>
            private MainForm form;

            /// <summary>
            /// Locker object.
            /// </summary>
            private object locker = new object();

            #endregion

            #region ctor

            /// <summary>
            /// Constructor.
            /// </summary>
            public CommunicationThread()
            {
                // Both flags must be set: BackgroundWorker throws from ReportProgress when
                // progress reporting is off, and from CancelAsync, which
                // KillInstrumentCommunicationThread calls, when cancellation support is off.
                WorkerReportsProgress = true;
                WorkerSupportsCancellation = true;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="formIn">The main form.</param>
            public CommunicationThread(MainForm formIn) : this()
            {
                // Every instrument exchange in OnDoWork goes through this form reference; when it
                // is null OnDoWork cancels the run at once.
                form = formIn;
            }

            #endregion

            #region properties

            /// <summary>
            /// The current communication mode.
            /// </summary>
            public ECommunicationMode CommunicationMode
            {
                get
                {
                    // The mode is read by the Idle handler on every idle pass and written around
                    // each run, so all access goes through this worker's own locker.
                    lock (locker)
                    {
                        return communicationMode;
                    }
                }

                set
                {
                    lock (locker)
                    {
                        communicationMode = value;
                    }
                }
            }

            #endregion

            #region non-dispatched methods

            /// <summary>
            /// A delay method that is cancellation aware.
            /// </summary>
            /// <param name="waitMS">The requested wait time in ms.</param>
            /// <returns>True if successful.</returns>
            public bool DelayFor(int waitMS)
            {
                // Sleeps in 10 ms steps and checks CancellationPending before each step, so waits
                // round up to a multiple of 10: a request of 25 ms sleeps three times (25, 15, 5)
                // before waitMS goes negative. Returns false as soon as a cancel is pending, true
                // after the full wait; zero or negative input returns true at once.
                while (waitMS > 0)
                {
                    if (CancellationPending)
                    {
                        return false;
                    }

                    Thread.Sleep(10);
                    waitMS -= 10;
                }

                return true;
            }

            #endregion

            #region dispatched methods

            /// <summary>
            /// Called when a new thread is running.
            /// </summary>
            /// <param name="e">Event data.</param>
            protected override void OnDoWork(DoWorkEventArgs e)
            {
                // With no form there is nothing to talk to; setting e.Cancel marks the run as
                // cancelled, so OnRunWorkerCompleted skips CommunicationThreadComplete but still
                // resets the mode.
                if (form == null)
                {
                    e.Cancel = true;
                    return;
                }

                // A CancelAsync issued between RunWorkerAsync and this point ends the run before
                // the port is touched.
                if (CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Only UPGRADING does any work; IDLE and any other value leave OnDoWork at once
                // and the run completes normally.
                switch (CommunicationMode)
                {
                    case ECommunicationMode.IDLE:
                        break;

                    case ECommunicationMode.UPGRADING:
                    {
                        DialogResult result;

                        // engineering override skips the version and battery checks
                        bool skipVersion = CommandLine.ParameterExists(CommandLine.ENGINEERING_MODE);

                        // read the dBadge firmware to let the user know.
                        ReportProgress((int)EProgressId.COMMUNICATION_PROGRESS, ECommunicationProgress.LOOKING);           // just output the "looking..." msg
                        // ReadFirmware opens, queries and closes the port on this worker thread; a
                        // null result means no valid header reply, which ends the run with
                        // FIRMWARE_NO unless the engineering switch is present.
                        form.CurrentFirmware = form.ReadFirmware();                                                         // read the current firmware from the instrument

                        // verify the instrument responded
                        if ((form.CurrentFirmware != null) || (skipVersion))
                        {
                            ReportProgress((int)EProgressId.COMMUNICATION_PROGRESS, ECommunicationProgress.FIRMWARE_YES);

                            // Yes is the starting value so that a compare result matching none of
                            // the cases below goes straight on to the battery check without a
                            // question.
                            result = DialogResult.Yes;
                            // CompareVersion reads the CurrentFirmware just stored and the image
                            // version CheckFile stored before the worker started. Each case asks
                            // through ShowApplicationMessageBox, which runs on the UI thread and
                            // blocks this worker until the user answers.
                            switch (form.CompareVersion)
                            {
                                case MainForm.EFirmwareCompareResult.UNKNOWN:
                                    // UNKNOWN also covers an engineering run in which ReadFirmware
                                    // failed, because CurrentFirmware is then null.
                                    result = form.ShowApplicationMessageBox(Strings.SRGeneral.UnknownFirmwareQuestion, Application.ProductName + " - " + Strings.SRGeneral.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    ReportProgress((int)EProgressId.FILE_PROGRESS, EFileProgress.UNKNOWN);
                                    break;

                                case MainForm.EFirmwareCompareResult.SAME:
                                    result = form.ShowApplicationMessageBox(Strings.SRGeneral.SameFirmwareQuestion, Application.ProductName + " - " + Strings.SRGeneral.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    break;

                                case MainForm.EFirmwareCompareResult.NEWER:
                                    result = form.ShowApplicationMessageBox(Strings.SRGeneral.NewerFirmwareQuestion, Application.ProductName + " - " + Strings.SRGeneral.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    break;

                                case MainForm.EFirmwareCompareResult.OLDER:                                         
									result = form.ShowApplicationMessageBox(Strings.SRGeneral.OlderFirmwareQuestion, Application.ProductName + " - " + Strings.SRGeneral.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    ReportProgress((int)EProgressId.FILE_PROGRESS, EFileProgress.OLDER);

                                    break;

                                case MainForm.EFirmwareCompareResult.DIFFERENT_TYPE:
                                    result = form.ShowApplicationMessageBox(Strings.SRGeneral.DifferentFirmwareQuestion, Application.ProductName + " - " + Strings.SRGeneral.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                    ReportProgress((int)EProgressId.FILE_PROGRESS, EFileProgress.DIFFERENT_TYPE);
                                    break;
                            }

                            if (result == DialogResult.Yes)        // upgrade is Yes
                            {
                                // A second header read, separate from ReadFirmware's, supplies the
                                // voltage, so the instrument must answer twice before the upgrade
                                // starts.
                                double battery = form.ReadBatteryVoltage();
                                // ReadBatteryVoltage returns 0 when it gets no reply, which ends
                                // in BATTERY_NO unless the engineering switch is set.
                                if ((battery > 0) || (skipVersion))
                                {
                                    ReportProgress((int)EProgressId.COMMUNICATION_PROGRESS, ECommunicationProgress.BATTERY_YES);

                                    // Readings above zero but under the cut-off stop here without
                                    // touching the firmware and report BATTERY_LOW; the
                                    // engineering switch skips the comparison altogether.
                                    if ((battery >= BATTERY_CUT_OFF) || (skipVersion))
                                    {
                                        // UpgradeFirmware writes its own success or failure line
                                        // to the history; only a true result adds the information
                                        // box, and either way the run ends without a further
                                        // progress report.
                                        bool upgraded = form.UpgradeFirmware();
                                        if (upgraded)
                                            form.ShowApplicationMessageBox(Strings.SRGeneral.BlueLED, Application.ProductName + " - " + Strings.SRGeneral.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        return;
                                    }
                                    else
                                    {
                                        ReportProgress((int)EProgressId.COMMUNICATION_PROGRESS, ECommunicationProgress.BATTERY_LOW);
                                        return;
                                    }
                                }
                                else
                                {
                                    ReportProgress((int)EProgressId.COMMUNICATION_PROGRESS, ECommunicationProgress.BATTERY_NO);
                                    return;
                                }
                            }
                            else        // user requests stop then
                            {
                                // Declining a question ends the run here; nothing has been sent to
                                // the instrument beyond the header read.
                                ReportProgress((int)EProgressId.COMMUNICATION_PROGRESS, ECommunicationProgress.ABORTED_BY_USER);
                                return;
                            }
                        }
                        else
                        {
                            // After FIRMWARE_NO the switch falls through to break and the run
                            // completes normally, so OnRunWorkerCompleted still calls
                            // CommunicationThreadComplete.
                            ReportProgress((int)EProgressId.COMMUNICATION_PROGRESS, ECommunicationProgress.FIRMWARE_NO);
                        }

                        break;
                    }

                    default:
                        break;
                }
            }

            /// <summary>
            /// Called when the progress is changed.
            /// </summary>
            /// <param name="e">Event data.</param>
            protected override void OnProgressChanged(ProgressChangedEventArgs e)
            {
                if (form != null)
                {
                    // BackgroundWorker raises this on the thread that called RunWorkerAsync, here
                    // the UI thread, so the history is updated directly; ProgressPercentage holds
                    // an EProgressId, not a percentage.
                    switch ((EProgressId)e.ProgressPercentage)
                    {
                        case EProgressId.COMMUNICATION_PROGRESS:
                        {
                            switch ((ECommunicationProgress)e.UserState)
                            {
                                case ECommunicationProgress.LOOKING:
                                    form.UpdateStatusHistory(Strings.SRGeneral.LookingForDBadge, EStatusHistoryNewLine.AFTER);
                                    break;

                                case ECommunicationProgress.ABORTED_BY_USER:
                                    form.UpdateStatusHistory(Strings.SRGeneral.AbortedByUser, EStatusHistoryNewLine.AFTER);
                                    break;

                                case ECommunicationProgress.FIRMWARE_NO:
                                    form.UpdateStatusHistory(Strings.SRGeneral.DBadgeNotFound, EStatusHistoryNewLine.AFTER);
                                    break;

                                case ECommunicationProgress.BATTERY_NO:
                                    // ReadBatteryVoltage returns 0 when the header read fails, so
                                    // this case shares the not-found line with FIRMWARE_NO.
                                    form.UpdateStatusHistory(Strings.SRGeneral.DBadgeNotFound, EStatusHistoryNewLine.AFTER);
                                    break;

                                case ECommunicationProgress.BATTERY_LOW:
                                    form.UpdateStatusHistory(Strings.SRGeneral.BatteryTooLow(MainForm.BATTERY_CUT_OFF), EStatusHistoryNewLine.AFTER);
                                    break;

                                default:
                                    break;
                            }
                            break;
                        }
                        default:
                            break;
                    }
                }

                // The base call raises the public ProgressChanged event after the history has been
                // updated, for any other subscriber.
                base.OnProgressChanged(e);
            }

            /// <summary>
            /// Called when the worker is done.
            /// </summary>
            /// <param name="e">Event data.</param>
            protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
            {
                // CommunicationThreadComplete runs only after a run that neither threw nor was
                // cancelled.
                if ((e.Error == null) && (!e.Cancelled))
                {
                    if (form != null)
                    {
                        form.CommunicationThreadComplete();
                    }
                }

                // The reset to IDLE happens in every case, including errors and cancellation,
                // which is what lets the Idle handler re-enable the controls and hide the progress
                // items.
                CommunicationMode = ECommunicationMode.IDLE;

                base.OnRunWorkerCompleted(e);
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// The current instance of the main form.
        /// </summary>
        private static MainForm instance = null;

        /// <summary>
        /// The communication thread.
        /// </summary>
        private CommunicationThread communicationWorkerThread;

        /// <summary>
        /// Full path of the chosen image file; it is set only through ImageFilePathText, which also
        /// updates the version and the text box.
        /// </summary>
        private string imageFilePathText;

        /// <summary>
        /// Written both by the ImageFilePathText setter and by CheckFile; the value CheckFile
        /// writes is the one CompareVersion can use.
        /// </summary>
        private string imageFileVersion;

        /// <summary>
        /// Instrument version as "NN.NN" from ReadFirmware, or null after a failed read; reached
        /// only through CurrentFirmware under the form's locker.
        /// </summary>
        private string currentFirmware;

        /// <summary>
        /// The idle event handler.
        /// </summary>
        private EventHandler idleEventHandler;

        /// <summary>
        /// The serial port used to talk to the instrument.
        /// </summary>
        private SerialPort port = new SerialPort();

        #region object definition

        //*********************************************************************************
        /// <summary>
        /// Builder.
        /// </summary>
        //*********************************************************************************
        public MainForm()
        {
            InitializeComponent();
        }

        #endregion

        #region public methods
        //*********************************************************************************
        /// <summary>
        /// Creates an instance of the form.
        /// </summary>
        //*********************************************************************************
        public static MainForm Instance
        {
            get
            {
                // Created on first access; later reads return the same object.
                if (instance == null)
                {
                    instance = new MainForm();
                }

                return instance;
            }
        }


        #endregion

        #region main form events

        #region Load

        //*********************************************************************************
        /// <summary>
        /// Called when the form is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //*********************************************************************************
        private void MainForm_Load(object sender, EventArgs e)
        {
            //******************************************************
            // fix the title text and icon
            //******************************************************

            mainRibbon.ApplicationCaption = SRGeneral.DefaultApplicationCaption;
            // Resource lookups can return null; in that case the form keeps its current icon and
            // the ribbon keeps its current bitmap.
            Icon applicationIcon = Resource.GetIcon("Icons.ApplicationIcon.ico");
            if (applicationIcon != null)
            {
                this.Icon = applicationIcon;
            }

            this.Text = Application.ProductName;

            Bitmap applicationBitmap = Resource.GetBitmap("Bitmaps.Flash_24x24.gif");
            if (applicationBitmap != null)
            {
                mainRibbon.ApplicationIcon = applicationBitmap;
            }

            //******************************************************
            // dock
            //******************************************************

            this.mainRibbon.Minimized = true;

            //******************************************************
            // read persistent data from last session
            //******************************************************

            ImageFilePathText = IniFile.ReadString(IniFile.MAIN_FORM, IniFile.PATH, SRGeneral.SelectImagePath);
        }

        #endregion

        #region shown
        //*********************************************************************************
        /// <summary>
        /// Called when the form is shown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //*********************************************************************************
        private void MainForm_Shown(object sender, EventArgs e)
        {
            //******************************************************
            // setup comm port
            //******************************************************

            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            port.hideWarnings = false;
            // Settings come from the INI file, falling back to DEFAULT_SETTINGS, and are split on
            // commas into the array that FormClosed later joins back and stores.
            port.CommunicationSettings = IniFile.ReadString(IniFile.COMMUNICATIONS, IniFile.SETTINGS, DEFAULT_SETTINGS).Split(',');
            port.infraRed = true;

            //******************************************************
            // events
            //******************************************************

            idleEventHandler = new EventHandler(OnIdle);
            // Application.Idle is a static event, so the handler is kept in a field for removal in
            // FormClosed; OnIdle then refreshes the button and status bar states each time the
            // message queue empties.
            System.Windows.Forms.Application.Idle += idleEventHandler;

            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        #endregion

        #region closing

        //*********************************************************************************
        /// <summary>
        /// Called when the form is closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //*********************************************************************************
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        //*********************************************************************************
        /// <summary>
        /// Called when the form is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //*********************************************************************************
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Removing the Idle handler first stops OnIdle from touching controls of a closing
            // form; the worker only receives a cancel request and is not waited for.
            Application.Idle -= idleEventHandler;
            KillInstrumentCommunicationThread();

            // The path and port settings go into the INI model on every close, and the file is
            // written to disk only when IniFile reports a change.
            IniFile.WriteString(IniFile.MAIN_FORM, IniFile.PATH, ImageFilePathText);
            IniFile.WriteString(IniFile.COMMUNICATIONS, IniFile.SETTINGS, String.Join(",", port.CommunicationSettings));

            if (IniFile.IsDirty)
            {
                IniFile.Write();
            }
        }
        #endregion

        #region application menu related
        //*********************************************************************************
        /// <summary>
        /// Called when the Exit option is chosen on the Application menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="event"></param>
        //*********************************************************************************
        private void exitItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Close raises FormClosing and FormClosed, so the settings are saved on this path too.
            this.Close();
        }
        #endregion

        #region instrument menu related




        //*********************************************************************************
        /// <summary>
        /// Called when the Communication option is chosen on the Options menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="event"></param>
        //*********************************************************************************
        private void communicationItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            SerialOptionForm dialog = new SerialOptionForm(this);
            // ShowDialog blocks until the dialog closes; OnIdle disables this item while a worker
            // is not IDLE, so the dialog cannot be opened during an upgrade.
            dialog.ShowDialog();
        }


        #endregion

        #region help menu related




        //*********************************************************************************
        /// <summary>
        /// Handler for the About menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //*********************************************************************************
        private void aboutItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            AboutForm dlg = new AboutForm();
            dlg.ShowDialog();
        }
        #endregion

        #region other events
        //*********************************************************************************
        /// <summary>
        /// Called when the form has nothing to do.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //*********************************************************************************
        private void OnIdle(object sender, EventArgs e)
        {
            bool enable;

            // The upgrade button needs a real path: an empty string or the prompt text used as the
            // INI default both count as no selection.
            if ((ImageFilePathText.Length == 0) || (ImageFilePathText == SRGeneral.SelectImagePath))
            {
                enable = false;
            }
            else
            {
                enable = true;
            }

            if (communicationWorkerThread != null)
            {
                // The &= keeps the button disabled while a worker exists and is not IDLE; a
                // finished worker left in the field counts as idle because OnRunWorkerCompleted
                // reset its mode.
                enable &= communicationWorkerThread.CommunicationMode == CommunicationThread.ECommunicationMode.IDLE;
            }

            performUpgrade.Enabled = enable;

            //******************************************************
            // options
            //******************************************************

            enable = true;

            if (communicationWorkerThread != null)
            {
                enable &= communicationWorkerThread.CommunicationMode == CommunicationThread.ECommunicationMode.IDLE;
            }

            communicationItem.Enabled = enable;

            //******************************************************
            // status bar
            //******************************************************

            BarItemVisibility vis = BarItemVisibility.Never;

            if (communicationWorkerThread != null)
            {
                // The progress bar and the cancel item are shown only while a worker exists and is
                // in a non-IDLE mode, and hidden again once it resets.
                if (communicationWorkerThread.CommunicationMode != CommunicationThread.ECommunicationMode.IDLE)
                {
                    vis = BarItemVisibility.Always;
                }
            }

            statusBarProgress.Visibility = vis;
            statusCancelItem.Visibility = vis;
        }
        #endregion

        #endregion

        #region form widget events

        private void performUpgrade_Click(object sender, EventArgs e)
        {
            // The history is cleared so each attempt starts with an empty log.
            statusHistory.Text = string.Empty;

            UpdateStatusHistory(SRGeneral.CheckingImageFile, EStatusHistoryNewLine.AFTER);

            // CheckFile must succeed before the worker starts: it fills TransferMembers with the
            // header size, boot start and boot size, and stores the image version that
            // CompareVersion compares.
            if (!CheckFile(ImageFilePathText))
            {
                UpdateStatusHistory(SRGeneral.ImageFileCorrupt, EStatusHistoryNewLine.AFTER);
                return;
            }

            // This caption labels the progress bar while the worker runs.
            statusBarProgress.Caption = SRGeneral.UpgradingDBadge;
            statusHistory.Focus();

            StartInstrumentCommunicationThread(CommunicationThread.ECommunicationMode.UPGRADING);
        }

        #region dynamic updates for use with dialogs
        //*********************************************************************************
        /// <summary>
        /// The delegate for ShowApplicationMessageBox.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        //*********************************************************************************
        private delegate DialogResult ShowApplicationMessageBoxDelegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

        //*********************************************************************************
        /// <summary>
        /// Gets called by the work thread to post a message box.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        //*********************************************************************************
        private DialogResult ShowApplicationMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Called from the UI thread by the cancel item and from the worker by OnDoWork; on the
            // worker, Invoke runs this same method on the UI thread, blocks until the box closes
            // and returns the user's answer, cast back from object.
            if (this.InvokeRequired == false)
            {
                return (XtraMessageBox.Show(this, text, caption, buttons, icon));
            }
            else
            {
                ShowApplicationMessageBoxDelegate method = new ShowApplicationMessageBoxDelegate(ShowApplicationMessageBox);
                return ((DialogResult)this.Invoke(method, new object[] { text, caption, buttons, icon }));
            }
        }

        //*********************************************************************************
        /// <summary>
        /// The delegate for UpdateStatusHistory.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="newLine"></param>
        //*********************************************************************************
        private delegate void UpdateStatusHistoryDelegate(string message, EStatusHistoryNewLine newLine);

        //*********************************************************************************
        /// <summary>
        /// Called by the work thread to add a formatted message to the history.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="newLine"></param>
        //*********************************************************************************
        private void UpdateStatusHistory(string message, EStatusHistoryNewLine newLine)
        {
            // Rebuilds the whole text each call, adds the newline where asked, then puts the caret
            // at the end and scrolls so the newest line is visible. Example: text "A" plus NewLine
            // with message "B" and AFTER gives "A", NewLine, "B", NewLine. Calls from the worker
            // are forwarded through Invoke and wait until the UI thread has finished.
            if (this.InvokeRequired == false)
            {
                try
                {
                    statusHistory.Properties.BeginUpdate();

                    string newMessage = statusHistory.Text;

                    switch (newLine)
                    {
                        case EStatusHistoryNewLine.BEFORE: newMessage = newMessage + Environment.NewLine + message; break;
                        case EStatusHistoryNewLine.AFTER: newMessage = newMessage + message + Environment.NewLine; break;
                        case EStatusHistoryNewLine.BOTH: newMessage = newMessage + Environment.NewLine + message + Environment.NewLine; break;
                        default: newMessage += message; break;
                    }

                    statusHistory.Text = newMessage;
                    statusHistory.SelectionStart = statusHistory.Text.Length;
                    statusHistory.ScrollToCaret();
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    // EndUpdate sits in finally so it always pairs with BeginUpdate, even when an
                    // exception in between is swallowed.
                    statusHistory.Properties.EndUpdate();
                }
            }
            else
            {
                UpdateStatusHistoryDelegate method = new UpdateStatusHistoryDelegate(UpdateStatusHistory);
                this.Invoke(method, new object[] { message, newLine });
            }
        }

        //*********************************************************************************
        /// <summary>
        /// The delegate for InitialiseProgress.
        /// </summary>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <param name="value"></param>
        //*********************************************************************************
        private delegate void InitialiseProgressDelegate(int minimum, int maximum, int value);

        //*********************************************************************************
        /// <summary>
        /// Called by the work thread to set the progress bar.
        /// </summary>
        /// <param name="minimum"></param>
        /// <param name="maximum"></param>
        /// <param name="value"></param>
        //*********************************************************************************
        private void InitialiseProgress(int minimum, int maximum, int value)
        {
            // Sets range and value together between BeginUpdate and EndUpdate; UpgradeFirmware
            // calls it with 0 to TotalNumberOfBlocks before any block is sent. Exceptions are
            // swallowed so a display problem does not stop the transfer.
            if (this.InvokeRequired == false)
            {
                try
                {
                    statusBarProgress.BeginUpdate();
                    statusBarProgressBar.Minimum = minimum;
                    statusBarProgressBar.Maximum = maximum;
                    statusBarProgress.EditValue = value;
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    statusBarProgress.EndUpdate();
                }
            }
            else
            {
                InitialiseProgressDelegate method = new InitialiseProgressDelegate(InitialiseProgress);
                this.Invoke(method, new object[] { minimum, maximum, value });
            }
        }

        //*********************************************************************************
        /// <summary>
        /// The delegate for SetProgress.
        /// </summary>
        /// <param name="value"></param>
        //*********************************************************************************
        private delegate void SetProgressDelegate(int value);

        //*********************************************************************************
        /// <summary>
        /// Called by the work thread to set the progress bar.
        /// </summary>
        /// <param name="value"></param>
        //*********************************************************************************
        private void SetProgress(int value)
        {
            // Same marshalling as InitialiseProgress; the value is the running totalBlocksSent
            // count, not a percentage, and the range it is shown against comes from
            // InitialiseProgress.
            if (this.InvokeRequired == false)
            {
                try
                {
                    statusBarProgress.BeginUpdate();
                    statusBarProgress.EditValue = value;
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    statusBarProgress.EndUpdate();
                }
            }
            else
            {
                SetProgressDelegate method = new SetProgressDelegate(SetProgress);
                this.Invoke(method, new object[] { value });
            }
        }

        #endregion
        #region

        /// <summary>
        /// Set by the cancel item on the UI thread and polled by the worker in StartBootStrap and
        /// SendCode, so both sides go through the form's locker. StartInstrumentCommunicationThread
        /// clears it before each run.
        /// </summary>
        public bool CancelClicked
        {
            get
            {
                lock (locker)
                {
                    return cancelClicked;
                }
            }

            set
            {
                lock (locker)
                {
                    cancelClicked = value;
                }
            }
        }

        #endregion

        #region

        /// <summary>
        /// Guards cancelClicked and currentFirmware; CommunicationThread uses its own separate
        /// locker for its mode.
        /// </summary>
        private object locker = new object();

        private bool cancelClicked;

        #endregion

        #region

        private void statusCancelItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Two confirmations are needed before the flag is set; the flag does not interrupt a
            // command already in flight, it takes effect at the next check in StartBootStrap or
            // SendCode.
            DialogResult result = ShowApplicationMessageBox(Strings.SRGeneral.CancelAreYouSureQuestion, Application.ProductName + " - " + Strings.SRGeneral.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                result = ShowApplicationMessageBox(Strings.SRGeneral.CancelUpgradeQuestion, Application.ProductName + " - " + Strings.SRGeneral.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    CancelClicked = true;
                }
            }
        }

        #endregion

        #endregion

        #region serial port handling

        #region

        public SerialPort Port
        {
            get
            {
                return port;
            }
        }

        #endregion

        #region

        public CommunicationThread CommunicationWorkerThread
        {
            get
            {
                return communicationWorkerThread;
            }
        }

        #endregion

        #region StartInstrumentCommunicationThread

        //*********************************************************************************
        /// <summary>
        /// Starts the communication thread.
        /// </summary>
        /// <param name="mode">The communication mode.</param>
        //*********************************************************************************
        private void StartInstrumentCommunicationThread(CommunicationThread.ECommunicationMode mode)
        {
            // Cleared before the new worker starts, so a cancel left over from a previous run
            // cannot stop this one.
            CancelClicked = false;
            if (communicationWorkerThread != null)
            {
                // KillInstrumentCommunicationThread only requests cancellation; the old worker can
                // still be running when the field is replaced.
                KillInstrumentCommunicationThread();
                communicationWorkerThread = null;
            }

            communicationWorkerThread = new CommunicationThread(this);
            // The mode is set before RunWorkerAsync so OnDoWork sees UPGRADING, and the Idle
            // handler sees a non-IDLE mode from its first pass.
            communicationWorkerThread.CommunicationMode = mode;
            communicationWorkerThread.RunWorkerAsync();
        }

        #endregion

        #region KillInstrumentCommunicationThread

        //*********************************************************************************
        /// <summary>
        /// Kills the instrument communication thread.
        /// </summary>
        //*********************************************************************************
        private void KillInstrumentCommunicationThread()
        {
            if (communicationWorkerThread != null)
            {
                // CancelAsync is called only while busy; it sets CancellationPending, which
                // OnDoWork's start and DelayFor check, while the upgrade steps themselves poll
                // CancelClicked.
                if (communicationWorkerThread.IsBusy)
                {
                    communicationWorkerThread.CancelAsync();
                }
            }
        }

        #endregion

        #region CommunicationThreadComplete

        //*********************************************************************************
        /// <summary>
        /// Called when the work thread is complete.
        /// </summary>
        //*********************************************************************************
        private void CommunicationThreadComplete()
        {

        }

        #endregion

        #region SendBlock

        public bool SendBlock(byte[] data)
        {
            // Sends the whole array from offset 0; a null array returns false without touching the
            // port.
            if (data == null)
                return false;
            else
                return SendBlock(data, data.Length, 0);
        }

        //*********************************************************************************
        /// <summary>
        /// Sends a block of data using the comms api.
        /// </summary>
        /// <param name="data">The data to be sent.</param>
        /// <param name="size">The size of the data block.</param>
        /// <param name="offset">The offset to the data.</param>
        /// <returns></returns>
        //*********************************************************************************
        public bool SendBlock(byte[] data, int size, int offset)
        {
            Boolean result = true;

            // Returns false without sending when the port is closed or when size and offset do not
            // fit: size below 1, a negative offset, or size plus offset beyond the array. Example:
            // a 22-byte array with size 22 and offset 1 needs 23 bytes and is rejected.
            if (!port.IsOpen)
            {
                return false;
            }

            //******************************************************
            // verify params
            //******************************************************

            if (data == null)
            {
                return false;
            }

            if (size < 1)
            {
                return false;
            }

            if (offset < 0)
            {
                return false;
            }

            if (data.Length < (size + offset))
            {
                return false;
            }

            //******************************************************
            // create send block
            //******************************************************

            byte[] send = new byte[size];
            // Only the requested slice is copied, so WriteBinary gets a buffer exactly size bytes
            // long.
            Array.Copy(data, offset, send, 0, size);

            //******************************************************
            // send
            //******************************************************

            try
            {
                port.WriteBinary(send, size);
            }
            catch (System.Exception)
            {
                // On a write exception the port's error flags are fetched, the values are not
                // used, and the send reports false.
                bool framingError, overRunError, parityError;
                port.GetErrorStatus(out framingError, out overRunError, out parityError);
                result = false;
            }

            return result;
        }

        #endregion

        #region ReceiveBlock

        //*********************************************************************************
        /// <summary>
        /// Receives a block of data using the comms api.
        /// </summary>
        /// <param name="size">The total size of the block to be received.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        /// <returns></returns>
        //*********************************************************************************
        public byte[] ReadBlock(int size, int timeout)
        {
            // Returns null when the port is closed, size or timeout is negative, the thread has an
            // abort request, the read throws, or a positive size comes back with a different
            // length. A size of 0 skips the length check and returns whatever ReadBinary gave.
            byte[] received = null;

            if (!port.IsOpen)
            {
                return null;
            }

            //******************************************************
            // verify params
            //******************************************************

            if (size < 0)
            {
                return null;
            }

            if (timeout < 0)
            {
                return null;
            }

            //******************************************************
            // check for abort
            //******************************************************

            if ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) == ThreadState.AbortRequested)
            {
                // Only a pending Thread.Abort is caught here; BackgroundWorker cancellation does
                // not set this thread state.
                return null;
            }

            //******************************************************
            // receive block
            //******************************************************

            try
            {
                // Callers pass ECommsTimeOut.REPLY_RX, so each read waits up to 1000 ms.
                received = port.ReadBinary(size, timeout);
            }
            catch (System.Exception)
            {
                bool framingError, overRunError, parityError;
                port.GetErrorStatus(out framingError, out overRunError, out parityError);
                received = null;
            }

            if ((size > 0) && (received != null))
            {
                if (received.Length != size)
                {
                    received = null;
                }
            }

            return received;
        }

        #endregion


        #region ReadSerialNumber

        //*********************************************************************************
        /// <summary>
        /// Reads the serial number of the dBadge.
        /// </summary>
        /// <returns>The serial number, or null on failure.</returns>
        //*********************************************************************************
        public string ReadSerialNumber()
        {
            string serialNumber = null;

            //******************************************************
            // open comm port
            //******************************************************

            if (!port.Open())
            {
                // Like ReadModel, ReadFirmware and ReadBatteryVoltage, this opens the port, sends
                // a small DOWNLOAD_HEADER command, reads a 134-byte reply and closes the port
                // again, returning null when the port fails to open.
                return null;
            }

            //******************************************************
            // send the read downloadable header command per page 17 of V2.68 comms spec
            //******************************************************

            byte[] sent = MakeCommandBlock(ECommsCommand.DOWNLOAD_HEADER, null);
            // The send result is not checked; a failed send shows up as a missing or invalid reply
            // below.
            SendBlock(sent);

            byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_LONG, (int)ECommsTimeOut.REPLY_RX);
            // The reply must be non-null, exactly 134 bytes and pass CheckReplyBlock before any
            // header byte is used.
            if ((received != null) && (received.Length == (int)ECommsSize.REPLY_BLOCK_LONG) && (CheckReplyBlock(received) == ReceiveError.NONE))
            {
                byte[] header = new byte[(int)ECommsSize.HEADER_BLOCK];
                // The header starts at reply offset 4 and is 128 bytes long, so header byte n is
                // reply byte n + 4.
                Array.Copy(received, (int)ECommsOffset.REPLY_DATA, header, 0, (int)ECommsSize.HEADER_BLOCK);

                serialNumber = string.Empty;
                // Header bytes 10 through 16 each become one char; a failed read leaves the result
                // null rather than empty.
                for (int i = 0; i < SERIAL_NUMBER_LENGTH; i++)
                {
                    serialNumber += (char)header[10 + i];
                }
            }

            //******************************************************
            // close comm port
            //******************************************************

            port.Close();

            // The port is closed before returning whether or not the read succeeded.
            return serialNumber;
        }

        #endregion

        #region ReadModel

        //*********************************************************************************
        /// <summary>
        /// Reads the model of the dBadge.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        public string ReadModel()
        {
            string model = null;

            //******************************************************
            // open comm port
            //******************************************************

            if (!port.Open())
            {
                return null;
            }

            //******************************************************
            // send the read downloadable header command per page 17 of V2.68 comms spec
            //******************************************************

            byte[] sent = MakeCommandBlock(ECommsCommand.DOWNLOAD_HEADER, null);
            SendBlock(sent);

            byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_LONG, (int)ECommsTimeOut.REPLY_RX);
            if ((received != null) && (received.Length == (int)ECommsSize.REPLY_BLOCK_LONG) && (CheckReplyBlock(received) == ReceiveError.NONE))
            {
                byte[] header = new byte[(int)ECommsSize.HEADER_BLOCK];
                Array.Copy(received, (int)ECommsOffset.REPLY_DATA, header, 0, (int)ECommsSize.HEADER_BLOCK);

                // Both parts come from Conversion.BCD2Str over header bytes starting at 0 and at
                // 1; code drops its first character and is then placed in front of family.
                String family = Conversion.BCD2Str(header, 0, 2);
                String code = Conversion.BCD2Str(header, 1, 2).Substring(1);

                string modelFull = code + family;             // full model number
                // Only a combined number equal to "350" is resolved further; anything else returns
                // null, as does an id byte other than 0, 1 or 255.
                if (modelFull == MODEL_350)          // if we have a 350 something, see old vctHW260.c for this code:
                {
                    // The id byte is compared as its decimal string, so 255 matches MODEL_ID_35X.
                    switch (header[2].ToString())       // 0 = 350, 1 = 352, 255 = 35X
                    {
                        case MODEL_ID_350:
                            model = MODEL_350;
                            break;

                        case MODEL_ID_352:
                            model = MODEL_352;
                            break;

                        case MODEL_ID_35X:
                            model = MODEL_35X;
                            break;

                        default:
                            break;
                    }
                }
            }

            //******************************************************
            // close comm port
            //******************************************************

            port.Close();

            return model;
        }

        #endregion

        #region MakeModelBlock

        //*********************************************************************************
        /// <summary>
        /// Makes the model block.
        /// </summary>
        /// <param name="model">The model identifier.</param>
        /// <returns></returns>
        //*********************************************************************************
        public byte[] MakeModelBlock(string model)
        {
            // The first two bytes are fixed; the third is the model id from the matching MODEL_ID
            // string, and any other model string leaves it at its default of zero.
            byte[] modelBlock = new byte[3];

            modelBlock[0] = 0x3c;
            modelBlock[1] = 0x5e;

            switch (model)
            {
                case MODEL_350:
                    modelBlock[2] = Convert.ToByte(MODEL_ID_350);
                    break;

                case MODEL_352:
                    modelBlock[2] = Convert.ToByte(MODEL_ID_352);
                    break;

                case MODEL_35X:
                    modelBlock[2] = Convert.ToByte(MODEL_ID_35X);
                    break;

                default:
                    break;
            }

            return modelBlock;
        }

        #endregion

        #region MakeCommandBlock

        //*********************************************************************************
        /// <summary>
        /// Creates and formats a small size block using the specified command
        /// and data if provided.
        /// </summary>
        /// <param name="command">The command to be used in the block.</param>
        /// <param name="data">Optional data block to be placed in the object. Of a size that fits the remaining space.</param>
        /// <returns></returns>
        //*********************************************************************************
        private byte[] MakeCommandBlock(ECommsCommand command, byte[] data)
        {
            // The small layout gives 22 bytes with room for 16 data bytes.
            return MakeCommandBlock(command, data, EBlockSizeSelect.SMALL);
        }

        //*********************************************************************************
        /// <summary>
        /// Creates and formats a block using the specified command
        /// and data if provided.
        /// </summary>
        /// <param name="command">The command to be used in the block.</param>
        /// <param name="data">Optional data block to be placed in the object. Of a size that fits the remaining space.</param>
        /// <param name="sizeSelect">Whether to create a big or small command block.</param>
        /// <returns></returns>
        //*********************************************************************************
        private byte[] MakeCommandBlock(ECommsCommand command, byte[] data, EBlockSizeSelect sizeSelect)
        {
            byte[] block = null;
            uint cs;

            switch (sizeSelect)
            {
                case EBlockSizeSelect.SMALL: block = new byte[(int)ECommsSize.COMMAND_BLOCK]; break;
                case EBlockSizeSelect.BIG: block = new byte[(int)ECommsSize.COMMAND_BLOCK_BIG]; break;
            }

            Array.Clear(block, 0, block.Length);

            switch (sizeSelect)
            {
                case EBlockSizeSelect.SMALL:
                    block[(int)ECommsOffset.COMMAND_SYNC_1] = (byte)ECommsChar.COMMAND_SYNC_1;
                    block[(int)ECommsOffset.COMMAND_SYNC_2] = (byte)ECommsChar.COMMAND_SYNC_2;
                    break;

                case EBlockSizeSelect.BIG:
                    block[(int)ECommsOffset.COMMAND_SYNC_1] = (byte)ECommsChar.ALT_COMMAND_SYNC_1;
                    block[(int)ECommsOffset.COMMAND_SYNC_2] = (byte)ECommsChar.ALT_COMMAND_SYNC_2;
                    break;
            }

            // The size byte holds half the block length: 11 for a 22-byte block and 68 for a
            // 136-byte block.
            block[(int)ECommsOffset.COMMAND_SIZE] = (byte)(block.Length / 2);
            block[(int)ECommsOffset.COMMAND_COMMAND] = (byte)command;

            if (data != null)
            {
                // Data is copied from offset 4 with no length check, so it must end before the
                // checksum: at most 16 bytes in a small block and 130 in a big one. SendCode's
                // 130-byte address-plus-data array fills the big block exactly.
                Array.Copy(data, 0, block, (int)ECommsOffset.COMMAND_DATA, data.Length);
            }

            // The checksum covers every byte before it and is stored low byte first at an even
            // offset, so a 16-bit word sum over the whole block, checksum included, comes to zero.
            cs = CalcCheckSum(block, (block.Length - 2));
            block[block.Length - 2] = (byte)(cs);
            block[block.Length - 1] = (byte)(cs >> 8);

            return block;
        }

        #endregion

        #region CalcCheckSum

        //*********************************************************************************
        /// <summary>
        /// Calculates the block checksum.
        /// </summary>
        /// <param name="data">The data to be checksummed.</param>
        /// <param name="size">The data size.</param>
        /// <returns></returns>
        //*********************************************************************************
        public static ushort CalcCheckSum(byte[] data, int size)
        {
            // Sums the first size bytes as little-endian 16-bit words, wrapping at 65536, and
            // returns the two's complement of the total. Example: bytes 0x01, 0x02 form 0x0201,
            // and 0x10000 - 0x0201 gives 0xFDFF. A total of zero gives 0x10000, which the ushort
            // cast turns into 0.
            ushort cs = 0;

            // An out-of-range size returns 0 without reading the array. The callers pass even
            // sizes (20, 132 or 134), so the loop reads whole words.
            if ((size > data.Length) || (size < 1))
            {
                return cs;
            }

            int i = 0;
            while (i < size)
            {
                ushort t = data[i++];
                t += (ushort)(data[i++] << 8);
                cs += t;
            }

            cs = (ushort)(0x10000 - cs);
            return cs;
        }

        #endregion

        #region CheckReplyBlock

        //*********************************************************************************
        /// <summary>
        /// Performs basic checks of a reply buffer.
        /// </summary>
        /// <param name="data">The data to check.</param>
        /// <returns></returns>
        //*********************************************************************************
        public ReceiveError CheckReplyBlock(byte[] data)
        {
            // Checks run in a fixed order and the first failure is returned: null, a length other
            // than 22 or 134, a sync byte matching neither its plain nor its ALT value, a checksum
            // mismatch, then a non-zero byte at offset 3.
            if (data == null)
            {
                return ReceiveError.NULL_BLOCK;
            }

            if ((data.Length != (int)ECommsSize.REPLY_BLOCK_SHORT) && (data.Length != (int)ECommsSize.REPLY_BLOCK_LONG))
            {
                return ReceiveError.BLOCK_LENGTH;
            }

            if ((data[(int)ECommsOffset.REPLY_SYNC_1] != (byte)ECommsChar.REPLY_SYNC_1) && (data[(int)ECommsOffset.REPLY_SYNC_1] != (byte)ECommsChar.ALT_REPLY_SYNC_1))
            {
                return ReceiveError.FIRST_SYNC;
            }

            if ((data[(int)ECommsOffset.REPLY_SYNC_2] != (byte)ECommsChar.REPLY_SYNC_2) && (data[(int)ECommsOffset.REPLY_SYNC_2] != (byte)ECommsChar.ALT_REPLY_SYNC_2))
            {
                return ReceiveError.SECOND_SYNC;
            }

            // The stored checksum is rebuilt low byte first from the last two bytes of the block
            // and compared with the sum recomputed over everything before them.
            uint cs = CalcCheckSum(data, (data.Length - 2));
            ushort tx;
            if (data.Length == (int)ECommsSize.REPLY_BLOCK_SHORT)
            {
                tx = (ushort)(data[(int)ECommsOffset.REPLY_SHORT_CS_1] + (data[(int)ECommsOffset.REPLY_SHORT_CS_2] * 256));
            }
            else
            {
                tx = (ushort)(data[(int)ECommsOffset.REPLY_LONG_CS_1] + (data[(int)ECommsOffset.REPLY_LONG_CS_2] * 256));
            }

            if (tx != cs)
            {
                return ReceiveError.CHECKSUM;
            }

            // Offset 3 holds the command byte in a command block; in a reply any non-zero value
            // there is returned as ERROR_BYTE, even when the checksum is correct.
            if (data[3] != 0)
            {
                return ReceiveError.ERROR_BYTE;
            }

            return ReceiveError.NONE;
        }

        #endregion

        #region unused routines

        #region SendBuffer

        //*********************************************************************************
        /// <summary>
        /// Sends a buffer and waits for the transmit queue to flush.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        //*********************************************************************************
        private bool SendBuffer(byte[] buffer)
        {
            // Writes the whole buffer, then polls the port's transmit queue count until it drops
            // to zero or 50,000,000 ticks pass; at 100 ns per tick that is five seconds.
            // Thread.Sleep(0) only yields the time slice, so the wait spins, and the method
            // returns true in every case, timeout included.
            port.WriteBinary(buffer);

            //******************************************************
            // wait for tx queue to flush
            //******************************************************

            long deadline = DateTime.Now.Ticks + 50000000;

            while (DateTime.Now.Ticks < deadline)
            {
                if (port.BytesUsedTQ <= 0)
                {
                    break;
                }

                Thread.Sleep(0);
            }

            return true;
        }

        #endregion





        #endregion


        #endregion

        #region firmware upgrade

        #region string properties
        //*********************************************************************************
        /// <summary>
        /// The image file path.
        /// </summary>
        //*********************************************************************************
        private string ImageFilePathText
        {
            get
            {
                return imageFilePathText;
            }

            set
            {
                // Setting the path also recomputes imageFileVersion from the file name and
                // refreshes the text box, so choosing a new file replaces the version CheckFile
                // stored until CheckFile runs again.
                imageFilePathText = value;

                //******************************************************
                // set image file version
                //******************************************************

                imageFileVersion = ExtractVersionFromPath(value);

                // The text box shows the string Conversion.CompactPath returns for the box's font
                // and width; the full path stays in imageFilePathText.
                imageFilePath.Text = Conversion.CompactPath(value, imageFilePath.Font, imageFilePath.Width);
            }
        }
        #endregion

        #region firmware image file
        //*********************************************************************************
        /// <summary>
        /// Called when the user clicks on the Browse for image file path button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //*********************************************************************************
        private void browseImageFilePath_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.DefaultExt = "bin";
            dlg.Filter = SRGeneral.BinFilter;
            dlg.FilterIndex = 0;

            // Only a confirmed choice replaces the path; cancelling the dialog keeps the current
            // selection.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                ImageFilePathText = dlg.FileName;
            }
        }
        #endregion

        #region firmware from instrument

        public string CurrentFirmware
        {
            get
            {
                // Written by OnDoWork on the worker and read there by CompareVersion; the lock
                // shares the form's locker with CancelClicked.
                lock (locker)
                {
                    return currentFirmware;
                }
            }

            set
            {
                lock (locker)
                {
                    currentFirmware = value;
                }
            }
        }

        //*********************************************************************************
        /// <summary>
        /// Reads the firmware version of the dBadge.
        /// </summary>
        /// <returns>The version, or null on failure.</returns>
        //*********************************************************************************
        public string ReadFirmware()
        {
            string firmware = null;

            if (port.Open())
            {
                byte[] sent = MakeCommandBlock(ECommsCommand.DOWNLOAD_HEADER, null);
                SendBlock(sent);

                byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_LONG, (int)ECommsTimeOut.REPLY_RX);
                if ((received != null) && (received.Length == (int)ECommsSize.REPLY_BLOCK_LONG) && (CheckReplyBlock(received) == ReceiveError.NONE))
                {
                    byte[] header = new byte[(int)ECommsSize.HEADER_BLOCK];
                    Array.Copy(received, (int)ECommsOffset.REPLY_DATA, header, 0, (int)ECommsSize.HEADER_BLOCK);

                    // Header bytes 3 and 4 become two-digit decimal fields joined by a dot, so 3
                    // and 12 give "03.12", the five-character form CompareVersion requires. A byte
                    // above 99 gives three digits and a longer string, which CompareVersion treats
                    // as UNKNOWN.
                    firmware = header[3].ToString("00") + "." + header[4].ToString("00");
                }

                port.Close();
            }

            return firmware;
        }

        //*********************************************************************************
        /// <summary>
        /// Reads the battery voltage of the dBadge.
        /// </summary>
        /// <returns>The voltage, or 0 on failure.</returns>
        //*********************************************************************************
        public double ReadBatteryVoltage()
        {
            double voltage = 0d;

            if (port.Open())
            {
                byte[] sent = MakeCommandBlock(ECommsCommand.DOWNLOAD_HEADER, null);
                SendBlock(sent);

                byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_LONG, (int)ECommsTimeOut.REPLY_RX);
                if ((received != null) && (received.Length == (int)ECommsSize.REPLY_BLOCK_LONG) && (CheckReplyBlock(received) == ReceiveError.NONE))
                {
                    byte[] header = new byte[(int)ECommsSize.HEADER_BLOCK];
                    Array.Copy(received, (int)ECommsOffset.REPLY_DATA, header, 0, (int)ECommsSize.HEADER_BLOCK);

                    // The voltage is a little-endian 16-bit value at header bytes 80 and 81, in
                    // hundredths: bytes 0xD2 and 0x00 give 210, or 2.10 V. A failed read leaves 0.
                    voltage = (header[81] * 256 + header[80]) / 100d;
                }

                port.Close();
            }

            return voltage;
        }

        #endregion

        //*********************************************************************************
        /// <summary>
        /// Extracts the version from the specified path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        //*********************************************************************************
        private string ExtractVersionFromPath(string path)
        {
            // Returns the placeholder for null, for the select-path prompt, or for a file name
            // shorter than 17 characters; otherwise it joins characters 3 to 5, 8 to 9 and 11 to
            // 12 of the file name. Either way the result has nine characters, so CompareVersion
            // reports UNKNOWN for it until CheckFile stores its five-character version.
            string ver = "XXX.XX-XX";

            if (path == null)
            {
                return ver;
            }

            if (path == SRGeneral.SelectImagePath)
            {
                return ver;
            }

            // GetFileName drops the directories so only the name itself is measured and sliced.
            path = System.IO.Path.GetFileName(path);
            if (path.Length < 17)
            {
                return ver;
            }

            //this is for VCT_650.00.01-11.bin
            ver = path.Substring(3, 3) + "." + path.Substring(8, 2) + "-" + path.Substring(11, 2);

            return ver;
        }
        //*********************************************************************************
        /// <summary>
        /// Compares the versions of the image and the instruments.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        private EFirmwareCompareResult CompareVersion
        {
            get
            {
                // Null or any length other than five on either side gives UNKNOWN, so a comparison
                // needs "NN.NN" from both ReadFirmware and CheckFile.
                if ((CurrentFirmware == null) || (ImageFileVersion == null))
                {
                    return EFirmwareCompareResult.UNKNOWN;
                }

                if (CurrentFirmware.Length != 5)
                {
                    return EFirmwareCompareResult.UNKNOWN;
                }

                if (ImageFileVersion.Length != 5)
                {
                    return EFirmwareCompareResult.UNKNOWN;
                }

                // String.Compare on the zero-padded "NN.NN" strings orders them like the numbers
                // they hold: an image "03.12" against an instrument "03.10" compares greater and
                // gives NEWER, while "02.99" against "03.00" gives OLDER.
                int compare = String.Compare(ImageFileVersion, CurrentFirmware);
                if (compare < 0)
                {
                    return EFirmwareCompareResult.OLDER;
                }
                else if (compare > 0)
                {
                    return EFirmwareCompareResult.NEWER;
                }
                else
                {
                    return EFirmwareCompareResult.SAME;
                }
            }
        }

        //*********************************************************************************
        /// <summary>
        /// The image version.
        /// </summary>
        //*********************************************************************************
        private string ImageFileVersion
        {
            get
            {
                return imageFileVersion;
            }
        }

        //*********************************************************************************
        /// <summary>
        /// The total number of blocks for updating the flash.
        /// </summary>
        //*********************************************************************************
        private uint TotalNumberOfBlocks
        {
            get
            {
                // Example: a boot size of 2048 bytes gives 2048 + 49152 = 51200, divided by 128
                // gives 400, plus 1 gives 401, plus 30 gives 431. The extra 30 matches the number
                // of polling steps Eeprom2Flash adds to the counter.
                uint totalNumberOfBlocks = TransferMembers.bootFSize + 49152;	// sum of boot and base sections in bytes
                totalNumberOfBlocks = totalNumberOfBlocks / (uint)ECommsSize.HEADER_BLOCK + 1;		// divide by 128 for blocks with remainder added
                totalNumberOfBlocks += 30;		// plus for estimated flash time
                return totalNumberOfBlocks;
            }
        }



        private uint ChecksumAreaOfFile(BinaryReader reader, uint start, uint end, ref uint checksum)
        {
            uint w;
            uint b0;
            uint b1;

            // Reads two bytes per step as a little-endian word and keeps the running sum in 0 to
            // 65535, so the byte count is rounded up to even: a length of 1 still reads two bytes.
            // Reading past the end of the stream throws, which CheckFile catches as a failed
            // check.
            uint length = end - start;

            reader.BaseStream.Seek(start, SeekOrigin.Begin);

            for (ulong i = 0; i < length; i += 2)
            {
                b0 = reader.ReadByte();
                b1 = reader.ReadByte();
                w = (b1 << 8) | b0;

                checksum += w;
                if (checksum >= 65536)
                {
                    checksum -= 65536;
                }
            }


            // The sum is both written through the ref parameter and returned; CheckFile relies on
            // the ref value to carry it across the three ranges.
            return checksum;
        }

        #region UpgradeFirmware
        //*********************************************************************************
        /// <summary>
        /// Upgrades the dBadge firmware.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        public bool UpgradeFirmware()
        {
            bool result = false;

            // The bar's range is set before the port opens so this run's progress starts from
            // zero, and totalBlocksSent is reset to match.
            InitialiseProgress(0, (int)TotalNumberOfBlocks, 0);

            TransferMembers.totalBlocksSent = 0;

            // SendCode reopens the image from this path, so the file on disk must still be the one
            // CheckFile validated.
            TransferMembers.path = ImageFilePathText;

            // Each step below also opens and closes the port itself; the steps run strictly in
            // order, and the first one that returns false skips all the rest and leaves result
            // false.
            if (port.Open())
            {
                //******************************************************
                // start bootstrap
                //******************************************************

                UpdateStatusHistory(Strings.SRGeneral.SendingStartBootstrap, EStatusHistoryNewLine.AFTER);
                if (StartBootStrap())
                {
                    //******************************************************
                    // load boot code
                    //******************************************************

                    UpdateStatusHistory(Strings.SRGeneral.SendingBootCode, EStatusHistoryNewLine.AFTER);
                    if (SendBootCode())
                    {
                        //******************************************************
                        // init boot code
                        //******************************************************

                        UpdateStatusHistory(Strings.SRGeneral.ExecutingBootCode, EStatusHistoryNewLine.AFTER);
                        if (ExecuteBootCode())
                        {
                            //******************************************************
                            // load base code
                            //******************************************************

                            UpdateStatusHistory(Strings.SRGeneral.SendingBaseCode, EStatusHistoryNewLine.AFTER);
                            if (SendBaseCode())
                            {
                                //******************************************************
                                // eprom2flash
                                //******************************************************

                                UpdateStatusHistory(Strings.SRGeneral.Eeprom2Flash, EStatusHistoryNewLine.AFTER);
                                if (Eeprom2Flash())
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }

                // The port is closed once all steps have run or one has failed.
                port.Close();
            }

            // The final outcome line reaches the history from the worker thread through
            // UpdateStatusHistory's Invoke.
            if (result)
            {
                UpdateStatusHistory(Strings.SRGeneral.UpgradeSuccess, EStatusHistoryNewLine.AFTER);
            }
            else
            {
                UpdateStatusHistory(Strings.SRGeneral.UpgradeFail, EStatusHistoryNewLine.AFTER);
            }

            return result;
        }
        #endregion

        #region CheckFile
        //*********************************************************************************
        /// <summary>
        /// Checks the integrity of a firmware image file as of V3.09 36X/V2.11 38X.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        //*********************************************************************************
        private bool CheckFile(string path)
        {
            bool result = false;

            if (path == null)
            {
                return false;
            }

            uint checksum;

            FileStream fileStream = null;
            BinaryReader reader = null;
            StreamReader streamReader = null;

            Boolean header = false;

            // headerSize is reset here because the lines below add to it; bootStart and bootFSize
            // are not reset and keep earlier values if the second line does not hold two fields.
            TransferMembers.headerSize = 0;

            try
            {
                //******************************************************
                // open file
                //******************************************************

                fileStream = File.OpenRead(path);
                // The text reader reads the two header lines and is then closed, which also closes
                // the stream; the file is reopened below for binary reads, where positions are set
                // by explicit seeks from headerSize.
                streamReader = new StreamReader(fileStream);

                //******************************************************
                // read the two header lines
                //******************************************************

                string line1 = streamReader.ReadLine();
                string line2 = streamReader.ReadLine();

                streamReader.Close();
                fileStream.Close();

                streamReader = null;

                string[] split = null;

                if (line1 != null)
                {
                    // Adds the line length plus two terminator bytes, so the offsets are right
                    // only when header lines end in a two-byte terminator such as CR LF. Example:
                    // lines of 12 and 10 characters give a header size of 14 + 12 = 26.
                    TransferMembers.headerSize += (uint)(line1.Length + 2);

                    split = line1.Split(',');
                    if (split != null)
                    {
                        // The first line must be exactly two comma-separated fields with "0350"
                        // first; anything else leaves header false and the file is rejected.
                        if (split.Length == 2 && split[0] == "0350")     // only 0350 images are accepted
                        {                                        
                            TransferMembers.model = split[0];
                            // The second field loses its first two characters, is split on '.',
                            // and each part is padded to two digits. Example: "ab3.12" becomes
                            // "3.12", then "03" and "12", giving "03.12". A field with no dot
                            // makes split2[1] throw, which rejects the file.
                            if (split[1].Length > 2)
                                split[1] = split[1].Substring(2);        // drop the two leading characters

                            string[] split2 = split[1].Split('.');
                            if (split2 != null)
                            {
                                split2[0] = split2[0].PadLeft(2, '0');
                                split2[1] = split2[1].PadLeft(2, '0');

                                TransferMembers.version = split2[0] + '.' + split2[1];
                                // Writing the field directly bypasses the ImageFilePathText setter
                                // and replaces the path-derived version with the five-character
                                // form CompareVersion accepts.
                                imageFileVersion = TransferMembers.version;

                                header = true;
                            }
                        }
                    }
                }

                // The second line is read only after a valid first line, and its length is added
                // to headerSize even when it does not hold two fields.
                if (header && line2 != null)
                {
                    TransferMembers.headerSize += (uint)(line2.Length + 2);

                    split = line2.Split(',');
                    if (split != null)
                    {
                        if (split.Length == 2)
                        {
                            // Both values are parsed as decimal, and a non-numeric field throws
                            // and rejects the file. bootFSize decides where the base area starts,
                            // both for the checksum here and for SendCode.
                            TransferMembers.bootStart = UInt32.Parse(split[0]);
                            TransferMembers.bootFSize = UInt32.Parse(split[1]);
                        }
                    }
                }

                if (!header)
                {
                    throw new Exception(SRGeneral.ImageFileCorruptException);
                }

                //******************************************************
                // verify checksum 
                //******************************************************

                fileStream = File.OpenRead(path);
                reader = new BinaryReader(fileStream);

                checksum = 0;
                // Traced with S = headerSize + bootFSize: the first range reads the two bytes at S
                // and S+1; the second starts at S+4 with length 121 and reads 122 bytes up to
                // S+125; the third starts at S+512 with length 48639 and reads 48640 bytes up to
                // S+49151. The 16-bit sum over all three must come to zero.
                UInt32 start = TransferMembers.headerSize + TransferMembers.bootFSize;
                UInt32 end = start + 1;

                ChecksumAreaOfFile(reader, start, end, ref checksum);

                start = start + 4;
                end = start + 121;
                ChecksumAreaOfFile(reader, start, end, ref checksum);

                start = start + 508;
                end = start + 48639;
                ChecksumAreaOfFile(reader, start, end, ref checksum);

                if (checksum != 0)
                {
                    throw new Exception(SRGeneral.ImageFileCorruptException);
                }

                result = true;
            }
            catch (System.Exception)
            {
                // Any failure, whether a missing file, a bad header, a parse error, a short file
                // or a wrong checksum, ends here as false; the caller only learns that the file is
                // not usable.
                result = false;
            }
            finally
            {
                // All readers and the stream are closed in finally; closing a stream a second time
                // has no effect, so the order does not matter.
                if (reader != null)
                {
                    reader.Close();
                }

                if (streamReader != null)
                {
                    streamReader.Close();
                }

                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return result;
        }
        #endregion

        //*********************************************************************************
        /// <summary>
        /// Starts the bootstrap mode by sending a bootstrap command.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        private bool StartBootStrap()
        {
            // Each attempt opens the port, flushes both queues, sends SET_BOOT_MODE with two fixed
            // data bytes and waits up to REPLY_RX for a valid 22-byte reply. With RETRY_COUNT at
            // int.MaxValue it keeps trying, including when the port fails to open, until a reply
            // passes CheckReplyBlock or CancelClicked is set.
            for (int n = 0; n < RETRY_COUNT; n++)
            {
                if (CancelClicked)
                {
                    return false;
                }

                if (port.Open())
                {
                    // Flushing before each attempt drops bytes left from an earlier attempt, so
                    // the reply read next belongs to this command.
                    port.FlushTx();
                    port.FlushRx();

                    byte[] data = new byte[2] { 0xB6, 0xA6 };
                    byte[] send = MakeCommandBlock(ECommsCommand.SET_BOOT_MODE, data);
                    SendBlock(send);

                    byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_SHORT, (int)ECommsTimeOut.REPLY_RX);
                    if (received != null)
                    {
                        if (received.Length == (int)ECommsSize.REPLY_BLOCK_SHORT)
                        {
                            if (CheckReplyBlock(received) == ReceiveError.NONE)
                            {
                                port.Close();
                                return true;
                            }
                        }
                    }

                    port.Close();
                }
            }

            return false;
        }

        //*********************************************************************************
        /// <summary>
        /// Sends a command block of boot code.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        private bool SendBootCode()
        {
            // fSize is not set here because SendCode sets it itself from codeArea.
            TransferMembers.destinationOffset = TransferMembers.bootStart;	// destination is set to start of boot area
            TransferMembers.page = 0xff;										// when flashed this should be set to blank
            TransferMembers.codeArea = BOOT_CODE;
            return SendCode();
        }

        //*********************************************************************************
        /// <summary>
        /// Executes the boot code.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        private bool ExecuteBootCode()
        {
            if (port.Open())
            {
                port.FlushTx();
                port.FlushRx();

                // The boot start address goes high byte first after a leading zero, unlike
                // SendCode, which writes block addresses low byte first. Example: a boot start of
                // 0x1234 gives data bytes 0x00, 0x12, 0x34.
                byte[] data = new byte[] { 0, (byte)(TransferMembers.bootStart >> 8), (byte)(TransferMembers.bootStart & 0xFF) };
                // Uses the 136-byte layout, so the three data bytes are followed by zeros up to
                // the checksum. A single attempt is made, and a missing or invalid reply fails the
                // upgrade.
                byte[] send = MakeCommandBlock(ECommsCommand.EXECUTE_BOOT_CODE, data, EBlockSizeSelect.BIG);
                SendBlock(send);

                byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_SHORT, (int)ECommsTimeOut.REPLY_RX);
                if (received != null)
                {
                    if (received.Length == (int)ECommsSize.REPLY_BLOCK_SHORT)
                    {
                        if (CheckReplyBlock(received) == ReceiveError.NONE)
                        {
                            port.Close();
                            return true;
                        }
                    }
                }

                port.Close();
            }

            return false;
        }

        //*********************************************************************************
        /// <summary>
        /// Sends a command block of base code.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        private bool SendBaseCode()
        {
            // SendCode replaces this fSize value with a fixed 49152 bytes for BASE_CODE before its
            // loop starts.
            TransferMembers.fSize = TransferMembers.baseFSize;
            TransferMembers.destinationOffset = 0;							// at the start of base area
            TransferMembers.page = 0xff;										// when flashed this should be set to blank
            TransferMembers.codeArea = BASE_CODE;
            return SendCode();
        }

        //*********************************************************************************
        /// <summary>
        /// Flashes the eeprom.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        private bool Eeprom2Flash()
        {
            if (port.Open())
            {
                port.FlushTx();
                port.FlushRx();

                // Sends EXECUTE_FLASH_UPDATE once and then polls up to 30 times (FLASH_RX divided
                // by REPLY_RX), each read waiting up to 1000 ms and each poll advancing the
                // progress bar by one. The first valid short reply sets the bar to its maximum and
                // returns true; if none arrives in about 30 seconds the step fails.
                byte[] send = MakeCommandBlock(ECommsCommand.EXECUTE_FLASH_UPDATE, null, EBlockSizeSelect.BIG);
                SendBlock(send);

                for (int i = 0; i < (int)ECommsTimeOut.FLASH_RX; i += (int)ECommsTimeOut.REPLY_RX)
                {
                    // The post-increment shows the count before this poll and then advances it,
                    // the same pattern SendCode uses per block.
                    SetProgress((int)TransferMembers.totalBlocksSent++);

                    byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_SHORT, (int)ECommsTimeOut.REPLY_RX);
                    if (received != null)
                    {
                        if (received.Length == (int)ECommsSize.REPLY_BLOCK_SHORT)
                        {
                            if (CheckReplyBlock(received) == ReceiveError.NONE)
                            {
                                SetProgress((int)TotalNumberOfBlocks);
                                port.Close();
                                return true;
                            }
                        }
                    }
                }

                port.Close();
            }

            return false;
        }

        //*********************************************************************************
        /// <summary>
        /// Sends the selected code area of the image file to the instrument block by block.
        /// </summary>
        /// <returns></returns>
        //*********************************************************************************
        private bool SendCode()
        {
            bool result = false;

            FileStream fileStream = null;
            BinaryReader reader = null;

            try
            {
                //******************************************************
                // open file
                //******************************************************

                fileStream = File.OpenRead(TransferMembers.path);
                reader = new BinaryReader(fileStream);

                //******************************************************
                // get code size
                //******************************************************

                switch (TransferMembers.codeArea)
                {
                    case BOOT_CODE:
                        // Boot code starts right after the text header and is bootFSize bytes
                        // long; base code starts right after the boot code and is always 49152
                        // bytes, the same span TotalNumberOfBlocks and CheckFile's checksum ranges
                        // assume.
                        reader.BaseStream.Seek(TransferMembers.headerSize, SeekOrigin.Begin);
                        TransferMembers.fSize = TransferMembers.bootFSize;
                        break;

                    case BASE_CODE:
                        reader.BaseStream.Seek(TransferMembers.headerSize + TransferMembers.bootFSize, SeekOrigin.Begin);
                        TransferMembers.fSize = 49152;
                        break;
                }

                //******************************************************
                // send code through comms
                //******************************************************

                TransferMembers.block = 0;

                // If the port does not open the loop never runs and result stays false, so the
                // step fails.
                if (port.Open())
                {
                    TransferMembers.ad = 0;

                    // Sends 128-byte blocks until ad reaches fSize; ad rises by 128 per
                    // acknowledged block, so a size of 256 takes two blocks at ad 0 and 128, and a
                    // size of 0 sends nothing and returns false.
                    while (TransferMembers.ad < TransferMembers.fSize)
                    {
                        result = false;

                        SetProgress((int)TransferMembers.totalBlocksSent++);

                        // Counts the blocks of the current area only, starting from 1 for the
                        // first block.
                        TransferMembers.block++;

                        // The target address is the block's offset in the area plus
                        // destinationOffset, sent low byte first in the two bytes before the data;
                        // only the low 16 bits go out. Example: an offset of 0x1000 and ad 256
                        // give 0x1100, sent as 0x00, 0x11.
                        TransferMembers.addr = TransferMembers.ad + TransferMembers.destinationOffset;    // calc the address
                        // ReadBytes returns fewer than 128 bytes at the end of the file, and the
                        // fixed-length copy below then throws; the catch turns that into a failed
                        // send.
                        byte[] sendBlock = reader.ReadBytes((int)ECommsSize.HEADER_BLOCK);                // the data in send
                        byte[] commandData = new byte[2 + (int)ECommsSize.HEADER_BLOCK];                  // the address and 128 data bytes
                        commandData[0] = (byte)(TransferMembers.addr % 256);
                        commandData[1] = (byte)(TransferMembers.addr / 256);
                        Array.Copy(sendBlock, 0, commandData, 2, (int)ECommsSize.HEADER_BLOCK);

                        // The 130-byte address-plus-data array fills the big block from offset 4
                        // to 133, leaving 134 and 135 for the checksum.
                        byte[] command = MakeCommandBlock(ECommsCommand.LOAD_BOOT_CODE, commandData, EBlockSizeSelect.BIG);

                        // The same command is resent, after flushing both queues, until a valid
                        // 22-byte reply arrives or CancelClicked is set; a cancel leaves result
                        // false and the outer loop stops right after.
                        for (int i = 0; i < RETRY_COUNT; i++)
                        {
                            if (CancelClicked)
                            {
                                result = false;
                                break;
                            }

                            port.FlushTx();
                            port.FlushRx();

                            SendBlock(command);

                            byte[] received = ReadBlock((int)ECommsSize.REPLY_BLOCK_SHORT, (int)ECommsTimeOut.REPLY_RX);
                            if (received != null)
                            {
                                if (received.Length == (int)ECommsSize.REPLY_BLOCK_SHORT)
                                {
                                    if (CheckReplyBlock(received) == ReceiveError.NONE)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (result == false)
                        {
                            break;
                        }

                        // ad advances only after an acknowledged block, so a retried block keeps
                        // its address and file data.
                        TransferMembers.ad += (uint)ECommsSize.HEADER_BLOCK;
                    }

                    port.Close();
                }
            }
            catch (System.Exception)
            {
                result = false;
            }
            finally
            {
                // finally closes the port if it is still open and closes both readers, so an
                // exception partway through the transfer leaves neither the port nor the file
                // open.
                if (port.IsOpen)
                {
                    port.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }

                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return result;
        }

        #endregion

    }
}
