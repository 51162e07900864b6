/*
 * Wrapper holding a single string value.
 */
namespace BelroTo.Common
{
    public class KeyStringValueDto
    {
        public string Value { get; set; }
    }
}
