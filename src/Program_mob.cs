/*
 * Shows FormMain when there are no arguments. Otherwise it runs Program.exec_args, shows the error
 * dialog for positive codes if enabled, and returns the code.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;


namespace fprwin
{
    static class Program_mob
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static int Main(string[] args)
        {
           int res = Program.exec_args(args);

           if (res == -1)
           {
              Application.Run(new FormMain());
           }
           else
           {
               // Needs a non-zero [error] show setting.
               if (res > 0 && Program.GetPrivateProfileInt(Program.ini_error, Program.ini_show_error, 0,
                   Program.file_cfg)   != 0 )
               {
                   Program.show_err(res);
               }
              return res;
           }
           return 0;
        }
        
    
    }
}
