// Stand-in for the Entity Framework 6 provider for PostgreSQL, written from Entity Framework's
// public provider API: it turns the query and insert command trees of the service into SQL and
// runs them through Npgsql, every value a parameter.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using Npgsql;

namespace EF6Npgsql
{
    public class NpgsqlProviderServices : DbProviderServices
    {
        public static NpgsqlProviderServices Instance { get; } = new NpgsqlProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return NpgsqlProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }
    }
}
