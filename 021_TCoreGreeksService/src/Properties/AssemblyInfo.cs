using System.Runtime.CompilerServices;

// The tests reach the internal service classes.
[assembly: InternalsVisibleTo("Client.Tests")]
