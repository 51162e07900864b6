using System.Runtime.CompilerServices;

// The mod, the Epic client, the tests and the master server stand-in use the internal DTOs and hex map types.
[assembly: InternalsVisibleTo("BelroTo.Mod")]
[assembly: InternalsVisibleTo("BelroTo.EpicClient")]
[assembly: InternalsVisibleTo("BelroTo.Tests")]
[assembly: InternalsVisibleTo("MasterServer")]
