// Part of the stand-in for the Entity Framework 6 provider for PostgreSQL: the PostgreSQL text of
// the command trees that the service's queries and inserts produce; every relational node becomes a
// sub-select named after its binding variable, every constant a parameter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Npgsql;

namespace EF6Npgsql
{
    internal class SqlGenerator
    {
        private static readonly Dictionary<DbExpressionKind, string> Operators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, "=" },
            { DbExpressionKind.NotEquals, "<>" },
            { DbExpressionKind.LessThan, "<" },
            { DbExpressionKind.LessThanOrEquals, "<=" },
            { DbExpressionKind.GreaterThan, ">" },
            { DbExpressionKind.GreaterThanOrEquals, ">=" },
            { DbExpressionKind.And, "AND" },
            { DbExpressionKind.Or, "OR" }
        };

        private readonly NpgsqlCommand command;
        // The group variable of a GROUP BY names the same rows as its input variable.
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();
        private int limits;

        public SqlGenerator(NpgsqlCommand command)
        {
            this.command = command;
        }

        public string Generate(DbCommandTree tree)
        {
            foreach (var parameter in tree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, DbTypeOf(parameter.Value)));
            }
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Select(query.Query);
                case DbInsertCommandTree insert:
                    return Insert(insert);
                default:
                    // Update and delete trees throw here, unlike the Npgsql provider, which
                    // generates UPDATE and DELETE for them.
                    throw new NotSupportedException(tree.CommandTreeKind.ToString());
            }
        }

        private string Insert(DbInsertCommandTree tree)
        {
            var clauses = tree.SetClauses.Cast<DbSetClause>().ToList();
            string sql = "INSERT INTO " + Table(((DbScanExpression)tree.Target.Expression).Target)
                + " (" + string.Join(", ", clauses.Select(clause => Column(clause.Property))) + ")"
                + " VALUES (" + string.Join(", ", clauses.Select(clause => Scalar(clause.Value))) + ")";
            if (tree.Returning is DbNewInstanceExpression returning)
            {
                sql += " RETURNING " + string.Join(", ", returning.Arguments.Select(Column));
            }
            return sql;
        }

        private string Select(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return "SELECT * FROM " + Table(scan.Target);
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input.Expression, filter.Input.VariableName) + " WHERE " + Scalar(filter.Predicate);
                case DbProjectExpression project:
                    var row = (DbNewInstanceExpression)project.Projection;
                    return "SELECT " + Named(row.Arguments.Select(Scalar), row.ResultType)
                        + " FROM " + From(project.Input.Expression, project.Input.VariableName);
                case DbLimitExpression limit:
                    return "SELECT * FROM (" + Select(limit.Argument) + ") AS " + Quote("limit" + ++limits) + " LIMIT " + Scalar(limit.Limit);
                case DbGroupByExpression group:
                    aliases[group.Input.GroupVariableName] = group.Input.VariableName;
                    var items = group.Keys.Select(Scalar).Concat(group.Aggregates.Cast<DbFunctionAggregate>()
                        .Select(aggregate => aggregate.Function.Name.ToUpperInvariant() + "(" + string.Join(", ", aggregate.Arguments.Select(Scalar)) + ")"));
                    string sql = "SELECT " + Named(items, ((CollectionType)group.ResultType.EdmType).TypeUsage)
                        + " FROM " + From(group.Input.Expression, group.Input.VariableName);
                    return group.Keys.Count == 0 ? sql : sql + " GROUP BY " + string.Join(", ", group.Keys.Select(Scalar));
                default:
                    // Sort, skip, join and other relational kinds throw here, where the Npgsql
                    // provider translates them.
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private string Scalar(DbExpression expression)
        {
            switch (expression)
            {
                case DbPropertyExpression property:
                    string variable = ((DbVariableReferenceExpression)property.Instance).VariableName;
                    return Quote(aliases.TryGetValue(variable, out string alias) ? alias : variable) + "." + Quote(property.Property.Name);
                case DbConstantExpression constant:
                    string name = "p" + command.Parameters.Count;
                    command.Parameters.Add(new NpgsqlParameter(name, DbTypeOf(constant.ResultType)) { Value = constant.Value });
                    return "@" + name;
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbBinaryExpression binary when Operators.ContainsKey(binary.ExpressionKind):
                    return "(" + Scalar(binary.Left) + " " + Operators[binary.ExpressionKind] + " " + Scalar(binary.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Scalar(isNull.Argument) + " IS NULL)";
                default:
                    // Arithmetic, casts, LIKE and function calls throw here, where the Npgsql
                    // provider translates them.
                    throw new NotSupportedException(expression.ExpressionKind.ToString());
            }
        }

        private string From(DbExpression input, string variable)
        {
            return (input is DbScanExpression scan ? Table(scan.Target) : "(" + Select(input) + ")") + " AS " + Quote(variable);
        }

        private static string Named(IEnumerable<string> items, TypeUsage row)
        {
            var columns = ((RowType)row.EdmType).Properties;
            return string.Join(", ", items.Select((item, i) => item + " AS " + Quote(columns[i].Name)));
        }

        private static string Column(DbExpression property)
        {
            return Quote(((DbPropertyExpression)property).Property.Name);
        }

        private static string Table(EntitySetBase set)
        {
            var entitySet = (EntitySet)set;
            return (entitySet.Schema == null ? "" : Quote(entitySet.Schema) + ".") + Quote(entitySet.Table ?? entitySet.Name);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static DbType DbTypeOf(TypeUsage type)
        {
            return (DbType)Enum.Parse(typeof(DbType), ((PrimitiveType)type.EdmType).PrimitiveTypeKind.ToString());
        }
    }
}
