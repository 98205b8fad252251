using System;
using NextOverlays.PptTags;

namespace CalvoDor2.Tests.NextOverlays
{
    /// <summary>
    /// Mono has no PresentationFramework or PresentationCore. The first time anything makes Mono
    /// resolve NextOverlays' references to them (looking up a Ppt*Ex overload beside the ones that
    /// take WPF hosts, or Json.NET reading a model's methods), the failure is thrown, or the runtime
    /// aborts; after that the missing assemblies are remembered and passed over. Loading all of
    /// NextOverlays' types once, before the tests, takes that first failure here.
    /// </summary>
    internal static class MonoWithoutWpf
    {
        private static bool _isSettled;

        public static void Settle()
        {
            if (_isSettled) return;
            _isSettled = true;
            try
            {
                typeof(PptShapeExt).Assembly.GetTypes();
            }
            catch (Exception)
            {
                // ReflectionTypeLoadException for the WPF types: expected under Mono.
            }
        }
    }
}
