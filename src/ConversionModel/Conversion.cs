using System;
using System.Drawing;
using System.Windows.Forms;

namespace dBadgeFirmwareUpgrade.ConversionModel
{
    /// <summary>
    /// This class removes all common middleware conversion functions from the remaining code.
	/// </summary>
    public class Conversion
    {
        /// <summary>
        /// Standard converter between strings and bytes.
        /// </summary>
        /// <param name="str">The string to convert.</param>
        /// <returns>The equivalent byte array.</returns>
        public static byte[] StringToByteArray(String str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            // Characters outside ASCII are encoded as '?'.
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Standard converter between bytes and strings.
        /// </summary>
        /// <param name="bytes">The byte array to convert.</param>
        /// <returns>The equivalent string.</returns>
        public static String ByteArrayToString(byte[] bytes)
        {
            // Bytes above 0x7F decode as '?'.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            String stringVal = encoding.GetString(bytes);
            char[] charTrim = new char[1];
			// char to search for
			charTrim[0] = '\0';
			// Remove all terminating NULLs
			stringVal = stringVal.TrimEnd(charTrim);

			return stringVal;
        }

        /// <summary>
        /// This function rounds a number to the nearest 1.
        /// N.B. This function works to any magnitude or multiple of 1.
        /// Examples : 
        ///   RoundToOne(0.1) = 0
        ///   RoundToOne(0.5) = 1
        ///   RoundToOne(1.1) = 1
        ///   RoundToOne(1.49) = 1
        ///   RoundToOne(1.5) = 2
        ///   RoundToOne(2.1) = 2
        ///   RoundToOne(-1.1) = -1
        ///   RoundToOne(-1.5) = -2
        ///   RoundToOne(-1.49) = -1
        ///   RoundToOne(-38.5) = -39
        /// </summary>
        /// <param name="d">number to round</param>
        /// <returns>rounded number</returns>
        public static double RoundToOne(double d)
        {
            // calculate sign of number
            double sign = d < 0 ? -1 : 1;
            // round up to largest whole number
            d = Math.Abs(d) + .5;
            // Abs made the value non-negative, so the cast truncates downwards. Halves round away
            // from zero: 2.5 gives 3 and -2.5 gives -3.
            d = (long)d;
            // return integer value
            return (d * sign);
        }

        /// <summary>
        /// This function rounds a number to the nearest whole number,
        /// keeping an exact fraction of 0.5.
        /// N.B. This function works to any magnitude or multiple of 1.
        /// Examples : 
        ///   RoundToPointFive(0.1) = 0
        ///   RoundToPointFive(0.24) = 0
        ///   RoundToPointFive(0.25) = 0
        ///   RoundToPointFive(0.26) = 0
        ///   RoundToPointFive(0.5) = 0.5
        ///   RoundToPointFive(0.74) = 1
        ///   RoundToPointFive(0.75) = 1
        ///   RoundToPointFive(0.8) = 1
        ///   RoundToPointFive(1.1) = 1
        ///   RoundToPointFive(2.1) = 2
        ///   RoundToPointFive(-2.1) = -2
        ///   RoundToPointFive(-1.8) = -2
        ///   RoundToPointFive(-1.49) = -1
        ///   RoundToPointFive(-1.07) = -1
        /// </summary>
        /// <param name="d">number to round</param>
        /// <returns>rounded number</returns>
        public static double RoundToPointFive(double d)
        {
            // calculate sign of number
            double sign = d < 0 ? -1 : 1;
            // take out sign
            d = Math.Abs(d);
            // break into whole numbers and fractions
            double whole = (long)d;
            // Only an exact .5 fraction is kept. 1.5 stays 1.5, 1.4 gives 1 and 1.6 gives 2.
            double fraction = d - whole;
            // round down to allowed granularity
            if (fraction < .5)
            {
                fraction = 0;
            }
            // round up to allowed granularity
            if (fraction > .5)
            {
                // A fraction above .5 carries into the whole part: 2.7 becomes whole 3 and
                // fraction 0.
                whole++;
                fraction = 0;
            }
            // return rounded number with sign
            d = (whole + fraction) * sign;
            return d;
        }

        /// <summary>
        /// This function rounds a number to the nearest 0.1.
        /// N.B. This function works to any magnitude or multiple of 1.
        /// </summary>
        /// <param name="d">number to round</param>
        /// <returns>rounded number</returns>
        public static double RoundToPointOne(double d)
        {
            // calculate sign of number
            double sign = d < 0 ? -1 : 1;
            // round to one decimal place
            d = Math.Abs(d) * 10 + .5;
            // Example: 1.25 becomes 12.5 + .5 = 13, then 1.3. With the sign applied, -1.25 gives
            // -1.3.
            d = (long)d / 10D;
            // return rounded number with sign
            return (d * sign);
        }

        /// <summary>
        /// This function rounds a number to the nearest 0.01.
        /// N.B. This function works to any magnitude or multiple of 1.
        /// </summary>
        /// <param name="d">number to round</param>
        /// <returns>rounded number</returns>
        public static double RoundToPointZeroOne(double d)
        {
            // calculate sign of number
            double sign = d < 0 ? -1 : 1;
            // round to two decimal places
            d = Math.Abs(d) * 100 + .5;
            // Example: 0.125 becomes 12.5 + .5 = 13, then 0.13.
            d = (long)d / 100D;
            // return rounded number with sign
            return (d * sign);
        }

        /// <summary>
        /// Compacts a path name according to a width, using ellipsis (...) if required.
        /// </summary>
        /// <param name="path">path to compact, according to the supplied font and width</param>
        /// <param name="font">font to use to work out display size</param>
        /// <param name="width">width within which to compact the path</param>
        /// <returns>compacted path</returns>
        public static String CompactPath(String path, Font font, int width)
        {
            // copy path so we don't mangle input
            String compactPath = String.Copy(path);

            // measure string compaction according to parameters
            TextRenderer.MeasureText(compactPath, font, new Size(width, 0), (TextFormatFlags.ModifyString | TextFormatFlags.PathEllipsis));

            // truncate path name to compacted length
            // remove characters after ellipsis (...)
            int length = compactPath.IndexOf('\0');
            // ModifyString makes MeasureText rewrite the copy in place. When the path was
            // shortened, the new text ends at a NUL and the rest of the buffer is cut off here. No
            // NUL means the path fitted unchanged.
            if (length >= 0)
            {
                compactPath = compactPath.Substring(0, length);
            }

            // return compacted path name
            return (compactPath);
        }

        /// <summary>
        /// Converts a byte array containing a BCD-encoded string, to a
        /// human-readable string.  It is assumed that the string is
        /// right-justified if its length is not an even number.  This method
        /// should be the reverse of ToBCD() where the string was encoded as
        /// follows:
        /// <p><c>
        /// string value example: "9876543210"
        /// </p><p> bytes = BCD (offset = 2, length = 10)
        /// </p><p>       =       _76543210
        /// </p><p> bytes = BCD (offset = 3, length = 11)
        /// </p><p>       =       09876543210_
        /// </p>
        /// </summary>
        /// <param name="buf">the buffer containing the BCD-encoded string</param>
        /// <param name="offset">the offset in bytes of the buffer from which to decode the string</param>
        /// <param name="len">the length in BCD characters of the strings</param>
        /// <returns>the decoded string</returns>
        public static String BCD2Str(byte[] buf, int offset, int len)
        {
            // Defaults to right-justified decoding.
            return BCD2Str(buf, offset, len, true);
        }

        /// <summary>
        /// Converts a byte array containing a BCD-encoded string, to a
        /// human-readable string.  This method should be the reverse of ToBCD()
        /// where the string was encoded as follows:
        /// <p><c>
        /// Left-justified.
        /// string value example: "9876543210"
        /// </p><p> bytes = BCDDec (offset = 2, length = 10, padLeft = false)
        /// </p><p>       =       7654321006
        /// </p>
        /// <p>
        /// Right-justified.
        /// string value example: "9876543210"
        /// </p><p> bytes = BCDDec (offset = 2, length = 10, padLeft = true)
        /// </p><p>       =       1234567890
        /// </p>
        /// <p>
        /// Joker Pedal example: "=====2385   "
        /// </p><p> bytes = BCDDec (offset = 2, length = 10, padLeft = false)
        /// </p><p>       =       2385======
        /// </p>
        /// </summary>
        /// <param name="buf">the buffer containing the BCD-encoded string</param>
        /// <param name="offset">the offset in bytes of the buffer from which to decode the string</param>
        /// <param name="len">the length in BCD characters of the strings</param>
        /// <param name="padLeft">true if right justified, false if left justified</param>
        /// <returns>the decoded string</returns>
        public static String BCD2Str(byte[] buf, int offset, int len, bool padLeft)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(len);
            // For an odd length with padLeft, the first nibble is padding and is skipped. Example:
            // bytes 0x01 0x23 with len 3 give "123" when right-justified and "012" when
            // left-justified.
            int start = ((len % 2 == 1) && padLeft == true) ? 1 : 0;

            for (int i = start; i < len + start; i++)
            {
                // Two characters per byte, high nibble first: even nibble positions read the high
                // half and odd positions the low half.
                int shift = ((i % 2 == 1) ? 0 : 4);
                // Reads the bytes from offset up to offset + (len + start - 1) / 2, so the buffer
                // must hold them.
                int c = (buf[offset + i / 2] >> shift) & 0xF;
                // Nibble D is shown as '='. 0-9 print as digits, and A, B, C, E and F print as
                // letters.
                if (c == 0xD)
                {
                    sb.Append('=');
                }
                else if ((c >= 0) && (c <= 9))
                {
                    sb.Append(c);
                }
                else
                {
                    // F nibbles become 'F' here and are trimmed from the end on return. Trailing
                    // fillers therefore vanish, but an F in the middle stays.
                    sb.Append((char)('A' + c - 10));
                }
            }

            // remove any filler characters
            return (sb.ToString().TrimEnd(new char[] { 'F' }));
        }
    }
}
