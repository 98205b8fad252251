// Stands in for Office core's _IMsoDispObj, the base of its dispatch interfaces (no members used).
namespace Microsoft.Office.Core
{
    public interface _IMsoDispObj
    {
    }
}
