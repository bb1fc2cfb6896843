/*
 * Runs the wrapped command only after integrity checks pass. The static constructor subscribes to
 * assembly-load events before Main runs. Each load of an assembly whose name contains HPSACommand
 * or HP.SupportFramework.Common is then checked by location and signature. The first failure is
 * stored in a shared field as code 3, 4 or 6. Main returns that stored code, or the code from
 * CurrentProcessChecker, before it hands off to HPSACommand.CommandEntry.Run.
 */
using HP.SupportFramework.Common.AppProperties;
using HP.SupportFramework.Common.Security;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace WelriVo
{
    internal class Program
    {
#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Zero means no failure. Once the load handler sets it nonzero it is never reset, and Main
        /// returns it as the exit code.
        /// </summary>
        private static int AssemblyValidationResult = 0;
#pragma warning restore IDE1006 // Naming Styles
        private static int Main(string[] args)
        {
            // Libraries referenced by Main may already have loaded and failed before its body
            // starts.
            if(AssemblyValidationResult != 0)
            {
                return AssemblyValidationResult;
            }

            int result = CurrentProcessChecker.CheckCurrentProcess();
            if (0 == result)
            {
                // A helper library loaded during the process check may have failed validation.
                if (AssemblyValidationResult != 0)
                {
                    return AssemblyValidationResult;
                }
                return HPSACommand.CommandEntry.Run(args);
            }
            else
            {
                return result;
            }
        }
        static Program()
        {
            try
            {
                // If the runtime refuses this with a SecurityException, no library checks run and
                // the field stays 0.
                AppDomain.CurrentDomain.AssemblyLoad += new System.AssemblyLoadEventHandler(CurrentDomain_AssemblyLoad);
            }
            catch(System.Security.SecurityException)
            {}
        }
        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Keeps the first recorded failure code, so later loads are not checked.
            if (AssemblyValidationResult != 0)
            {
                return;
            }

            // This is a substring match on the full assembly name, so any assembly whose name
            // contains this text is treated as the command library.
            if (args.LoadedAssembly.FullName.Contains("HPSACommand"))
            {
                string hpsaCommandDllPath = Path.Combine(SupportAssistantCommon.ProgramFilesPath, @"HP\HP Support Framework\Resources\HPSACommand.dll");
                // Case is ignored. When the loaded location equals the install path, only the
                // signature is verified, in the else branch.
                if (string.Compare(hpsaCommandDllPath, args.LoadedAssembly.Location, true) != 0)
                {
                    string hpsaCommandDllResourcePath = @"^C:\\Program Files\\WindowsApps\\AD2F1837.HPSupportAssistant_\d+(\.\d+){0,3}_(x64|x86)__v10z8vjag6ke6\\www\\HPSFCopy\\Resources\\HPSACommand.dll$";
                    string drive = Path.GetPathRoot(Environment.SystemDirectory);
                    drive = drive.Substring(0, 1);
                    // Same system-drive substitution as in CurrentProcessChecker. For example,
                    // root E:\ gives the anchor ^E.
                    hpsaCommandDllResourcePath = hpsaCommandDllResourcePath.Replace("^C", "^" + drive);

                    if (!Regex.IsMatch(args.LoadedAssembly.Location, hpsaCommandDllResourcePath, RegexOptions.IgnoreCase))
                    {
                        // Code 3 means the location matches neither accepted path, and its
                        // signature is not checked.
                        AssemblyValidationResult = 3;
                    }
                    else if (!Validation.VerifyHPSignature(args.LoadedAssembly.Location))
                    {
                        AssemblyValidationResult = 4;
                        return;
                    }
                }
                else
                {
                    if (!Validation.VerifyHPSignature(hpsaCommandDllPath))
                    {
                        AssemblyValidationResult = 4;
                        return;
                    }
                }
            }
            else if (args.LoadedAssembly.FullName.Contains("HP.SupportFramework.Common"))
            {
                // Code 6 means the shared framework library failed its signature check; its
                // location is not restricted.
                if (!Validation.VerifyHPSignature(args.LoadedAssembly.Location))
                {
                    AssemblyValidationResult = 6;
                    return;
                }
            }
        }
    }
}
