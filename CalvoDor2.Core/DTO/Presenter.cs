/*
 * Identifies a presenter only by email address.
 */
namespace CalvoDor2.Core.DTO
{
    public class Presenter
    {
        public string Email { get; set; }
    }
}
