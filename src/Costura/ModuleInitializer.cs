using System.Runtime.CompilerServices;

namespace Costura
{
    /// <summary>
    /// Runs when the module loads, before any of its types, so that embedded assemblies resolve
    /// from the first call that needs them.
    /// </summary>
    internal static class ModuleInitializer
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            AssemblyLoader.Attach(true);
        }
    }
}
