/*
 * A sample plugin, built as Sample.GuidPlugin.dll, for PluginLoader to find.
 */
using ElmeZa.Contracts;

namespace Sample.GuidPlugin
{
    public class SampleGuidProvider : IGuidProvider
    {
    }
}
