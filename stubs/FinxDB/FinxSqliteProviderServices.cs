// Stand-in for the FinX database (FinxDB, SQL Server): not that database. The SQLite replacement hands EF's work to
// SQLite's own EF6 provider (System.Data.SQLite.EF6); this wrapper adds to SQLite's provider manifest the three SQL
// Server store types the FinX model names (xml, rowversion from [Timestamp], datetimeoffset of the log entities) and
// writes DateTimeOffset values as text, which SQLite's provider can't bind; a Guid key the store generates gets its value in the insert;
// its commands are FinxSqliteCommands.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.SQLite.EF6;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace FinxDB.Sqlite
{
    /// <summary>SQLite's EF6 provider services, handing out the manifest below.</summary>
    public class FinxSqliteProviderServices : DbProviderServices
    {
        private readonly DbProviderServices inner;

        public FinxSqliteProviderServices(DbProviderServices inner)
        {
            this.inner = inner;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return new CommandDefinition(inner.CreateCommandDefinition(((FinxSqliteManifest)providerManifest).Inner, DateTimeOffsetAsText.Rewrite(commandTree)));
        }

        /// <summary>SQLite's command of the tree, as a FinxSqliteCommand (which runs on the FinxSqliteConnection).</summary>
        private class CommandDefinition : DbCommandDefinition
        {
            private readonly DbCommandDefinition definition;

            internal CommandDefinition(DbCommandDefinition definition)
            {
                this.definition = definition;
            }

            public override DbCommand CreateCommand()
            {
                DbCommand prototype = definition.CreateCommand();
                var command = new FinxSqliteCommand { CommandText = prototype.CommandText, CommandType = prototype.CommandType };
                command.Parameters.AddRange(prototype.Parameters.Cast<DbParameter>().ToArray());
                return command;
            }
        }

        /// <summary>SQLite's provider makes no parameter of a DateTimeOffset: an insert or update writes its text (ISO 8601).</summary>
        private class DateTimeOffsetAsText : DefaultExpressionVisitor
        {
            public override DbExpression Visit(DbConstantExpression expression)
            {
                return expression.Value is DateTimeOffset value ? DbExpression.FromString(value.ToString("o", CultureInfo.InvariantCulture)) : base.Visit(expression);
            }

            internal static DbCommandTree Rewrite(DbCommandTree tree)
            {
                var visitor = new DateTimeOffsetAsText();
                Func<IList<DbModificationClause>, ReadOnlyCollection<DbModificationClause>> clauses = set => set.Cast<DbSetClause>()
                    .Select(c => (DbModificationClause)DbExpressionBuilder.SetClause(c.Property, c.Value.Accept(visitor))).ToList().AsReadOnly();
                if (tree is DbInsertCommandTree insert)
                {
                    // A Guid key the store generates (SQL Server's column default) gets a new value in the insert, so that it is read back.
                    var generated = ((EntityType)insert.Target.VariableType.EdmType).Properties
                        .Where(p => p.IsStoreGeneratedIdentity && p.PrimitiveType.ClrEquivalentType == typeof(Guid))
                        .Select(p => (DbModificationClause)DbExpressionBuilder.SetClause(insert.Target.Variable.Property(p), DbExpression.FromGuid(Guid.NewGuid())));
                    return new DbInsertCommandTree(insert.MetadataWorkspace, insert.DataSpace, insert.Target, clauses(insert.SetClauses).Concat(generated).ToList().AsReadOnly(), insert.Returning);
                }
                if (tree is DbUpdateCommandTree update)
                    return new DbUpdateCommandTree(update.MetadataWorkspace, update.DataSpace, update.Target, update.Predicate, clauses(update.SetClauses), update.Returning);
                return tree;
            }
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return inner.GetProviderManifestToken(connection is FinxSqliteConnection finx ? finx.Inner : connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new FinxSqliteManifest(inner.GetProviderManifest(manifestToken));
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            inner.SetParameterValue(parameter, parameterType, value);
        }
    }

    /// <summary>SQLite's provider manifest plus the store types xml, rowversion and datetimeoffset.</summary>
    public class FinxSqliteManifest : DbXmlEnabledProviderManifest
    {
        internal readonly DbProviderManifest Inner;

        public FinxSqliteManifest(DbProviderManifest inner) : base(Manifest())
        {
            Inner = inner;
        }

        private static XmlReader Manifest()
        {
            XDocument manifest;
            using (var stream = typeof(SQLiteProviderFactory).Assembly.GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
                manifest = XDocument.Load(stream);
            XNamespace ns = manifest.Root.Name.Namespace;
            manifest.Root.Element(ns + "Types").Add(
                new XElement(ns + "Type", new XAttribute("Name", "xml"), new XAttribute("PrimitiveTypeKind", "String"),
                    new XElement(ns + "FacetDescriptions",
                        new XElement(ns + "MaxLength", new XAttribute("DefaultValue", "2147483647"), new XAttribute("Constant", "true")),
                        new XElement(ns + "Unicode", new XAttribute("DefaultValue", "true"), new XAttribute("Constant", "true")),
                        new XElement(ns + "FixedLength", new XAttribute("DefaultValue", "false"), new XAttribute("Constant", "true")))),
                new XElement(ns + "Type", new XAttribute("Name", "rowversion"), new XAttribute("PrimitiveTypeKind", "Binary"),
                    new XElement(ns + "FacetDescriptions",
                        new XElement(ns + "MaxLength", new XAttribute("DefaultValue", "8"), new XAttribute("Constant", "true")),
                        new XElement(ns + "FixedLength", new XAttribute("DefaultValue", "true"), new XAttribute("Constant", "true")))),
                // The DateTimeOffset columns are text (see DateTimeOffsetAsText).
                new XElement(ns + "Type", new XAttribute("Name", "datetimeoffset"), new XAttribute("PrimitiveTypeKind", "String"),
                    new XElement(ns + "FacetDescriptions",
                        new XElement(ns + "MaxLength", new XAttribute("DefaultValue", "34"), new XAttribute("Constant", "true")),
                        new XElement(ns + "Unicode", new XAttribute("DefaultValue", "true"), new XAttribute("Constant", "true")),
                        new XElement(ns + "FixedLength", new XAttribute("DefaultValue", "false"), new XAttribute("Constant", "true")))));
            return manifest.CreateReader();
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            switch (storeType.EdmType.Name)
            {
                case "xml":
                    return TypeUsage.CreateStringTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String), true, false);
                case "rowversion":
                    return TypeUsage.CreateBinaryTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary), true, 8);
                case "datetimeoffset":
                    return TypeUsage.CreateDateTimeOffsetTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.DateTimeOffset), null);
            }
            return Inner.GetEdmType(storeType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            if (((PrimitiveType)edmType.EdmType).PrimitiveTypeKind == PrimitiveTypeKind.DateTimeOffset)
                return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["datetimeoffset"]);
            TypeUsage storeType = Inner.GetStoreType(edmType);
            return TypeUsage.Create(StoreTypeNameToStorePrimitiveType[storeType.EdmType.Name], storeType.Facets);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return Inner.GetInformation(informationType);
        }
    }
}
