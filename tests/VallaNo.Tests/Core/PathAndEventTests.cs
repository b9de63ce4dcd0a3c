/*
 * Tests the path helper that gives a file's path relative to a root, and the formatting of event
 * messages.
 */
using VallaNo.IO;
using VallaNo.ServiceModel;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class PathAndEventTests
    {
        [Fact]
        public void RelativePathFollowsTheRootWithOrWithoutItsSeparator()
        {
            Assert.Equal(@"\a.txt", DirectoryUtility.GetPathRelativeTo(@"C:\data\", @"C:\data\a.txt"));
            Assert.Equal(@"\a.txt", DirectoryUtility.GetPathRelativeTo(@"C:\data", @"C:\data\a.txt"));
            // "C:\database" only shares a prefix with the root, so its path comes back whole; an
            // empty root also leaves the path unchanged.
            Assert.Equal(@"C:\database\a.txt", DirectoryUtility.GetPathRelativeTo(@"C:\data", @"C:\database\a.txt"));
            Assert.Equal(@"C:\data\a.txt", DirectoryUtility.GetPathRelativeTo("", @"C:\data\a.txt"));
        }

        [Fact]
        public void EventMessageWithBracesAndNoArgumentsIsKept()
        {
            // Braces in a message given no arguments stay as written.
            Assert.Equal("Policy {VMs} read", new ProcessEvent(EventKind.Warning, "Policy {VMs} read").Message);
            Assert.Equal("2 jobs", new ProcessEvent(EventKind.Information, "{0} jobs", 2).Message);
        }
    }
}
