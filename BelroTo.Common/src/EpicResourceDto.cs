/*
 * Resource stack: type id, byte quality, integer quantity and display name.
 */
namespace BelroTo.Common
{
    public class EpicResourceDto
    {
        public int TypeId { get; set; }
        public byte Quality { get; set; }
        public int Quantity { get; set; }
        public string Name { get; set; }
    }
}
