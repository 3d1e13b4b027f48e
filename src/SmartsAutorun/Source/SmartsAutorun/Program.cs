/*
 * Copies a shortcut from the MobileSMARTS subfolder beside this executable into the Programs and
 * desktop folders, then reads the autorun key in the application's config file to decide whether
 * the same shortcut belongs in the Startup folder. Each folder is resolved through the native
 * SHGetSpecialFolderPath call. Each of the three steps runs in its own try block that swallows
 * errors, so one failing step does not stop the later ones. If the source shortcut is missing,
 * nothing is done.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;

using System.Xml;

namespace Autorun
{
    class Program
    {
        /// <summary>
        /// Fills szPath with the path of the shell folder given by nFolder; callers treat only a
        /// return of 1 as success and otherwise leave the folder null.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SHGetSpecialFolderPath", SetLastError = true)]
        private static extern int SHGetSpecialFolderPath(
            IntPtr hwndOwner, 
            StringBuilder lpszPath, 
            int nFolder, 
            [MarshalAs( UnmanagedType.Bool )]
            bool fCreate);

        /// <summary>
        /// Relative to the directory of this executable and joined with appFilePath before use.
        /// </summary>
        private static readonly string _strConfig = "MobileSMARTS\\MobileSMARTS.exe.config";
        private static readonly string _strLinkPath = "MobileSMARTS\\Mobile SMARTS.lnk";
        /// <summary>
        /// Every target folder gets the shortcut under this one name, so later runs overwrite, find
        /// or delete that same copy.
        /// </summary>
        private static readonly string _strLink = "Mobile SMARTS.lnk";

        /// <summary>
        /// Shell folder ids passed as nFolder.
        /// </summary>
        private static int CSIDL_PROGRAMS = 0x0002;
        private static int CSIDL_STARTUP = 0x0007;
        private static int CSIDL_DESKTOPDIRECTORY = 0x0010;

        static void Main(string[] args)
        {
            // make autorun
            String fileName = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;

            if (fileName.StartsWith("file://")) fileName = fileName.Substring(7);

            String appFilePath = Path.GetDirectoryName(fileName);

            String linkPath = Path.Combine(appFilePath, _strLinkPath);
            // Returning here also skips the autorun step, so the Startup folder is left untouched.
            if (!File.Exists(linkPath))
            {
                return;
            }

            try
            {
                String programsFolder = null;

                StringBuilder szPath = new StringBuilder(512);
                int ret = SHGetSpecialFolderPath(IntPtr.Zero, szPath, CSIDL_PROGRAMS, false);

                if (ret == 1) programsFolder = szPath.ToString();

                if (!String.IsNullOrEmpty(programsFolder) && Directory.Exists(programsFolder))
                {
                    String autorunFile = Path.Combine(programsFolder, _strLink);

                    // Overwrite is true, so a copy left by an earlier run is replaced.
                    File.Copy(linkPath, autorunFile, true);
                }
            }
            catch
            {
            }

            try
            {
                String desktopFolder = null;
                StringBuilder szPath = new StringBuilder(512);
                int ret = SHGetSpecialFolderPath(IntPtr.Zero, szPath, CSIDL_DESKTOPDIRECTORY, false);

                if (ret == 1) desktopFolder = szPath.ToString();

                if (!String.IsNullOrEmpty(desktopFolder) && Directory.Exists(desktopFolder))
                {
                    String autorunFile = Path.Combine(desktopFolder, _strLink);

                    File.Copy(linkPath, autorunFile, true);
                }
            }
            catch
            {
            }

            try
            {
                String configFilePath = Path.Combine(appFilePath, _strConfig);

                XmlDocument configFile = new XmlDocument();
                configFile.Load(configFilePath);

                XmlNode node = configFile.SelectSingleNode("configuration/appSettings/add[@key='autorun']");
                if (node == null) return;

                bool isAutorun = false;

                // A missing value attribute throws; the outer catch then ends the method without
                // changing Startup.
                String app = node.Attributes["value"].InnerText;
                try
                {
                    // An unparsable value leaves isAutorun false, so it is handled like "false"
                    // and any Startup copy is deleted.
                    isAutorun = Boolean.Parse(app);
                }
                catch
                {
                }

                String startupFolder = null;
                StringBuilder szPath = new StringBuilder(512);
                int ret = SHGetSpecialFolderPath(IntPtr.Zero, szPath, CSIDL_STARTUP, false);

                if (ret == 1) startupFolder = szPath.ToString();

                String file = null;
                if (!String.IsNullOrEmpty(startupFolder) && Directory.Exists(startupFolder))
                {
                    file = Path.Combine(startupFolder, _strLink);
                }

                if (isAutorun)
                {
                    linkPath = Path.Combine(appFilePath, _strLinkPath);
                    if (!File.Exists(linkPath))
                    {
                        return;
                    }
                    // Copied only when absent, so an existing Startup shortcut is kept as it is.
                    if (!String.IsNullOrEmpty(file) && !File.Exists(file))
                    {
                        File.Copy(linkPath, file, true);
                    }

                    // Launches the shortcut right away, which starts the application in this run.
                    Process.Start(file, null);
                }
                else
                {
                    // With autorun off, deleting the Startup copy stops the shortcut from running
                    // at startup.
                    if (!String.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
