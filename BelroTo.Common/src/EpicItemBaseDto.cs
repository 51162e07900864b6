/*
 * Minimal item reference with a long global id and an int local id.
 */
namespace BelroTo.Common
{
    public class EpicItemBaseDto
    {
        public virtual long Id { get; set; }
        public virtual int LocalId { get; set; }
    }
}
