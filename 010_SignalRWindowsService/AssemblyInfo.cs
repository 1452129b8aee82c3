using System.Runtime.CompilerServices;

// The tests call the service's internal rules (event colours and sounds, command callback expiry).
[assembly: InternalsVisibleTo("Tests")]
