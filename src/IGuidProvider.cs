/*
 * The contract a *.GuidPlugin.dll implements so that PluginLoader can find and create it.
 */
namespace ElmeZa.Contracts
{
    public interface IGuidProvider
    {
    }
}
