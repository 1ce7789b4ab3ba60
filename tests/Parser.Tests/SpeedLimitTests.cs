using System.Diagnostics;
using Xunit;

namespace Parser.Tests
{
    /// <summary>
    /// The speed limit is program-wide: its test runs alone, after the tests that run in parallel, so that it slows none of them
    /// </summary>
    [CollectionDefinition("Speed limit", DisableParallelization = true)]
    public class SpeedLimitCollection
    {
    }

    [Collection("Speed limit")]
    public class SpeedLimitTests
    {
        [Fact]
        public void SpeedLimitSlowsTheReads()
        {
            SiteServer.Route("www.xvideos.com", "cdn.xvideos.com");
            SiteServer.Add("cdn.xvideos.com", "/limited.flv", Media.Bytes(700000));
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                Configuration.ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Slowest;
                Media.Run(TaskTests.CreateTask("/limited.flv", Media.NewFolder()));
            }
            finally
            {
                Configuration.ConfigurationManager.Instance.SpeedLimit = Configuration.SpeedLimit.Disabled;
            }
            Assert.True(watch.ElapsedMilliseconds > 1500, "700 KB at 256 KB/s took " + watch.ElapsedMilliseconds + " ms");
        }
    }
}
