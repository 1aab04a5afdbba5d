/*
 * Checks that PluginLoader finds SampleGuidProvider and returns the same instance until its cache
 * is cleared.
 */
using ElmeZa.UI.Driver;
using Sample.GuidPlugin;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class PluginLoaderTests
    {
        [Fact]
        public void LoadGuidProvider_FindsTheSamplePluginAndCachesIt()
        {
            // Clearing first keeps the result independent of earlier loads in the run.
            PluginLoader.ResetCacheForTests();
            var first = PluginLoader.LoadGuidProvider();
            Assert.IsType<SampleGuidProvider>(first);
            Assert.Same(first, PluginLoader.LoadGuidProvider());

            PluginLoader.ResetCacheForTests();
            var fresh = PluginLoader.LoadGuidProvider();
            Assert.IsType<SampleGuidProvider>(fresh);
            Assert.NotSame(first, fresh);
        }
    }
}
