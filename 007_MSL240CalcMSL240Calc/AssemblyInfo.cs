using System.Runtime.CompilerServices;

// The tests call the program's internal calculator, catalogue and XML classes.
[assembly: InternalsVisibleTo("Tests")]
