/*
 * Decides whether the running executable may continue. It returns 0 only when the executable is at
 * the Program Files install location or matches the packaged-app location pattern, and also passes
 * Validation.VerifyHPSignature. Otherwise it returns a nonzero code, which Program.Main uses as
 * the process exit code.
 */
using HP.SupportFramework.Common.AppProperties;
using HP.SupportFramework.Common.Security;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WelriVo
{
    internal static class CurrentProcessChecker
    {
        internal static int CheckCurrentProcess()
        {
            try
            {
                //Check the process
                string processFilePath = GetProcessExecutablePath();
                string welriVoPath = Path.Combine(SupportAssistantCommon.ProgramFilesPath, @"HP\HP Support Framework\Resources\WelriVo.exe");
                // Case is ignored, so a path that differs only in letter case still counts as the
                // install location.
                if (string.Compare(processFilePath, welriVoPath, true) != 0)
                {
                    string hpsaResourcePath = @"^C:\\Program Files\\WindowsApps\\AD2F1837.HPSupportAssistant_\d+(\.\d+){0,3}_(x64|x86)__v10z8vjag6ke6\\www\\HPSFCopy\\Resources\\WelriVo.exe$";
                    // The pattern is written for drive C, so its leading anchor is rewritten to
                    // the system drive letter. For example, a system directory of
                    // D:\Windows\System32 gives root D:\ and the anchor ^D.
                    string drive = Path.GetPathRoot(Environment.SystemDirectory);
                    drive = drive.Substring(0, 1);
                    hpsaResourcePath = hpsaResourcePath.Replace("^C", "^" + drive);

                    if (!Regex.IsMatch(processFilePath, hpsaResourcePath, RegexOptions.IgnoreCase))
                    {
                        // Code 1 means the executable is at neither accepted location, and its
                        // signature is not checked.
                        return 1;
                    }
                }

                // The signature is checked for both accepted locations, so a matching path alone
                // does not pass.
                if (!Validation.VerifyHPSignature(processFilePath))
                {
                    return 2;
                }
            }
            catch
            {
                // Any exception from the path lookup, the regex or the signature check becomes
                // code 5 instead of escaping.
                return 5;
            }

            return 0;
        }

        /// <summary>
        /// Returns the entry assembly's full, URL-unescaped path, or an empty string when the
        /// comparison fails. If reading the assembly location throws, it returns the main module's
        /// file name instead. An empty result matches neither accepted location and leads to code
        /// 1.
        /// </summary>
        private static string GetProcessExecutablePath()
        {
            try
            {
                string entryAssemblyPath = Uri.UnescapeDataString(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
                string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;
                executingAssemblyPath = Uri.UnescapeDataString(Path.GetFullPath(entryAssemblyPath));
                if (entryAssemblyPath.Equals(executingAssemblyPath))
                {
                    return executingAssemblyPath;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch
            {
                return Process.GetCurrentProcess().MainModule.FileName;
            }
        }
    }
}
