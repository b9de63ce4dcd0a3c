using System.Runtime.CompilerServices;

// The tests set the module's settings (the portal address) and read its resources.
[assembly: InternalsVisibleTo("VallaNo.Tests")]
