using System;
using System.Collections.Specialized;

namespace dBadgeFirmwareUpgrade.CommandLineModel
{
	/// <summary>
    /// This class removes all command line bindings from the remaining code.
	/// </summary>
	public class CommandLine
	{
		/// <summary>
		/// Switch names without the leading '/', e.g. "/env:test" is read back with PARAM_ENV.
		/// </summary>
		public const string PARAM_ENV = "env";
        public const string DELETE_DATABASE = "deleteDatabase";
		public const string LANGUAGE = "language";
		public const string ENGINEERING_MODE = "engineering";
		public const string IGNORE_SECURITY = "ignoreSecurity";

		/// <summary>
		/// Shared by all callers. StringDictionary keys are case-insensitive, so "/ENV:x" and
		/// "/env:x" are the same switch.
		/// </summary>
		static private StringDictionary dictionary = new StringDictionary();
		
		/// <summary>
		/// Empty constructor.
		/// </summary>
		public CommandLine()
		{
		}

		/// <summary>
		/// Call this function once when the programme is started to initialise
		/// the command line parameters.
		/// </summary>
		/// <param name="args">Array of parameters per the Main function.</param>
		public static void Process(string[] args)
		{
			// Cleared first, so a second call replaces the earlier switches rather than merging
			// with them.
			dictionary.Clear();
			if (args == null)
			{
				return;
			}

			string key;
			string val;

			foreach (string arg in args)
			{
				// Only switches starting with '/' are considered.
				if ((arg.Length > 0) && (arg[0] == '/'))
				{
					// The ':' character separates the key from the value string.
					int i = arg.IndexOf(':');
					// A bare switch such as "/engineering" is stored with an empty value, so
					// ParameterExists still reports it.
					if (i < 0)
					{
						key = arg;
						val = string.Empty;
					}
					else
					{
						key = arg.Substring(0, i);
						if (i < arg.Length - 1)
						{
							// Everything after the first ':' is kept, so "/env:a:b" gives key
							// "env" and value "a:b".
							val = arg.Substring(i + 1, arg.Length - 1 - i);
						}
						else
						{
							val = string.Empty;
						}
					}

					// The key has the leading '/' removed.
					if (key.Length > 1)
					{
						key = key.Substring(1, key.Length - 1);
					}
					else
					{
						// A lone "/" or "/:x" leaves an empty key, and the switch is dropped
						// below.
						key = string.Empty;
					}

					// Add this switch into the dictionary.
					if (key.Length != 0)
					{
						// Remove the key if it is already there, because calling
						// Add() with a key that already exists does not replace the original.
						if (dictionary.ContainsKey(key))
						{
							// When a switch repeats, the last one on the command line wins.
							dictionary.Remove(key);
						}
						dictionary.Add(key, val);
					}
					// Ignore filenames etc..
				}
			}
		}

		/// <summary>
		/// Call this function from any part of the code (AFTER Process) to get
		/// a string corresponding to a particular command line parameter.
		/// </summary>
		/// <param name="key">As per the xxx class definitions earlier.</param>
		/// <returns>The string value of the corresponding command line parameter</returns>
		public static string GetParameter(string key)
		{
			// Returns null for a switch that was not given and an empty string for a bare switch.
			return dictionary[key];
		}

		/// <summary>
		/// Call this function from any part of the code (AFTER Process) to check
		/// for a particular command line parameter.
		/// </summary>
		/// <param name="key">As per the xxx class definitions earlier.</param>
		/// <returns>true if the specified command line parameter exists</returns>
		public static bool ParameterExists(string key)
		{
            // A bare switch counts as present, because its value is empty rather than null.
            return (dictionary[key] != null);
		}


	}
}
