/*
 * Reports the running assembly's version as a string and caches it after the first read.
 */
using System;
using System.Reflection;

namespace Telerik.JustTrace.AutoUpdates
{
    public class VersionChecker
    {
        static string currentVersion;

        public static string CurrentVersion
        {
            get 
            {
                if (currentVersion == null)
                {
                    currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                return currentVersion; 
            }
        }

    }
}
