using System.Runtime.CompilerServices;

// The tests reach MainService and SftpLog, which are internal.
[assembly: InternalsVisibleTo("RaldeRia.Tests")]
