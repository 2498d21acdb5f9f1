/*
 * Reports whether any local process name contains the given text, case-sensitively, stopping at
 * the first match and returning false when none matches.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace AppUpdater.UI.Helpers {
    class ProcessHelper {
        public static bool ProcessExists(string partialName) {
            foreach (Process clsProcess in Process.GetProcesses(".")) {
                if (clsProcess.ProcessName.Contains(partialName))
                    return true;
            }
            return false;
        }
    }
}
