/*
 * Reads and writes Windows INI files through the kernel32 profile-string functions, using static
 * helpers that return a bool or a nullable string. Also holds a static folder and file name for a
 * local INI configuration.
 */
using System.Text;
using System.Runtime.InteropServices;
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Common.DomainDataProvider;
using SydaDor.eMES.Web.Helper;

namespace SydaDor.eMES.DLLService
{
    /// <summary>
    /// Summary description for LocalService
    /// </summary>
    public class LocalService
    {
        #region 修改ini文件

        /// <summary>
        /// 写入INI文件
        /// </summary>
        /// <param name="Section">项目名称(如 [TypeName] )</param>
        /// <param name="Key">键</param>
        /// <param name="Value">值</param>
        [DllImport("kernel32")]
        public static extern int WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        /// <summary>
        /// 读出INI文件
        /// </summary>
        /// <param name="Section">项目名称(如 [TypeName] )</param>
        /// <param name="key">键</param>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string Section, string key, string Def, System.Text.StringBuilder RetVal, int Size, string FilePath);
        #endregion ini end

        #region 静态方法
        //写Ini
        public static bool WriteIni(string Section, string Key, string Value, string FilePath)
        {
            // WritePrivateProfileString returns nonzero on success, which maps directly to true.
            if (WritePrivateProfileString(Section, Key, Value, FilePath) != 0)
                return true;
            else
                return false;
        }


        //读取Ini
        public static string ReadIni(string Section, string Key, string FilePath)
        {
            // The buffer holds at most 254 characters plus the terminator, so longer values come
            // back truncated.
            int Size = 255;
            System.Text.StringBuilder temp = new System.Text.StringBuilder(Size);
            GetPrivateProfileString(Section, Key, "ERROR...", temp, Size, FilePath);
            // The ERROR... default comes back when the section or key is missing, and that becomes
            // null. A stored value that is exactly ERROR... also gives null.
            if (temp.ToString() == "ERROR...")
                return null;
            else
                return temp.ToString();
        }
        #endregion

        /// <summary>
        /// These are public static and not readonly, so any code can change them at run time.
        /// </summary>
        public static string LOCAL_ULP_CONFIG_PATH = @"C:\Program Files\Bratelix\MiPhone";
        public static string LOCAL_ULP_CONFIG_NAME = "U_Conf.ini";
       
    }
}
