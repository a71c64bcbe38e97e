/*
 * Static helpers that convert between hex text, byte arrays and strings, mainly for display, plus
 * checks on name characters and length. Hex parsing strips spaces and ignores a trailing odd
 * digit. The byte-to-text helpers show printable ASCII as text and other bytes as bracketed
 * two-digit hex. Most conversions return an empty or zero result instead of throwing on bad input.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GateWayFramework
{
    /// <summary>
    /// 功能：常用函数
    /// </summary>
    public class CommonTool
    {
        #region 转换函数

        /// <summary>
        /// 字符串转16进制字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] HexStrToByte(string hexString)
        {
            // Example: "0A 1B 2" becomes "0A1B2", then "0A1B", giving { 0x0A, 0x1B }.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString = hexString.Substring(0, hexString.Length - 1);
            byte[] returnBytes = new byte[hexString.Length / 2];
            try
            {
                for (int i = 0; i < returnBytes.Length; i++)
                    returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            catch
            {
                // A single invalid pair discards the whole result instead of returning the bytes
                // parsed so far.
                returnBytes = new byte[0];
            }
            return returnBytes;
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="spiltStr"></param>
        /// <returns></returns>
        public static string ByteToHexStr(byte[] bytes, string spiltStr)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // The separator follows every byte, the last included: { 0x0A, 0xFF } with "-"
                    // gives "0A-FF-".
                    returnStr += bytes[i].ToString("X2") + spiltStr;
                }
            }
            return returnStr;
        }

        /// <summary>
        /// Reads the first len bytes, which requires len to be no greater than bytes.Length; with
        /// brackets, { 0x0A, 0xFF } and " " give "[0A] [FF] ".
        /// </summary>
        public static string ByteToHexStr(byte[] bytes, int len, string spiltStr, bool addBrackets = true)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < len; i++)
                {
                    if (!addBrackets)
                    {
                        returnStr += bytes[i].ToString("X2") + spiltStr;
                    }
                    else
                    {
                        returnStr += "[" + bytes[i].ToString("X2") + "]" + spiltStr;
                    }
                    
                }
            }
            return returnStr;
        }

        /// <summary>
        /// 数组转字符
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string ByteToStr(byte[] bytes, int len)
        {
            string returnStr = "";
            if (bytes != null)
            {
                string strTemp = string.Empty;
                byte[] printableBytes = new byte[len];
                int printableCount = 0;
                // Runs of printable bytes (32 to 126) are collected and decoded when a
                // non-printable byte ends them; that byte is then written as bracketed hex.
                // Example: { 0x41, 0x42, 0x0D, 0x43 } gives "AB[0D]C".
                for (int i = 0; i < len; i++)
                {
                    if (bytes[i] >= 32 && bytes[i] <= 126)
                    {
                        printableBytes[printableCount++] = bytes[i];
                    }
                    else
                    {
                        strTemp = Encoding.Default.GetString(printableBytes, 0, printableCount);
                        returnStr += strTemp;

                        printableCount = 0;
                        returnStr += "[" + bytes[i].ToString("X2") + "]";
                    }
                }
                // printableCount can never exceed len, so the last run is always appended.
                if (printableCount <= len)
                {
                    strTemp = Encoding.Default.GetString(printableBytes, 0, printableCount);
                    returnStr += strTemp;
                }
            }
            return returnStr;
        }

        /// <summary>
        /// 字节数组转可读字符串，大于32小于126可转为字符串，否则原16进制输出[]
        /// 如果全是可读字符串，那么返回字符串，否则返回原16进制
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string ByteToCanReadStr(byte[] bytes, int len)
        {
            string returnStr = "";
            if (bytes != null)
            {
                string strTemp = string.Empty;
                byte[] printableBytes = new byte[len];
                int printableCount = 0;
                bool isReadStr = true;
                // All-or-nothing: one non-printable byte makes the whole range come back as
                // bracketed hex, so { 0x41, 0x00 } gives "[41] [00] ".
                for (int i = 0; i < len; i++)
                {
                    if (bytes[i] >= 32 && bytes[i] <= 126)
                    {
                        printableBytes[printableCount++] = bytes[i];
                    }
                    else
                    {
                        isReadStr = false;
                        break;
                    }
                }

                if (!isReadStr)
                {
                    return ByteToHexStr(bytes, len, " ", true);
                }

                if (printableCount <= len)
                {
                    strTemp = Encoding.Default.GetString(printableBytes, 0, printableCount);
                    returnStr += strTemp;
                }
            }
            return returnStr;
        }

        /// <summary>
        /// 字符串转16进制字符串
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string StrToHexStr(string strText)
        {
            // Spaces are removed before encoding, so "A B" gives "41 42 ".
            strText = strText.Replace(" ", "");
            byte[] arrOld = Encoding.UTF8.GetBytes(strText);
            return ByteToHexStr(arrOld, arrOld.Length, " ", false);
        }


        /// <summary>
        /// 将byte数组转为字符串
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static string GeStringByByte(byte[] byteArray)
        {
            // Stops at the first zero byte: { 0x41, 0x42, 0x00, 0x43 } gives "AB".
            int index = byteArray.ToList().IndexOf(0);
            if (index > -1)
            {
                return Encoding.UTF8.GetString(byteArray, 0, index);
            }
            else
                return Encoding.UTF8.GetString(byteArray);
        }

        /// <summary>
        /// 16进制字符串转字符串
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string HexStrToStr(string strText)
        {
            // Invalid hex yields an empty byte array and therefore an empty string.
            byte[] arrOld = HexStrToByte(strText);
            return Encoding.UTF8.GetString(arrOld, 0, arrOld.Length);
        }

        /// <summary>
        /// 十六进制字符串转16进制，失败则返回0
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static uint HexStrToUInt32(string strText)
        {
            // Blank input and unparsable hex both return 0, the same as a valid "0".
            if (string.IsNullOrWhiteSpace(strText))
            {
                return 0;
            }

            strText = strText.Replace(" ", "");
            // More than 8 digits after removing spaces cannot fit 32 bits and returns
            // uint.MaxValue instead of 0.
            if (strText.Length > 8)
            {
                return uint.MaxValue;
            }

            uint num = 0;
            try
            {
                num = Convert.ToUInt32(strText, 16);
            }
            catch (Exception)
            {
                num = 0;
            }
            return num;
        }

        /// <summary>
        /// 检查16进制字符串正确性
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static bool CheckHexStr(string hexStr)
        {
            // Only the characters are checked, not the length, so an empty or all-space string and
            // an odd digit count both pass.
            hexStr = hexStr.Replace(" ", "");
            bool isValid = true;
            for (int i = 0; i < hexStr.Length; i++)
            {
                if (!((hexStr[i] >= '0' && hexStr[i] <= '9') || (hexStr[i] >= 'A' && hexStr[i] <= 'F') || (hexStr[i] >= 'a' && hexStr[i] <= 'f')))
                {
                    isValid = false;
                    break;
                }
            }
            return isValid;
        }
        #endregion

        #region 加减
        public static byte[] GetBytes_UTF8(uint bytesLen, string strValue)
        {
            // The buffer has a fixed size and is zero-padded; if the UTF-8 bytes are longer than
            // bytesLen, Array.Copy throws, the exception is caught, and the buffer comes back all
            // zeros.
            byte[] returnBytes = new byte[bytesLen];
            try
            {
                byte[] bytesTemp = Encoding.UTF8.GetBytes(strValue);
                Array.Copy(bytesTemp, 0, returnBytes, 0, bytesTemp.Length);
            }
            catch
            {
            }
            return returnBytes;
        }
        #endregion

        #region 检查名称规范性

        /// <summary>
        /// Allows CJK unified ideographs, underscore, ASCII letters and digits, with at least one
        /// character, so an empty name fails.
        /// </summary>
        static string NamePattern = @"^[\u4e00-\u9fa5_a-zA-Z0-9]+$";
        static int NameMaxLength = 32;

        /// <summary>
        /// 检查名称字符规范性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool NameCharCheck(string name)
        {
            bool isMatch = Regex.IsMatch(name, NamePattern);
            if (!isMatch)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查名称长度规范性
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool NameLengthCheck(string name)
        {
            // Length is counted in UTF-16 characters, with 32 itself allowed.
            if (name.Length > NameMaxLength)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
