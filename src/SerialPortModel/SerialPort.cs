using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using DevExpress.XtraEditors;

using dBadgeFirmwareUpgrade.ResourceModel;

using SciCom;

using SerialPortStrings = dBadgeFirmwareUpgrade.Strings.SRGeneral;

namespace dBadgeFirmwareUpgrade.SerialPortModel
{
	/// <summary>
	/// Wraps a SciCom.PortController with reference-counted open and close, fixed line settings and
	/// detection of the USB infrared adapter.
	/// </summary>
	public class SerialPort
	{
		// Port information.

		#region Public enums

		public enum EBaudRate		// Baud rate - DEFAULT 9600.
		{	BAUD_9600
		}

		public enum EParity			// Parity - DEFAULT Not used.
		{	PARITY_NONE
		}

		public enum EDataBits		// Data bits - DEFAULT 8.
		{	DATABITS_8
		}

		public enum EStopBits		// Stop bits - DEFAULT 2.
		{	STOPBITS_2
		}

		#endregion

		#region Exceptions

		/// <summary>
		/// Thrown when Close() is called more often than Open().
		/// </summary>
		public class OpenCloseSyncException : SystemException
		{
			private string newMessage = SerialPortStrings.OpenCloseSyncException;

			public OpenCloseSyncException()
			{
			}

			public override string Message
			{
				get
				{
					return newMessage;
				}
			}

			public override string ToString()
			{
				return newMessage;
			}
		}

		#endregion

		#region Constructors and Destructors

		public SerialPort()
		{

		}

		#endregion

		#region Public properties

		public EBaudRate BaudRate
		{
			get
			{
				return baudRate;
			}
			// Each enum has a single member, which the setters map to the controller's value. The
			// controller is only configured when a setter runs, not by the field defaults.
			set
			{
				baudRate = value;
				switch (baudRate)
				{
					case EBaudRate.BAUD_9600:
					{
						port.BaudRate = 9600;
						break;
					}
				};
			}
		}

		public EParity Parity
		{
			get
			{
				return parity;
			}
			set
			{
				parity = value;
				switch (parity)
				{
					case EParity.PARITY_NONE:
					{
						port.Parity = SciCom.PortController.ParityValue.newNone;
						break;
					}
				};
			}
		}

		public EDataBits DataBits
		{
			get
			{
				return dataBits;
			}
			set
			{
				dataBits = value;
				switch (dataBits)
				{
					case EDataBits.DATABITS_8:
					{
						port.DataBits = 8;
						break;
					}
				};
			}
		}

		public EStopBits StopBits
		{
			get
			{
				return stopBits;
			}
			set
			{
				stopBits = value;
				switch (stopBits)
				{
					case EStopBits.STOPBITS_2:
					{
						port.StopBits = SciCom.PortController.StopBitsValue.new2;
						break;
					}
				};
			}
		}

		/// <summary>
		/// This method is used to return the list of all of the available serial ports
		/// on the computer, with trailing non-digit characters stripped, duplicates
		/// removed and sorted by port number.
		/// 
		/// It is thread safe and can be called repeatedly while the serial port is
		/// open and no communication problems will result.
		/// </summary>
		public StringCollection SystemPorts
		{
			// Get the names of the serial ports (an empty collection is returned if an
			// exception is thrown).
			get
			{
				lock (locker)
				{
					StringCollection tempCol = new StringCollection();

					// Use the C# interface to the serial ports to collect the names of the serial 
					// ports.
					try
					{
						string[] ports = System.IO.Ports.SerialPort.GetPortNames();
						if (ports != null) tempCol.AddRange(ports);
					}
					catch(Exception)
					{
						tempCol = new StringCollection();
					};

					// Some drivers place 'extra' characters (such as a null char) on the end of
					// the serial port names, which messes up subsequent comparisons. Strip any
					// trailing non-digit characters while leaving the port numbers alone.
					if (tempCol != null)
					{
						for (int i = 0; i < tempCol.Count; i++)
						{
							// Characters are stripped from the end until a digit is reached, so
							// "COM3\0" becomes "COM3". A name that contains no digit ends up as an
							// empty string.
							while (tempCol[i].Length > 0 &&
								Char.IsDigit(tempCol[i][tempCol[i].Length - 1]) == false )
							{
								tempCol[i] = tempCol[i].Substring(0, tempCol[i].Length - 1);
							}
						};

						// Remove entries in duplicate.
						StringCollection col = new StringCollection();
						// Duplicates are removed after stripping, because two raw names can reduce
						// to the same one.
						foreach(string tempStr in tempCol)
						{
							if (!col.Contains(tempStr)) col.Add(tempStr);
						}
						tempCol = col;
					};

					// The adapter sorts the StringCollection in place, by port number.
					ArrayList.Adapter(tempCol).Sort(ComSortAscendingComparer());
					return tempCol;
				}
			}
		}

