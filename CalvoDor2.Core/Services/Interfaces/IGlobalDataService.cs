/*
 * An interface with no members; GlobalDataService implements it.
 */
namespace CalvoDor2.Core.Services.Interfaces
{
    public interface IGlobalDataService
    {
    }
}
