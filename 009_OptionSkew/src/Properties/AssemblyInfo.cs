using System.Runtime.CompilerServices;

// The tests reach the internal Global helpers.
[assembly: InternalsVisibleTo("Client.Tests")]