		/// <summary>
		/// Comparer to sort the com ports. Instead of string comparison,
		/// use value comparison (COM10 > COM9 etc).
		/// </summary>
		/// <returns></returns>
		public static System.Collections.IComparer ComSortAscendingComparer()
		{
			return new ComSortAscendingHelper();
		}

		private class ComSortAscendingHelper : IComparer
		{
			int IComparer.Compare( object a, object b )
			{
				string _a = (string) a;
				string _b = (string) b;

				int comA, comB;

				// Names shorter than four characters, or whose text after the first three
				// characters is not a number, sort before valid names.
				if (_a.Length < 4) return -1;
				if (_b.Length < 4) return 1;

				try
				{
					// The first three characters are taken as the prefix. So "COM10" gives 10 and
					// sorts after "COM9" (9), whereas a string comparison would put it first.
					comA = Int32.Parse(_a.Substring(3));
				}
				catch (Exception)
				{
					return -1;
				};

				try
				{
					comB = Int32.Parse(_b.Substring(3));
				}
				catch (Exception)
				{
					return 1;
				};

				if (comA < comB)
				{ return -1; }
				else if (comA > comB)
				{ return 1; }
				else
				{ return 0; }
			}
		}

		/// <summary>
		/// This property is used to get and set the communications settings:
		/// the name of the serial port and whether the USB interface should be
		/// detected automatically ('Y' or 'N').
		/// </summary>
		public string[] CommunicationSettings
		{
			// value needs at least two elements. The port name is applied first because a 'Y' flag
			// may then overwrite it with the detected adapter's port.
			set
			{
				// Which serial port are we to use?
				if (value[0] != PortName)
				{
					PortName = value[0];
				};

				// Should we attempt to find the USB?
				AutoDetectUsb = value[1];						
			}

			// Returns a two-element string array holding the name of the serial port
			// and the auto-detect setting.
			get
			{
				string[] toReturn = new string[2];

				toReturn[0] = this.PortName;
				toReturn[1] = AutoDetectUsb;

				return toReturn;
			}
		}

		public string PortName
		{
			// Get the name of the serial port.
			get
			{
				lock (locker)
				{
					return portName;
				}
			}

			set
			{
				lock (locker)
				{
					// Set the name of the serial port.
					portName = value;
				}
			}
		}

		/// <summary>
		/// Set and get the 'XonXoff' flow control value. 'True' implies
		/// that XonXoff flow control is enabled.
		/// </summary>
		public bool XonXoff
		{
			set
			{
				port.XonXoff = value;
			}
			get
			{
				return port.XonXoff;
			}
		}

		public bool DtrDsr
		{
			// Set the 'DtrDsr' flow control value. 'True' implies
			// that DtrDsr flow control is enabled.
			set
			{
				port.DtrDsr = value;
			}

			// Get the 'DtrDsr' flow control value.
			get
			{
				return port.DtrDsr;
			}
		}

		public bool RtsCts
		{
			// Set the 'RtsCts' flow control value. 'True' implies
			// that RtsCts flow control is enabled.
			set
			{
				port.RtsCts = value;
			}

			// Get the 'RtsCts' flow control value.
			get
			{
				return port.RtsCts;
			}
		}

		/// <summary>
		/// Set or get the state of the 'Dtr' line. If called
		/// with a 'value' set to 'true', the 'Dtr' line will be
		/// set to Hi.
		/// </summary>
		public bool Dtr
		{
			set
			{
				port.Dtr = value;
			}
			get
			{
				return port.Dtr;
			}
		}

		/// <summary>
		/// Set or get the state of the 'Rts' line. If called
		/// with a 'value' set to 'true', the 'Rts' line will be
		/// set to Hi.
		/// </summary>
		public bool Rts
		{
			set
			{
				port.Rts = value;
			}
			get
			{
				return port.Rts;
			}
		}

