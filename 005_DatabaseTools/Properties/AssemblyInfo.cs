using System.Runtime.CompilerServices;

// The tests reach the detacher and the pages' handlers.
[assembly: InternalsVisibleTo("Tests")]
