// Stands in for System.Runtime.InteropServices.TypeIdentifierAttribute inside this assembly only.
// The five project files compiled in from NextOverlays/Microsoft/Office/Core were embedded
// interop copies and carry [TypeIdentifier]; here they are the definitions themselves, and the real
// attribute would make the compiler treat them as embedded copies that callers cannot name.
namespace Microsoft.Office.Core
{
    [System.AttributeUsage(System.AttributeTargets.Interface | System.AttributeTargets.Enum)]
    internal sealed class TypeIdentifierAttribute : System.Attribute
    {
        public TypeIdentifierAttribute()
        {
        }

        public TypeIdentifierAttribute(string scope, string identifier)
        {
        }
    }
}
