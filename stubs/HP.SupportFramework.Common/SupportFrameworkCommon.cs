// Stand-in for the HP.SupportFramework.Common library that the installed product ships beside
// WelriVo; it holds only the two members WelriVo calls.
using System;
using System.Security.Cryptography.X509Certificates;

namespace HP.SupportFramework.Common.AppProperties
{
    public static class SupportAssistantCommon
    {
        /// <summary>
        /// The Program Files folder: the ProgramFiles environment variable where it is set,
        /// else the system's special folder (empty under Mono on Linux).
        /// </summary>
        public static string ProgramFilesPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("ProgramFiles");
                return string.IsNullOrEmpty(path) ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) : path;
            }
        }
    }
}

namespace HP.SupportFramework.Common.Security
{
    public static class Validation
    {
        /// <summary>
        /// True only when the file carries an Authenticode signature whose signing certificate
        /// belongs to the organisation HP Inc. and whose chain verifies on this machine.
        /// </summary>
        public static bool VerifyHPSignature(string path)
        {
            try
            {
                X509Certificate2 certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                string subject = certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines | X500DistinguishedNameFlags.DoNotUseQuotes);
                bool isHP = Array.IndexOf(subject.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), "O=HP Inc.") >= 0;
                return isHP && certificate.Verify();
            }
            catch
            {
                return false;
            }
        }
    }
}
