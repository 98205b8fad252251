/*
 * Connection state; Available is another name for Online, so both compare equal.
 */
namespace CalvoDor2.Core.Model
{
    public enum NetworkStatus
    {
        Online,
        Available = Online,
        Offline,
    }
}
