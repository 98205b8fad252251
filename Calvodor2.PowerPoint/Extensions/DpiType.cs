/*
 * Lists three kinds of DPI measurement a caller can choose between.
 */
using Calvodor2.PowerPoint.Models;
using Microsoft.Office.Interop.PowerPoint;
using MSPowerPoint = Microsoft.Office.Interop.PowerPoint;
namespace Calvodor2.PowerPoint.Extensions
{
    public enum DpiType
    {
        Effective,
        Angular,
        Raw
    }
}
