/*
 * Runs a command file against a device on a serial port and returns an integer result code.
 * exec_args reads the file and calls process_file twice: first without a port to check the layout,
 * then on a port from ecr.Open to send each line. The ecr class frames commands with a start
 * marker, serial number, XOR checksum and 0x0A, and checks the ten-byte replies. ecr.GetInfo must
 * run first on an open port, because it sets the static serial_num, _start_marker and character
 * table that later calls use. Settings and messages come from .ini and .txt files named after the
 * executable.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Windows.Forms;


namespace fprwin
{
   static class Program
    {
       /// <summary>
       /// Language key for msg lookups. init_lang overwrites it, and it is also the default
       /// init_lang uses when the translation file has no list.
       /// </summary>
       public static string lang = "en"; // fallback language

       /// <summary>
       /// Cache of .ini lines. GetPrivateProfileString fills it on the first read of any path
       /// ending in .ini and serves all later .ini reads from it, so edits from UpdateProfileString
       /// are seen but the file on disk is not reread.
       /// </summary>
       public static string[] ini_data = null; //Ini File Content

       /// <summary>
       /// Holds exception text from exec_args and process_file. show_err appends it under the
       /// translated message, and exec_args clears it at the start of each run.
       /// </summary>
       public static string last_err = ""; // Last Error
       /// <summary>
       /// 1-based number of the file line being checked or sent. show_err passes it as {0} into the
       /// error text.
       /// </summary>
       public static int line_err = 0; //Last Error Line in file
       /// <summary>
       /// exe_path plus .txt, e.g. C:/app/fprwin.txt. msg reads it with one section per message and
       /// one key per language.
       /// </summary>
       public static string file_trans = exe_path + ".txt";
       /// <summary>
       /// The application settings file. Its name ends in .ini, so reads go through the ini_data
       /// cache.
       /// </summary>
       public static string file_cfg = exe_path + ".ini";
       // BG or INT
       public const ecr_country country = 
           ecr_country.BG;

       public const string reg_base = @"Software\Normevio\Fprwin";

       public const string reg_port = "Port";
       public const string reg_lang = "Language";
       // FileName of Last Test 
       public  const string reg_test_file = "LastTest";

       // Sections & Keys for ini File
       public const string ini_main = "main";
       public const string ini_error = "error";
       public const string ini_log = "log";
       // Code Page used in Ini file
       public const string ini_cp = "code_page";
       // Current Language
       public const string ini_lang = "language";
       // Port Speed
       public const string ini_speed = "speed";
       // Caption for error window
       public const string ini_caption = "caption";
       // SHOW Error Message Box (0-NO, 1-Yes)
       public const string ini_show_error = "show";
       // Log File Name
       public const string ini_log_file = "file";

       /// <summary>
       /// Looks up section name, key lang in the translation file, and uses default_value when the
       /// value is missing or empty. The two Replace calls turn \n in the file into a newline,
       /// while \\n ends up as a literal backslash-n: the first call makes it backslash plus
       /// newline, and the second turns that back into \n.
       /// </summary>
       public static string msg(string name, string lang, string default_value)
       {
           StringBuilder sb = new StringBuilder(512);
           GetPrivateProfileString(name, lang, String.Empty, sb, (uint)sb.Capacity, file_trans);
           string msg = sb.ToString();
           if (msg.Length == 0)
           {
               msg = default_value;
           }
           return msg.Replace(@"\n", "\n").Replace("\\\n", "\\n");
       }

       /// <summary>
       /// The default is the bracketed name, e.g. [error_title], so a missing translation is
       /// visible and the result is never empty.
       /// </summary>
       public static string msg(string name)
       {
           return msg(name, lang, "[" + name + "]");
       }

       /// <summary>
       /// Falls back to the key itself. The ecr exceptions use this, so an untranslated key still
       /// becomes the exception message.
       /// </summary>
       public static string msg_def(string name)
       {
           return msg(name, lang, name);
       }
       /// <summary>
       /// Determines the Language to be used
       /// </summary>
       /// <returns> Culture ID</returns>
       public static string init_lang()
       {
           StringBuilder sb = new StringBuilder();
           // Open Language from the Translations 
           sb.Capacity = 50;
           // Sets lang to the first entry of the comma-separated list in section language, key
           // list. When the key is missing, the current lang is the default, so lang keeps its
           // value. A present but empty list sets lang to the empty string, because Split always
           // returns at least one element.
           GetPrivateProfileString(ini_lang, "list", lang, sb, (uint)sb.Capacity, file_trans);
           string list = sb.ToString().ToLower();
           string[] saLanguages = list.Split(new char[] { ',' });
           if (saLanguages.Length > 0)
           {
               lang = saLanguages[0];
           }
          
           // Repeat for Application local Value 
           GetPrivateProfileString(ini_main, ini_lang, "", sb, (uint)sb.Capacity, file_cfg);
           // The [main] language setting wins only if its lowercase form occurs in the list text.
           // This is a substring test, so with list "bg,en" a value of "EN" selects "en".
           // GetPrivateProfileString clears sb first, so reusing it is fine.
           if (sb.Length > 0 && list.IndexOf(sb.ToString().ToLower()) != -1)
           {
               lang = sb.ToString().ToLower();
           }
           return lang;
       }

       /// <summary>
       /// Returns Message for an Error.
       /// </summary>
       /// <returns>ERROR TEXT - Full Text of Error Message</returns>
       public static string ErrorText(string lang_file_id, string param)
       {
           string error_msg;
           

           // An empty id makes param the whole message through "{0}". Otherwise param fills {0} of
           // the translation, e.g. "Port {0} busy" with "COM3" gives "Port COM3 busy".
           if (lang_file_id.Length > 0)
           {
               error_msg = msg(lang_file_id);
               if (error_msg.Length == 0)
               {
                    error_msg = msg(lang_file_id, "en", "Unknown error - {0}");
               }
           }
           else
           {
               error_msg = "{0}";
           }
           return string.Format(error_msg, param);
       }
       

       /// <summary>
       /// Returns -1 with no arguments and 10 for any count other than three. The three arguments
       /// are the file, the expected serial number ("0" accepts any device) and the port as N or
       /// N:speed. For example, "03:19200" opens COM3 at 19200 baud; without a speed, [main] speed
       /// applies, defaulting to 9600. Other results: 30 for a missing file, 11 for a bad port
       /// text, 22 when the open fails, 60 for read or send exceptions, otherwise process_file's
       /// code.
       /// </summary>
       public static int exec_args(string [] args)
       {
           // Cleared so show_err reports only this run's exception text.
           last_err = "";
           ECRSerialPort port;

           int res;
           if (args.Length == 3)
           {
               string file = args[0];
               string ecr_no = "0";

               string[] ports;
               // Automatic detect Port
               string fileport;
               int speed = GetPrivateProfileInt(ini_main, ini_speed, 9600, file_cfg);

               if (!File.Exists(file)) // Проверка за наличие файл
               {
                   return 30;
               }

               try 
               {
                   fileport = args[2];
                   // Both parts go through int.Parse, and a failure becomes 11. With more than one
                   // colon the speed part is ignored, e.g. "1:2:3" opens COM1 at the configured
                   // speed.
                   ports = fileport.Split(new char[] { ':' });
                   if (ports.Length == 2)
                   {
                       speed = int.Parse(ports[1]);
                   }
                   fileport = string.Format("COM{0}", int.Parse(ports[0]));
               }
               catch (Exception)
               {
                   return 11;
               }
               //Обработка на двата команден ред


               ecr_no = args[1];

               // Прочитане на файла
               int code_page = GetPrivateProfileInt(Program.ini_main, Program.ini_cp,0, Program.file_cfg);
               string[] data;
               try
               {
                   // A code_page of 0, or a missing setting, means the system ANSI code page.
                   if (code_page == 0 )
                   {
                       code_page = Encoding.Default.CodePage;
                   }
                   data = _ReadAllLines(file, Encoding.GetEncoding(code_page));
                   // Dry run with no port. A file failing the layout or length checks is rejected
                   // before the port is opened.
                   res = process_file(null, data, ecr_no, true);
                   if (res != 0)
                   {
                       return res;
                   }
                   try
                   {
                       // Exceptions from Open reach the catch below that returns 22. Those thrown
                       // while sending become 60, and the finally closes the port on every path
                       // once it is open.
                       port = ecr.Open(fileport, speed, null);
                       try
                       {
                          return (process_file(port, data, ecr_no, false));
                       }
                       catch (Exception Ex)
                       {
                           last_err = Ex.Message;
                           return (60);
                       }
                       finally
                       {
                           if (port != null)
                               port.Dispose();
                       }
                   }
                   catch (Exception Ex)
                   {
                       last_err = Ex.Message;
                       return 22;
                   }
               }
               catch (Exception ex)
               {
                   // Reached when the file cannot be read or the code page is invalid.
                   last_err = ex.Message;
                   return 60;
               }
           }

           if (args.Length > 0)
           {
               return 10;
           }
           
           return -1;
       }


       /// <summary>
       /// Process File
       /// </summary>
       /// <param name="port"></param>
       /// <param name="data"> File Content </param>
       /// <param name="check_only"></param>
       /// <returns></returns>
       public static int process_file(ECRSerialPort port, string[] data, string ecr_no, bool check_only)
       {
           //Проверка на хедер и файда
           if (data.Length < 3 || (data[0].TrimEnd(' ') != "KARAT" && data[0].TrimEnd(' ') != "ZEKA"))
           {
               // The header must be KARAT or ZEKA (trailing spaces ignored) and the file needs at
               // least three lines. Either END KARAT or END ZEKA is accepted below, whatever the
               // header was.
               return 31;
           }
           int i;
           // Scans back from the end, skipping blank lines and lines starting with Ctrl-Z (26);
           // the first other line must be the END marker, and its index i bounds the body loop.
           // The scan reaches the header line too, so a file with no END line gives 31.
           for (i = data.Length - 1; i >= 0; i--)
           {
               if (data[i].Trim().Length == 0 || data[i].Trim()[0] == 26)
               {
                   continue;
               }
               if (data[i].TrimEnd(' ') == "END KARAT" || data[i].TrimEnd(' ') == "END ZEKA")
               {
                   break;
               }
               return 31;
           }

           if (!check_only)
           {
               // GetInfo learns the serial number and start marker and builds the table _oemencode
               // needs. It must precede every other frame.
               ecr.GetInfo(port);
               // An expected number of "0" (spaces ignored) accepts any device. Any other value
               // must equal the six characters the device reported, or the result is 50 and
               // nothing else is sent.
               if (ecr_no.Trim() != "0" && ecr_no != ecr.serial_num)
               {
                   return 50;
               }
               ecr.SendCommand(port, ecr.CMD_START.ToString(), true);
           }

           try
           {
               // Only the lines between the header and the END line found above are handled. j is
               // 0-based, so j = 4 sets line_err to 5.
               for (int j = 1; j < i; j++)
               {
                   line_err = j + 1;
                   if (data[j].Trim().Length == 0)
                   {
                       continue;
                   }
                   string txt = "";
                   if (data[j].Length > 0)
                   {
                       txt = data[j].Substring(1);
                   }
                   // The first character picks the record kind, and txt is the rest of the line.
                   // Lines starting with #, comma, semicolon, Q or q are skipped, and any other
                   // unlisted character is ignored without error. Length checks count the whole
                   // line including that first character, so an S line of 13 characters carries 12
                   // after the s command.
                   switch (data[j][0])
                   {
                       case '#':
                       case ',':
                       case ';':
                       case 'Q':
                       case 'q':
                           continue;
                       case '*':
                           if (check_only)
                           {
                               if (data[j].Length != 46)
                                   return 32;
                           }
                           else
                               ecr.SendCommand(port, ecr._oemencode(string.Format("p{0}", txt)), true);

                           break;
                       case '+':
                       case '-':
                           if (check_only)
                           {
                               if (data[j].Length != 11)
                                   return 32;
                           }
                           else
                               ecr.SendCommand(port, ecr._oemencode(string.Format("m{0}", txt)), true);

                           break;
                       // P and p texts are padded with spaces or cut to a fixed width, 22 for
                       // command t and 39 for command T, and the dry run does not check them. For
                       // example, "PTotal" sends "tTotal" followed by 17 spaces.
                       case 'P':
                           if (!check_only)
                               ecr.SendCommand(port, ecr._oemencode(string.Format("t{0}", txt.PadRight(22).Substring(0, 22))), true);
                           break;
                       case 'p':
                           if (!check_only)
                               ecr.SendCommand(port, ecr._oemencode(string.Format("T{0}", txt.PadRight(39).Substring(0, 39))), true);
                           break;
                       case 'T':
                           if (check_only)
                           {
                               if (data[j].Length != 17)
                                   return 32;
                           }
                           else
                               ecr.SendCommand(port, ecr._oemencode(string.Format("q{0}", txt)), true);
                           break;
                       // R and r lines are sent as the whole command, with no letter added.
                       case 'R':
                       case 'r':
                           if (!check_only)
                               ecr.SendCommand(port, ecr._oemencode(txt), true);
                           break;
                       case 'S':
                           if (check_only)
                           {
                               if (data[j].Length != 13)
                                   return 32;
                           }
                           else
                               ecr.SendCommand(port, ecr._oemencode(string.Format("s{0}", txt)), true);
                           break;
                   }
               }
           }
           catch (Exception ex)
           {
               // Any exception in the loop, in the dry run or while sending, becomes 32, with
               // line_err still on the failing line. Device rejections during sending therefore
               // give 32, not exec_args' 60.
               last_err = ex.Message;
               return 32;
           }

           if (!check_only)
           {
               // GetInfo is repeated before CMD_END. This again resets serial_num from the reply
               // and rebuilds the character table.
               ecr.GetInfo(port);
               ecr.SendCommand(port, ecr.CMD_END.ToString(), true);
               try
               {
                   // Reads the line that follows the end command, up to 0x0A. Only a 22-byte line
                   // is used, taking bytes 8–18 as the number. Any read failure here is ignored
                   // and the result stays 0.
                   byte[] buf = ecr.ReadLineBytes(port);
                   if (buf.Length == 22)
                   {
                       StringBuilder log_file = new StringBuilder(20);
                       string[] number = Encoding.Default.GetString(buf, 8, 11).
                                      Trim().Split(new char[] { ' ' });
                       // The log name comes from [log] file. When it is empty, no log is written.
                       GetPrivateProfileString(Program.ini_log, Program.ini_log_file, "", log_file, (uint)log_file.Capacity, Program.file_cfg);
                       if (log_file.Length > 0)
                       {
                           try
                           {
                               // File.Create replaces an existing log, so it holds only the last
                               // number. Failing to create or write it returns 54.
                               using (FileStream log_stream = System.IO.File.Create(log_file.ToString()))
                               {
                                   // number is a string array, so it becomes the params list of
                                   // string.Format and {0} is its first word.
                                   byte[] text = Encoding.Default.GetBytes(string.Format("[check]\r\nnumber={0}\r\n", number));
                                   log_stream.Write(text, 0, text.Length);
                               }
                           }
                           catch
                           {
                               return 54;
                           }
                       }
                   }
               }
               catch
               {
               }
           }

           return 0;
       }

       /// <summary>
       /// Gets EXE file path
       /// </summary>
       public static string exe_path
       {
           get
           {
               string r = Assembly.GetExecutingAssembly().GetName().CodeBase;
               r = r.Substring(0, r.Length - (System.IO.Path.GetFileName(r).Length - System.IO.Path.GetFileNameWithoutExtension(r).Length));
               if (Environment.OSVersion.Platform == PlatformID.Win32NT)
               {
                   return r.Replace("file:\\", "").Replace("file:///", "");
               }
               else
               {
                   return r.StartsWith("file:") ? new Uri(r).LocalPath : r;
               }
           }
       }

       /// <summary>
       /// Shows Error Message Box
       /// </summary>
       /// <param name="lang_file_id"> ID of message in translation file</param>
       /// <param name="param"> ERROR Code/Details </param>
       public static void ErrorMsg(string lang_file_id, string param)
       {
           string msg_title = msg("error_title");
           if (msg_title.Length == 0 )
           {
               msg_title = "Error";
           }
           System.Windows.Forms.MessageBox.Show(Program.ErrorText(lang_file_id , param),
               msg_title,
                          MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                          MessageBoxDefaultButton.Button1);
       }

       
       /// <summary>
       /// Shows Error Message Box with a ready text
       /// </summary>
       /// <param name="text"> Error Text </param>
       public static void Error(string text)
       {
           string msg_title = msg("error_title");
           if (msg_title.Length == 0)
           {
               msg_title = "Error";
           }
           System.Windows.Forms.MessageBox.Show(text , msg_title ,
                          MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                          MessageBoxDefaultButton.Button1);
       }
       /// <summary>
       /// Reads keys from whole lines held in memory. Files ending in .ini use the shared ini_data
       /// cache; any other file, such as the translation file, is reread on every call. The value
       /// is the text after the first '=' of the matching line, with one pair of enclosing double
       /// quotes removed, e.g. caption="Fiscal error" gives Fiscal error. The value is not trimmed,
       /// and the return is its length.
       /// </summary>
       public static int GetPrivateProfileString(string section, string key, string default_value, StringBuilder ret_value, uint size, string file)
       {
           bool ini = file.EndsWith(".ini");
           string v = default_value;
           // The builder is cleared first, so callers such as init_lang can reuse one instance.
           ret_value.Remove(0, ret_value.Length);

           if (System.IO.File.Exists(file))
           {
               string[] ini_data = null;
               if (ini)
               {
                   if (Program.ini_data == null)
                   {
                       Program.ini_data = _ReadAllLines(file, Encoding.Default);
                   }
                   ini_data = Program.ini_data;
               }
               else
               {
                   ini_data = _ReadAllLines(file, Encoding.Default);
               }

               int pos = find_key(ini_data, section, key);
               // find_key returns a value of zero or below when the key is missing, so only a
               // positive index counts as found.
               if (pos > 0)
               {
                   int p = ini_data[pos].IndexOf('=');
                   v = ini_data[pos].Substring(p + 1);
                   if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"')
                   {
                       v = v.Substring(1, v.Length - 2);
                   }
               }
           }
           ret_value.Append(v);
           return v.Length;
       }

       /// <summary>

       /// Finds a Key position in a list
       /// returns index, or - position of section if key was not found
       /// </summary>
       /// <param name="_data"></param>
       /// <param name="section"></param>
       /// <param name="key"></param>
       /// <returns></returns>
       private static int find_key(string[] _data, string section, string key)
       {
           // Tracks the current [section] over all lines. A header must be exactly bracketed with
           // no surrounding spaces, and lines starting with ; or # are skipped. A key matches only
           // when the text before the first '=' is equal to it, case-sensitively, so "speed =
           // 9600" is not found as speed. When missing, it returns -(index of the last header +
           // 1); that is -1 with no headers, and 0 for null data.
           string current_section = "";
           int section_line = 0;
           if (_data == null)
            return 0;
           for (int i = 0; i < _data.Length; i++)
           {
               if (_data[i].Length > 2 && _data[i][0] == '[' &&
                   _data[i][_data[i].Length - 1] == ']')
               {
                   current_section = _data[i].Substring(1, _data[i].Length - 2);
                   section_line = i;
               }
               else
                   if (section == current_section && _data[i].Length > 0 && _data[i][0] != ';' && _data[i][0] != '#')
                   {
                       int p = _data[i].IndexOf('=');
                       if (p != -1)
                       {
                           if (_data[i].Substring(0, p) == key)
                           {
                               return i;
                           }
                       }
                   }

           }
           return -(section_line + 1); // -(номер на section)
       }


       /// <summary>
       /// Writes/Updates key in an INI File In memory edition.
       /// </summary>
       /// <param name="section"> INI File Section </param>
       /// <param name="key"></param>
       /// <param name="value"></param>
       /// <returns> Indicates if New key was added</returns>
       public static int UpdateProfileString(string section, string key, object value)
       {
           // Changes ini_data in memory only. A found key is rewritten as key=value. Otherwise a
           // blank line, a new [section] header and the pair are appended, even if that section
           // already exists. If this runs before any .ini read, the new array becomes the cache
           // and the file itself is never loaded.
           int p = find_key(ini_data, section, key);
           if (p > 0)
           {
              // update
              ini_data[p] = string.Format("{0}={1}", key, value);
           }
           else
           {
               ArrayList list = new ArrayList();
               if (ini_data != null)
               {
                   list.AddRange(ini_data);
               }
               if(list.Count > 0)
               {
                   list.Add("");
               }
               list.Add(string.Format("[{0}]",section));
               list.Add(string.Format("{0}={1}", key, value));
               ini_data = (string [])list.ToArray(typeof(string ));
               
           }
           return p;
       } 
 

       public static object ReadRegistry(RegistryKey root_key, string path, string value)
       {
           
           try
           {
               // Returns "" for a missing subkey or value, and for any exception. Otherwise it
               // returns the stored object unchanged.
               using (RegistryKey progkey = root_key.OpenSubKey(path))
               {
                   if (progkey == null || progkey.GetValue(value) == null)
                       return "";
                   return progkey.GetValue(value);
               }
           }
           catch { }
           return "";
       }

       public static void WriteRegistry(RegistryKey root_key, string path, string value_name, object value, RegistryValueKind kind)
       {
           // CreateSubKey opens the path or creates it, so no existence check is needed.
           // Exceptions pass to the caller.
           using (RegistryKey progkey = root_key.CreateSubKey(path))
           {
               progkey.SetValue(value_name, value, kind);
           }
       }

       private static string[] _ReadAllLines(string file, System.Text.Encoding enc)
       {
           List<string> fl = new List<string>();
           // This StreamReader constructor also detects a byte order mark, which then takes
           // precedence over enc.
           using (StreamReader s = new StreamReader(file, enc))
           {
               while (!s.EndOfStream)
               {
                   fl.Add(s.ReadLine());
               }
           }
           return fl.ToArray();

       }

       public static int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName)
       {
           int ret_val;
           StringBuilder d = new StringBuilder(32);

           // The default travels as text, so a missing key parses back to nDefault. An empty or
           // non-numeric value also falls back, e.g. speed=fast gives 9600.
           GetPrivateProfileString(lpAppName, lpKeyName, nDefault.ToString(), d, (uint)d.Capacity, lpFileName);
           try
           {
               ret_val = int.Parse(d.ToString());
           }
           catch
           {
               ret_val = nDefault;
           }
           return ret_val;
       }

       public static void show_err(int exit)
       {
           StringBuilder caption = new StringBuilder(64);
           // Caption comes from [error] caption in the config, or ERROR when that is absent.
           GetPrivateProfileString(Program.ini_error, Program.ini_caption, "ERROR", caption, (uint)caption.Capacity,Program.file_cfg);
           string err_msg = string.Format("error_{0}", exit);
           Program.init_lang();
           // The key is error_ plus the code, so exit 50 looks up error_50. Its text may use {0}
           // for line_err and {1} for the serial number; without a translation it reads "Exit
           // code: 50".
           string err_msg_txt = string.Format(Program.msg(err_msg, lang, string.Format("Exit code: {0}", exit)), Program.line_err, ecr.serial_num);
           if (Program.last_err.Length>0)
           {
               err_msg_txt += "\r\n\r\n" + Program.last_err;
           }
           MessageBox.Show(err_msg_txt, caption.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
       }
   }
    /// <summary>
    /// ECR commands and low-level protocol
    /// </summary>
    public class ecr
    {
        //Buffer sizes
        public const int MACHINE_NUM_LENGTH = 6;
        public const int MESSAGE_INFO_LENGTH = 10;
        public const int CRC_LENGTH = 2;
        public const int END_MESSAGE_LENGTH = 1;
        public const int START_MESSAGE_LENGTH = 1;
        /// <summary>
        /// Size of a send_check frame: type byte, six serial bytes, two checksum characters and
        /// 0x0A.
        /// </summary>
        public const int CHECK_LENGTH = 10;

        // special bytes
        public const byte START_MARKER = 0xAA;
        /// <summary>
        /// Start byte that GetInfo falls back to when the query framed with 0xAA fails.
        /// </summary>
        public const byte START_MARKER2 = 0x02;
        /// <summary>
        /// Ends every frame and, through NewLine, every line that ReadLineBytes reads.
        /// </summary>
        public const byte END_MARKER = 0x0A;
        public const byte START_MARKER_LENGTH = 0x01;
        public const byte END_MARKER_LENGTH = 0x01;
        public const byte ACK = 0x06;
        public const byte NACK = 0x15;
        /// <summary>
        /// WaitForResponse accepts this instead of ACK only while serial_num is empty.
        /// </summary>
        public const byte RETRY = 0x0E;
        public const byte ESCAPE = 0x1B;

        /// <summary>
        /// Sent as one-character commands. CMD_CHECK is the byte ProcessCheckInfo expects at index
        /// 7.
        /// </summary>
        public const char CMD_START = 'a';
        public const char CMD_END = 'z';
        public const char CMD_CHECK = 'c';

        public const int TIMEOUT_KARAT = 3000; // mSeconds
        /// <summary>
        /// GetInfoFast uses this temporarily, in milliseconds like TIMEOUT_KARAT.
        /// </summary>
        public const int TIMEOUT_SHORT = 500;

        //variables
        public static string serial_num;

        /// <summary>
        /// Start byte put on outgoing frames and required on check blocks. GetInfo sets it to
        /// whichever marker the device answered.
        /// </summary>
        public static byte _start_marker = START_MARKER;
        /// <summary>
        /// 256-character table indexed by device byte. It is null until _oeminit runs.
        /// </summary>
        private static string _oem_decode;
        /// <summary>
        /// Converts string to byte array using ASCII encoding
        /// </summary>
        /// <param name="str"> Text to convert</param>
        /// <returns> Resulting Byte Array </returns>
        public static byte[] str2byte(string str)
        {
            // ASCII turns characters above 0x7F into '?', so the serial number and text commands
            // must be plain ASCII.
            return Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// Open COM Port
        /// </summary>
        /// <param name="port"> Port Name</param>
        /// <param name="baud"> Port Speed (baud rate) </param>
        /// <param name="parent"> Parent object for timeouts </param>
        /// <returns></returns>

        public static ECRSerialPort Open(string port, int baud, Form parent)
        {
            // The parent form is only stored on the port object; exec_args passes null.
            ECRSerialPort serial = new ECRSerialPort(port, baud);

            serial._form_main = parent;
            serial.Open();

            //Code Page is not declared because all characters in the range 0x00-0x7F remain unchanged between ASCII (Windows-1252) and Windows-1251
            serial.NewLine = ((char)END_MARKER).ToString();
            serial.Encoding = System.Text.Encoding.ASCII;
            // Drops bytes left over from before the open, so the first reply read belongs to the
            // first command.
            serial.DiscardInBuffer();
            serial.DiscardOutBuffer();
            // A read or write waiting longer than 3000 ms throws TimeoutException, which exec_args
            // and process_file turn into result codes.
            serial.ReadTimeout = TIMEOUT_KARAT;
            serial.WriteTimeout = TIMEOUT_KARAT;
            return serial;
        }

        public static void send_check(SerialPort port, byte type)
        {
            // Byte 0 holds the type (ACK or NACK), bytes 1–6 the serial number, 7–8 the checksum
            // and 9 the 0x0A. This relies on serial_num having six characters.
            byte[] response = new byte[CHECK_LENGTH];
            response[0] = type;
            byte[] serial_bytes = str2byte(serial_num);
            serial_bytes.CopyTo(response, 1);
            AddCRC(response, 7);
            port.Write(response, 0, response.Length);

        }
        /// <summary>
        /// Add CRC Sum in a Buffer
        /// </summary>
        /// <param name="data"> Buffer Array</param>
        /// <param name="len"> Length of buffer data </param>
        public static void AddCRC(Byte[] data, int len)
        {

            // XORs data[0..len-1] into one byte and writes it as two characters, high then low
            // nibble, each ORed with 0x30, followed by 0x0A. For example, a sum of 0x5A gives
            // 0x35, 0x3A, 0x0A. data needs three free bytes from index len.
            int i;
            Byte crc = 0;
            for (i = 0; i < len; i++)
                crc ^= data[i];
            data[i++] = (byte)((crc >> 4) | 0x30);
            data[i++] = (byte)((crc & 0xF) | 0x30);
            data[i++] = END_MARKER;

        }

        //read all data with BaseStream
        public static void read_all(SerialPort port, byte[] buf, int offset, int count,bool end_line)
        {
            // Loops because SerialPort.Read may return fewer bytes than requested, and each call
            // throws on timeout. With end_line set, it returns as soon as the last byte received
            // is 0x0A, leaving the rest of buf unfilled.
            int t = 0;
            while (t < count)
            {
                t += port.Read(buf, offset + t, count - t);
                if (end_line && t > 0 && buf[(offset + t) - 1] == END_MARKER)
                {
                    return;
                }
            }
        }
        public static void read_all(SerialPort port, byte[] buf, int offset, int count)
        {
            read_all(port, buf, offset, count, false);
        }
        

        public static void ProcessCheckInfo(SerialPort port)
        {
            int i;
            // Layout: start marker, six serial bytes, 'c' at index 7, checksum characters at 20–21
            // and 0x0A at 22.
            Byte[] response = new Byte[23];
            read_all(port, response, 0, response.Length);

            if (response[0] != _start_marker || response[response.Length - 1] != END_MARKER || response[7] != CMD_CHECK)
                throw new Exception(Program.msg_def("error_ecr_bad_data"));

            Byte[] serial_bytes = str2byte(serial_num);
            for (i = 0; i < MACHINE_NUM_LENGTH; i++)
            {
                if (response[1 + i] != serial_bytes[i])
                {
                    throw new Exception(Program.msg_def("error_ecr_invalid_serial"));
                }
            }
            // Rebuilds the checksum from its two characters; the byte cast drops the 0x30 bits
            // shifted out, so 0x35 and 0x3A give 0x5A. XORing it with bytes 0–19 yields 0 only
            // when they agree.
            Byte crc = (Byte)((response[response.Length - 3] << 4) | (response[response.Length - 2] & 0xF));
            for (i = 0; i < response.Length - 3; i++)
                crc ^= response[i];
            if (crc != 0)
            {
                throw new Exception(Program.msg_def("error_ecr_bad_checksum"));
            }
            // Send ACK
            send_check(port, ACK);
        }

        public static void WaitForResponse(SerialPort port)
        {
            Byte[] response = new Byte[2048];
            // Each reply is read as exactly ten bytes: status, six serial bytes, two checksum
            // characters and 0x0A.
            read_all(port, response, 0, 10);
            if (response[0] == NACK)

                throw new Exception(Program.msg_def("error_ecr_nack"));
            
            // RETRY counts as success only while serial_num is empty, that is, during the GetInfo
            // query.
            if ((response[0] != ACK && !(response[0] == RETRY && serial_num.Length == 0)) || response[9] != END_MARKER)
                throw new Exception(Program.msg_def("error_ecr_bad_data"));

            // Same two-character checksum check as in ProcessCheckInfo, here over bytes 0–6.
            Byte crc = (Byte)((response[7] << 4) | (response[8] & 0xF));
            for (int i = 0; i <= 6; i++)
                crc ^= response[i];
            if (crc != 0)
            {
                throw new Exception(Program.msg_def("error_ecr_bad_checksum"));
            }

            // With a known serial number, the reply must echo it. With none, as after GetInfo
            // clears it, the reply's six bytes become serial_num; this is how GetInfo learns the
            // number.
            if (serial_num.Length > 0)
            {
                Byte[] serial_bytes = str2byte(serial_num);

                for (int i = 0; i < MACHINE_NUM_LENGTH; i++)
                {
                    if (response[1 + i] != serial_bytes[i])
                    {
                        throw new Exception(Program.msg_def("error_ecr_invalid_serial"));

                    }
                }
            }
            else
            {
                serial_num = Encoding.ASCII.GetString(response, 1, MACHINE_NUM_LENGTH);
            }

        }

        public static void SendCommand(SerialPort port, byte[] b_cmd, Boolean responseWait)
        {
            // Frame: start byte, serial number, command bytes, two checksum characters and 0x0A.
            // Command "a" for serial 123456 is 11 bytes. serial_num must already be set by GetInfo
            // for any command not starting with '?'.
            Byte[] cmd = new Byte[b_cmd.Length + START_MESSAGE_LENGTH + MACHINE_NUM_LENGTH + CRC_LENGTH + END_MESSAGE_LENGTH];
            cmd[0] = _start_marker;
            // An empty command sent without waiting becomes a bare acknowledgement, with ACK in
            // place of the start byte.
            if (b_cmd.Length == 0 && !responseWait)
            {
                cmd[0] = ACK;
            }
            int pos = START_MESSAGE_LENGTH;
            // Commands starting with '?' carry no serial number, so GetInfo can query a device
            // whose number is still unknown.
            if (b_cmd.Length == 0 || b_cmd[0] != '?')
            {
                Byte[] ser = str2byte(serial_num);
                ser.CopyTo(cmd, pos);
                pos += ser.Length;
            }

            b_cmd.CopyTo(cmd, pos);
            pos += b_cmd.Length;
            ecr.AddCRC(cmd, pos);


            // The write length comes from pos, so a "?" frame sends 6 bytes fewer than the buffer
            // holds.
            port.Write(cmd, 0, pos + CRC_LENGTH + END_MESSAGE_LENGTH);

            if (responseWait)
                WaitForResponse(port);
        }
        
        public static void SendCommand(SerialPort port, string cmd, bool responseWait)
        {
            SendCommand(port, str2byte(cmd), responseWait);
        }
        
        public static byte [] ReadLineBytes(SerialPort port)
        {
            ArrayList line = new ArrayList();
            byte c;
            // Reads byte by byte up to the first NewLine character, 0x0A after Open, and returns
            // the bytes before it. Each ReadByte can throw on timeout.
            for (c = (byte)port.ReadByte(); c != (byte)port.NewLine[0]; c = (byte)port.ReadByte())
            {
                line.Add(c);
            }
            return (byte[])line.ToArray(typeof(byte));

        }

        private static Hashtable _hash = null;

        /// <summary>
        /// OEM Encoding CP 1251 for FP
        /// </summary>
        public static void _oeminit()
        {
            // Character mapping of the ECR
            _hash = new Hashtable();
            // Maps characters to device bytes. Space and 0x21–0x7E map to themselves, and the 32
            // capital then 32 small Cyrillic letters below map to 0x80–0xBF in order, e.g. 'А' to
            // 0x80 and 'а' to 0xA0.
            _hash.Add(' ', (byte)0x20);
            int i;
            char o;
            for (i = 0x21; i < 0x7F; i++)
            {
                o = (char)i;
                if (_hash[o] == null)
                {
                    _hash.Add(o, (byte)i);
                }
            }

            // БГ имена: Българска таблица
            string bg_chars = "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдежзийклмнопрстуфхцчшщъыьэюя";
            int j;
            for (j = 0; j < bg_chars.Length; j++)
            {
                // Hashtable.Add throws on a repeated key, so the letter list must not repeat
                // itself or contain ASCII characters.
                _hash.Add(bg_chars[j], (byte)(j + 128));

            }

            // Patterns For decode and encode
            byte[] p_encode = new byte[256];
            byte[] p_decode = new byte[256];
            for (int u = 0; u < p_encode.Length; u++)
            {
                p_encode[u] = 0x20;
                p_decode[u] = 0x20;
            }

            for (int u = 0; u < 128; u++)
            {
                p_encode[u] = (byte)u;
            }
            for (int u = 0x21; u < 0x7f; u++)
            {
                p_decode[u] = (byte)u;
            }
            // Device bytes 0x80–0xBF are shifted to 0xC0–0xFF, where code page 1251 holds these
            // letters, so device 0x80 decodes to 'А'. 0xC0–0xFF keep their value, and control
            // bytes decode to space.
            for (int u = 0x80; u < 0xC0; u++)
            {
                p_decode[u] = (byte)(u + 0x40);
                p_decode[u + 0x40] = (byte)(u + 0x40);
            }

            for (int u = 192; u < 256; u++)
            {
                p_encode[u] = (byte)(u - 64);
            }


            // The byte table is decoded once, so _oemdecode only has to index into this string.
            _oem_decode = System.Text.Encoding.GetEncoding(1251).GetString(p_decode, 0, p_decode.Length);
        }

        public static string _oemdecode(byte[] str, int start, int len)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                // Needs _oeminit to have run. Each byte indexes the table directly, so len bytes
                // give len characters.
                sb.Append(_oem_decode[str[i + start]]);
            }
            return sb.ToString();
        }

        public static string _oemdecode(byte[] str)
        {
            return _oemdecode(str, 0, str.Length);
        }

        public static byte[] _oemencode(string str)
        {
            byte[] result = new Byte[str.Length];
            for (int i = 0; i < str.Length; i++)
            {
                // Characters missing from the map become space, e.g. "Ёж" encodes as 0x20, 0xA6.
                // _hash stays null until _oeminit runs, which GetInfo does.
                result[i] = (_hash[str[i]] == null) ? (byte)0x20 : (byte)_hash[str[i]];
            }
            return result;

        }

        public static void GetInfo(ECRSerialPort port)
        {
            // Clearing serial_num lets WaitForResponse accept RETRY and store the number from the
            // reply.
            serial_num = "";
            try
            {
                // Tries 0xAA first and, on any failure, repeats the query with 0x02; a second
                // failure propagates. The marker that worked stays in _start_marker for later
                // frames and checks.
                _start_marker = START_MARKER;
                SendCommand(port, "?", true);
            }
            catch (Exception)
            {
                // alternate protocol start marker
                _start_marker = START_MARKER2;
                SendCommand(port, "?", true);
            }
            // The character table is rebuilt on every call.
            _oeminit();
        }
        public static void GetInfoFast(ECRSerialPort port)
        {
            // Runs GetInfo with 500 ms timeouts and restores the previous ones in finally, even on
            // failure. Errors are rethrown as a plain Exception carrying only the message.
            int old_timeout = port.ReadTimeout;
            int old_wtimeout = port.WriteTimeout;
            try
            {
                port.ReadTimeout = ecr.TIMEOUT_SHORT;
                port.WriteTimeout = ecr.TIMEOUT_SHORT;
                GetInfo(port);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message);
            }
            finally
            {
                port.ReadTimeout = old_timeout;
                port.WriteTimeout = old_wtimeout;
            }
        }
    }

    /// <summary>
    /// SerialPort that also carries the form reference set by ecr.Open. Its Dispose only forwards
    /// to the base class.
    /// </summary>
    public class ECRSerialPort : SerialPort
    {
        public Form _form_main;

        public ECRSerialPort(string port, int speed) : base( port, speed)
        {}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }   

}
