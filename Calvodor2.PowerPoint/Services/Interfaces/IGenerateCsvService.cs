/*
 * Declares producing a CSV from the details held in a CsvInfo object.
 */
using CalvoDor2.Core.DTO;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    public interface IGenerateCsvService
    {
        void GenerateCsv(CsvInfo csvInfo);
    }
}
