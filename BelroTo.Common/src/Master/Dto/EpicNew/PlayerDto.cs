/*
 * Epic player record with a name, kingdom and deletion flag, and a subtype that also carries a
 * troop passphrase.
 */
namespace BelroTo.Common.Master.Dto.EpicNew
{
    public class EpicPlayerDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long KingdomId { get; set; }
        public bool Deleted { get; set; }
    }

    public class EpicPlayerWithPassphraseDto : EpicPlayerDto
    {
        public string TroopPassPhrase { get; set; }
    }
}
