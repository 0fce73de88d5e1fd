using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Configuration.Instance and Messenger.Default are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telnoto.FeedReader.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Points the application-data folder at a temporary folder before Configuration is first
        /// used, so that the tests never touch the user's settings.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryAppData()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("feedreader").FullName);
        }
    }
}
