using System.Diagnostics;

using AppUpdater.UI.Helpers;

using Xunit;

namespace AppUpdater.UI.Tests {
    public class ProcessHelperTests {
        // The install waits while a process whose name holds "DART " runs
        [Fact]
        public void ProcessExists_FindsPartOfARunningProcessName() {
            string name = Process.GetCurrentProcess().ProcessName;
            // Trimming one character from each end means only a match on part of the name
            // succeeds.
            Assert.True(ProcessHelper.ProcessExists(name.Substring(1, name.Length - 2)));
            Assert.False(ProcessHelper.ProcessExists("no process is named this " + System.Guid.NewGuid()));
        }
    }
}
