using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System.IO;

namespace EVREREN.SecurID.DataAccess.Data
{
    //This class is required by the CLI for "$ dotnet ef database update" 
    //to find the SecurID Database context, in order to create or update its database schema.

#pragma warning disable CA1812 // Internal class is not initialized
    class DesignTimeSecurIDDbContext : IDesignTimeDbContextFactory<SecurIDDbContext>
#pragma warning restore CA1812 // Internal class is not initialized
    {
        /// <summary>
        /// The args passed by the tooling are ignored; the database file is always
        /// IxbeTra.sqlite in the directory the command is run from, so the working directory
        /// decides which file gets created or updated.
        /// </summary>
        public SecurIDDbContext CreateDbContext(string[] args)
        {
            return new SecurIDDbContext(Path.Combine(Directory.GetCurrentDirectory(), "IxbeTra.sqlite"));
        }
    }
}
