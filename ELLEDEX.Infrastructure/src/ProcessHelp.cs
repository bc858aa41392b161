/*
 * Starts external programs and blocks the caller until they exit. RunExe launches an executable
 * directly with optional arguments. RunCmd hands a command line to the interpreter given by
 * cmdPath.
 */
using System;
using System.Diagnostics;

namespace ELLEDEX.Infrastructure
{
    public class ProcessHelp
    {
        private static string CmdPath = @"C:\WINDOWS\system32\cmd.exe";/*设置cmd的路径*/

        public static void RunExe(string exepath, string argument = "")
        {
            // With UseShellExecute false, exepath must name an executable, not a document to open.
            using (Process myPro = new Process())
            {
                //指定启动进程是调用的应用程序和命令行参数
                myPro.StartInfo.FileName = exepath;
                myPro.StartInfo.Arguments = argument;
                myPro.StartInfo.UseShellExecute = false;//不使用操作系统shell启动
                //启动
                myPro.Start();
                //阻塞直到相关进程退出
                myPro.WaitForExit();
                myPro.Close();
            }

        }

        /// <summary>
        /// 调用cmd执行一组dos指令
        /// </summary>
        /// <param name="cmdPath">cmd的地址</param>
        /// <param name="cmd">命令语句</param>
        public static void RunCmd(string cmdPath, string cmd)
        {
            // Trailing ampersands are stripped and "&exit" is appended so the interpreter ends
            // after the command: "dir & " becomes "dir &exit".
            cmd = cmd.Trim().TrimEnd('&') + "&exit";
            using (Process p = new Process())
            {
                p.StartInfo.FileName = cmdPath;
                p.StartInfo.Arguments = cmd;
                p.StartInfo.UseShellExecute = false;//是否使用操作系统shell启动
                p.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息
                p.StartInfo.CreateNoWindow = true;//不显示程序窗口
                p.Start();//启动程序

                // The command is passed both as the arguments and on standard input. WaitForExit
                // returns only once the interpreter has exited.
                p.StandardInput.WriteLine(cmd); //向cmd窗口发送输入信息
                p.StandardInput.AutoFlush = true;
                p.WaitForExit();//等待程序执行完退出进程
                p.Close();
            }
        }
    }
}
