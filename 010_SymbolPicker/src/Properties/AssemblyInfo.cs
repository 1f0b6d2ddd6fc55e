using System.Runtime.CompilerServices;

// The tests reach the internal strike item.
[assembly: InternalsVisibleTo("Client.Tests")]
