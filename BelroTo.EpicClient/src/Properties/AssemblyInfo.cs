using System.Runtime.CompilerServices;

// The tests drive the mode's internal classes.
[assembly: InternalsVisibleTo("BelroTo.Tests")]
