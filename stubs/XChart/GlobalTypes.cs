// Stand-in for the host's chart library: the global type namespaces the plug-in imports (nothing in them is used). Written from what the XY plotter calls.
namespace InstrumentsGlobalTypes
{
    internal static class NamespaceMarker
    {
    }
}

namespace InstrumentsGlobalTypes.Helpers
{
    internal static class NamespaceMarker
    {
    }
}