		/// <summary>
		/// This method is used to determine the number of bytes available. This
		/// is important, particularly when you are doing Ping-Pong style communications.
		/// </summary>
		public int BytesUsedRQ
		{
			get { return port.BytesUsedRQ; }
		}

		/// <summary>
		/// This method is the dual of BytesUsedRQ.
		/// </summary>
		public int BytesUsedTQ
		{
			get { return port.BytesUsedTQ; }
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// This method is used to get the error status of the serial port. It is basically a
		/// wrapper around the API. For more comprehensive information, please see the SciCOM
		/// documentation.
		/// </summary>
		/// <param name="ParityError">TRUE if there has been a parity error, FALSE otherwise.</param>
		/// <param name="FramingError">TRUE if there has been a framing error, FALSE otherwise.</param>
		/// <param name="OverrunError">TRUE if there has been an overrun error, FALSE otherwise.</param>
		public void GetErrorStatus(out bool ParityError, out bool FramingError, out bool OverrunError)
		{
			port.GetErrorStatus(out ParityError, out FramingError, out OverrunError);
		}

		// METHODS TO OPEN AND CLOSE THE SERIAL PORT.
		/// <summary>
		/// Method to determine whether the serial port is open or not. This is also
		/// a wrapper round the API.
		/// </summary>
		public bool IsOpen
		{
			get { return port.IsOpen; }
		}

		/// <summary>
		/// This method is used to flush the 'Rx' buffer on the current port.
		/// You should only call this when you're certain that the port is open
		/// and has been configured properly. Note this method will not throw
		/// an exception - simply return without flushing the buffer if the
		/// port is not open.
		/// </summary>
		public void FlushRx()
		{
			if (port.IsOpen)
			{
				port.ClearRQ();
			}
		}

		/// <summary>
		/// This method is used to flush the 'Tx' buffer on the current port.
		/// You should only call this when you're certain that the port is open
		/// and has been configured properly.  
		/// </summary>
		public void FlushTx()
		{
			if (port.IsOpen)
			{
				port.ClearTQ();
			}
		}

		/// <summary>
		/// This method is used to 'Open' the currently selected serial port.
		/// It will return TRUE if the port can be opened, and FALSE
		/// if it cannot.
		/// </summary>
		/// <returns></returns>
		public bool Open()
		{
			bool success = true;

			try
			{
				// Opening is reference counted. A second Open on an open port only raises the
				// count, and each successful Open needs a matching Close.
				if (port.IsOpen)
				{
					openCount += 1;
					return true;
				};

				port.Open(portName);

				// For the infrared adapter, the method waits 250 ms after opening before the state
				// is checked and the queues are cleared.
				if (infraRed)
				{
					Thread.Sleep(250);
				};

				if (port.IsOpen)
				{
					openCount += 1;
					// Both queues are emptied, so bytes left over from before this open are not
					// read as replies.
					port.ClearTQ();
					port.ClearRQ();
				}
				else
				{
					// A controller that returns without opening the port is a failed open.
					success = false;
				};
			}
			catch (Exception)
			{
				// Any exception from the controller is reported as false instead of being thrown.
				success = false;
			};

			return success;
		}

		/// <summary>
		/// This method is used to close the serial port. It should be called
		/// repeatedly until all calls to open have been called. This is a basic
		/// synchronisation point that ensures that only the last method to call
		/// 'Close' actually closes the port, and it should be matched for each
		/// 'Open'.
		/// </summary>
		public void Close()
		{
			try
			{
				// Only the Close that brings the count to zero closes the port. For example, after
				// two Opens the first Close leaves the port open.
				openCount -= 1;
				// An unmatched Close throws here and is caught below, leaving the count at zero.
				// The caller never sees the exception.
				if (openCount < 0) throw new OpenCloseSyncException();

				if (openCount == 0 && port.IsOpen)
				{
					port.Close();
				};
			}
			catch (Exception)
			{
				openCount = 0;
			};
		}

		/// <summary>
		/// This method is used to write raw binary information to the serial port.
		/// In order to call this you must first call Open(). The method will return
		/// 'true' if it is successful.
		/// </summary>
		/// <param name="bytesToSend">Array of bytes containing the data that must be written to the port.</param>
		/// <returns>True if successful.</returns>
		public bool WriteBinary(byte[] bytesToSend)
		{
			bool toReturn = false;

			if (port.IsOpen)
			{
				// bytesToSend must not be null. The method returns true only when every byte was
				// written, and false when the port is closed.
				int numSent = port.WriteBinary(bytesToSend, bytesToSend.Length, -1);

				if (numSent == bytesToSend.Length)
				{
					toReturn = true;
				}
			};

			return toReturn;
		}

		/// <summary>
		/// This method is used to write raw binary information to the serial port.
		/// In order to call this you must first call Open(). The method will return
		/// 'true' if it is successful.
		/// </summary>
		/// <param name="bytesToSend">Array of bytes containing the data that must be written to the port.</param>
		/// <param name="numberToSend">Number of bytes from 'bytesToSend' that needs writing to the serial port.</param>
		/// <returns>True if successful.</returns>
		public bool WriteBinary(byte[] bytesToSend, int numberToSend)
		{
			bool toReturn = false;

			if (port.IsOpen)
			{
				// numberToSend should not exceed the array length. Success means exactly that many
				// bytes were written.
				int numSent = port.WriteBinary(bytesToSend, numberToSend, -1);

				if (numSent == numberToSend)
				{
					toReturn = true;
				}
			};

			return toReturn;
		}

		/// <summary>
		/// This method is used to read raw binary information from the serial port.
		/// In order to call this method you must first have opened the serial port.
		/// This method will wait until the timeout period has expired or the number
		/// of bytes requested is available - whichever comes first.
		/// 
		/// Please note that this method will return the number of bytes requested.
		/// If the method times out in the middle of receiving bytes it is up to
		/// the caller to determine that a timeout has occured and only the first
		/// number-timeout bytes read for processing.
		/// 
		/// The 'Timeout' parameter to this method is the number of milliseconds that
		/// the method should wait for.
		/// </summary>
		/// <param name="NumBytesToRead">The number of bytes that need reading (or timeouting</param>
		/// <returns>An array of bytes containing the bytes read from the port.</returns>
		public byte[] ReadBinary(int NumBytesToRead, int Timeout)
		{
			byte[] bytesReceived = null;

			if (port.IsOpen)
			{
				// Returns null when the port is closed, so callers must check the result before
				// using it.
				bytesReceived = port.ReadBinary(NumBytesToRead, Timeout);
			};

			return bytesReceived;
		}

		/// <summary>
		/// This method is used to read raw binary information from the serial port.
		/// In order to call this method you must first have opened the serial port.
		/// This method is non blocking and will retrieve all the data recived into
		/// the serial port.
		/// </summary>
		/// <returns>An array of bytes containing the bytes read from the port.</returns>
		public byte[] ReadBinary()
		{
			byte[] bytesReceived = null;

			// Returns null when the port is closed or nothing is waiting in the receive queue.
			if (port.IsOpen && port.BytesUsedRQ > 0)
			{
				bytesReceived = port.ReadBinary();	// Don't specify the second paramenter - it will cause us to lose data at high speed.
			};

			return bytesReceived;
		}

		/// <summary>
		/// This method is used to write a string to the serial port.
		/// 
		/// The method will return TRUE if the whole string has been sent, and FALSE otherwise.
		/// </summary>
		/// <param name="textToSend">The string that needs sending to the RS-232 port.</param>
		/// <returns>TRUE if the string could be sent, FALSE otherwise.</returns>
		public bool WriteString(string textToSend)
		{
			bool toReturn = false;

			if (port.IsOpen)
			{
				// textToSend must not be null. Success means the written count equals the string
				// length.
				int numSent = port.Write(textToSend, textToSend.Length, -1);

				if (numSent == textToSend.Length)
				{
					toReturn = true;
				};
			};

			return toReturn;
		}

		/// <summary>
		/// This method is used to read the ASCII string waiting in the serial port.
		/// This function is non-blocking - it will return whatever is in the buffer
		/// once it has been called. If the serial port is not open then the function
		/// will return 'null'.
		/// 
		/// The only way to check whether a serial port has been read in the right place
		/// is to check to see how many bytes there are in the RX buffer.
		/// </summary>
		/// <returns>The ASCII string waiting in the buffer.</returns>
		public string ReadString()
		{
			string stringReceived = null;

			// Returns null when the port is closed or the receive queue is empty.
			if (port.IsOpen && port.BytesUsedRQ > 0)
			{
				stringReceived = port.Read();
			};

			return stringReceived;
		}

		#region Autodetect USB properties

		/// <summary>
		/// Get and set the 'Autodetect' port status.
		/// </summary>
		/// <returns>'Y' if the Autodetect feature will be set, 'N' otherwise.</returns>
		public string AutoDetectUsb
		{
			get
			{
				lock (locker)
				{
					// The getter only ever returns "Y" or "N".
					if (autoDetectUsb == true)
					{
						return "Y";
					}
					else
					{
						return "N";
					}
				};
			}

			set
			{
				lock (locker)
				{
					// Only "N" turns auto-detect off. Null, an empty string or any other text,
					// such as "y", leaves it on without running the search. "Y" also runs the
					// search.
					bool toSet = true;
					if (value != null && value.Length >= 1)
					{
						if (value == "Y")
						{
							// Set the port to be the first available 'IR' port on the machine.
							toSet = true;
							// The search runs under the lock, and the PortName setter takes the
							// same lock again. Monitor locks are re-entrant, so this does not
							// block.
							string foundPort = LocateUSBInterface();
							// When no adapter is found the old port name stays. The warning only
							// appears if hideWarnings, which defaults to true, has been cleared.
							if (foundPort != null)
							{
								PortName = foundPort;
							}
							else if (!hideWarnings)
							{
								// This is a non-fatal warning designed to tell the user that the serial
								// adaptor is not in fact plugged in, but that we can continue for now because
								// when it is plugged in successfully the port will be reset and the adaptor
								// automatically detected.
								XtraMessageBox.Show(SerialPortStrings.USBNotFound, Application.ProductName + " - " + SerialPortStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
							};
						}
						else if (value == "N")
						{
							toSet = false;
						}
					};

					autoDetectUsb = toSet;
				};
			}
		}

		// Attempt to locate the USB interface by looking up the IR adaptor in the registry.
		private string LocateUSBInterface()
		{
			// Returns the adapter's port name, or null when a registry key is missing or no
			// matching device is found.
			string toReturn = null;

			RegistryKey usbKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Enum\\USB\\Vid_0403&Pid_6001");
			if (usbKey != null)
			{
				string[] deviceIds = usbKey.GetSubKeyNames();
				usbKey.Close();

				foreach (string deviceId in deviceIds)
				{
					usbKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Enum\\USB\\Vid_0403&Pid_6001\\" + deviceId);
					string location = usbKey.GetValue("LocationInformation") as string;
					// A device is accepted only when its location information equals this exact
					// text.
					if (location != null && location == "IR Interface (193200B)")
					{
						RegistryKey busKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Enum\\FTDIBUS");
						if (busKey != null)
						{
							string[] busDevices = busKey.GetSubKeyNames();
							busKey.Close();

							// The bus entry for the same device is found by a key name that starts
							// with this prefix followed by the device id.
							string prefix = "VID_0403+PID_6001+" + deviceId;
							foreach (string busDevice in busDevices)
							{
								if (busDevice.StartsWith(prefix))
								{
									busKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Enum\\FTDIBUS\\" + busDevice + "\\0000\\Device Parameters");
									if (busKey != null)
									{
										string foundName = busKey.GetValue("PortName") as string;
										// The name is only used if the controller also lists it.
										// The loops keep going, so the last match found is the one
										// returned.
										if (foundName != null && port.SystemPorts.Contains(foundName))
										{
											toReturn = foundName;
										}
										busKey.Close();
									}
								}
							}
						}
					}
					usbKey.Close();
				}
			}

			// Return the value.
			return toReturn;
		}
		#endregion
		#endregion

		// The port name.
		private string portName;
		/// <summary>
		/// When true, Open waits 250 ms after opening the port.
		/// </summary>
		public bool infraRed = false;
		/// <summary>
		/// Number of Opens not yet matched by a Close.
		/// </summary>
		private int openCount = 0;

		// The portcontroller object - which is the API gateway in.
		private SciCom.PortController port = new SciCom.PortController();

		// Whether the IR port should be detected automatically.
		protected bool autoDetectUsb = true;
		public bool hideWarnings = true;

		// This lock is used to ensure exclusive access to the 'state' variables
		// inside this class.
		private object locker = new object();

		// Port communication parameters.
		private EBaudRate baudRate;
		private EParity parity;
		private EDataBits dataBits;
		private EStopBits stopBits;
	}
}
