/*
 * Remembers only the last shape used, as a string.
 */
namespace CalvoDor2.Core.DTO
{

    public class ToolBarConfigs
    {
        public string LastShapeUsed { get; set; }
    }
}
