/*
 * Maps domain objects onto database rows through ADO.NET. DomainDataProviderManager builds an
 * SQLDomainDataProvider from the application config. That provider turns Insert, Update and Delete
 * into statements built from the mapping attributes, and reads query rows back into new objects.
 * Every statement goes through PersistBroker.Execute, which binds values to :name markers by
 * position and owns the one connection and transaction the calls share. Between BeginTransaction
 * and CommitTransaction or RollbackTransaction all calls use one connection. Outside a transaction
 * each call opens and closes its own connection while AutoCloseConnection is true.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using SydaDor.eMES.Common.Domain;

namespace SydaDor.eMES.Common.DomainDataProvider
{
    /// <summary>
    /// Holds the provider's connection and transaction. With AutoCloseConnection on (the default)
    /// each call opens and closes the connection, unless a transaction is open; calls inside a
    /// transaction share its connection. After CloseConnection the next call opens a new one.
    /// </summary>
    public class PersistBroker
    {
        /// <summary>
        /// Matches a quoted literal or a :name marker. A literal is matched whole, so a colon
        /// inside quotes is never bound; only a match with group 1 is a marker. For "a = ':x' and b
        /// = :b", the first match is the literal and only b gets a parameter.
        /// </summary>
        private static readonly Regex Marker = new Regex(@"'[^']*'|:(\w+)");
        private readonly DbProviderFactory _factory;
        private readonly string _connectionString;
        /// <summary>
        /// Null while closed; OpenConnection reuses it while it is set.
        /// </summary>
        private DbConnection _connection;
        private DbTransaction _transaction;

        public PersistBroker(DbProviderFactory factory, string connectionString)
        {
            _factory = factory;
            _connectionString = connectionString;
            AutoCloseConnection = true;
        }

        public bool AutoCloseConnection { get; set; }

        public void OpenConnection()
        {
            // The field is set only after Open succeeds, so a failed open leaves it null and the
            // next call tries again.
            if (_connection == null)
            {
                DbConnection connection = _factory.CreateConnection();
                connection.ConnectionString = _connectionString;
                connection.Open();
                _connection = connection;
            }
        }

        /// <summary>
        /// Also ends an open transaction, which the database then rolls back.
        /// </summary>
        public void CloseConnection()
        {
            // The transaction is disposed before the connection it belongs to.
            if (_transaction != null)
            {
                _transaction.Dispose();
                _transaction = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public void BeginTransaction()
        {
            OpenConnection();
            // Execute attaches this transaction to every command until CommitTransaction or
            // RollbackTransaction.
            _transaction = _connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            // Needs a prior BeginTransaction; the field is not checked for null here.
            _transaction.Commit();
            EndTransaction();
        }

        /// <summary>
        /// Does nothing when no transaction is open.
        /// </summary>
        public void RollbackTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                EndTransaction();
            }
        }

        private void EndTransaction()
        {
            _transaction.Dispose();
            _transaction = null;
            // With AutoCloseConnection off, the connection stays open for later calls until
            // CloseConnection.
            if (AutoCloseConnection)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Runs one command of the condition's text, its values bound to its markers in order.
        /// </summary>
        public object Execute(SQLCondition condition, Func<DbCommand, object> run)
        {
            OpenConnection();
            try
            {
                using (DbCommand command = _connection.CreateCommand())
                {
                    command.Transaction = _transaction;
                    command.CommandText = condition.SQLText;
                    // Values are matched to markers by position, not by name, so Values must
                    // follow the markers' order in the text. For "opcode = :opcode and rescode =
                    // :rescode" with ("OP1", "R1"), opcode gets OP1 and rescode gets R1. Markers
                    // past the end of Values get no parameter, and extra values are ignored.
                    int index = 0;
                    foreach (Match match in Marker.Matches(condition.SQLText))
                    {
                        if (match.Groups[1].Success && index < condition.Values.Length)
                        {
                            DbParameter parameter = command.CreateParameter();
                            parameter.ParameterName = match.Groups[1].Value;
                            // A null value is sent as SQL NULL.
                            parameter.Value = condition.Values[index++] ?? DBNull.Value;
                            command.Parameters.Add(parameter);
                        }
                    }
                    // The callback runs while the connection is still open; it must read all
                    // results itself, because the finally block may close the connection.
                    return run(command);
                }
            }
            finally
            {
                // Inside a transaction the connection is kept, so later calls reuse it.
                if (AutoCloseConnection && _transaction == null)
                {
                    CloseConnection();
                }
            }
        }
    }

    /// <summary>
    /// The data provider over a PersistBroker. Insert, Update and Delete build their statements
    /// from the TableMap and FieldMap attributes of the object's class.
    /// </summary>
    public class SQLDomainDataProvider : IDomainDataProvider
    {
        public SQLDomainDataProvider(PersistBroker persistBroker)
        {
            PersistBroker = persistBroker;
        }

        public PersistBroker PersistBroker { get; private set; }

        public void BeginTransaction()
        {
            PersistBroker.BeginTransaction();
        }

        public void CommitTransaction()
        {
            PersistBroker.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            PersistBroker.RollbackTransaction();
        }

        public void Insert(object domainObject)
        {
            // The three lists are filled together in mapped-field order, so columns, markers and
            // values stay aligned. Columns A and B give "insert into T (A,B) values (:A,:B)".
            ArrayList columns = new ArrayList();
            ArrayList markers = new ArrayList();
            ArrayList values = new ArrayList();
            foreach (FieldInfo field in DomainObjectUtility.GetMappedFields(domainObject.GetType()))
            {
                string column = DomainObjectUtility.GetFieldMap(field).FieldName;
                columns.Add(column);
                markers.Add(":" + column);
                values.Add(field.GetValue(domainObject));
            }
            CustomExecute(new SQLCondition(string.Format("insert into {0} ({1}) values ({2})",
                DomainObjectUtility.GetTableMap(domainObject.GetType()).TableName,
                string.Join(",", (string[])columns.ToArray(typeof(string))),
                string.Join(",", (string[])markers.ToArray(typeof(string)))), values.ToArray()));
        }

        public void Update(object domainObject)
        {
            TableMapAttribute table = DomainObjectUtility.GetTableMap(domainObject.GetType());
            ArrayList sets = new ArrayList();
            ArrayList values = new ArrayList();
            foreach (FieldInfo field in DomainObjectUtility.GetMappedFields(domainObject.GetType()))
            {
                string column = DomainObjectUtility.GetFieldMap(field).FieldName;
                // Key columns are left out of the set list; KeyCondition puts them in the where
                // clause.
                if (!IsKey(table, column))
                {
                    sets.Add(column + " = :" + column);
                    values.Add(field.GetValue(domainObject));
                }
            }
            // KeyCondition appends the key values after the set values, matching the markers'
            // order in the text. For key ID and columns ID, NAME this gives "update T set NAME =
            // :NAME where ID = :KID" with values {name, id}. The K prefix keeps key markers apart
            // from set markers.
            string where = KeyCondition(domainObject, table, values);
            CustomExecute(new SQLCondition(string.Format("update {0} set {1} where {2}", table.TableName,
                string.Join(",", (string[])sets.ToArray(typeof(string))), where), values.ToArray()));
        }

        public void Delete(object domainObject)
        {
            TableMapAttribute table = DomainObjectUtility.GetTableMap(domainObject.GetType());
            ArrayList values = new ArrayList();
            // Only the key values are bound, in mapped-field order.
            string where = KeyCondition(domainObject, table, values);
            CustomExecute(new SQLCondition(string.Format("delete from {0} where {1}", table.TableName, where), values.ToArray()));
        }

        private static bool IsKey(TableMapAttribute table, string column)
        {
            // The comparison ignores case, so TableMap key names need not match the FieldMap
            // names' case.
            return Array.Exists(table.KeyFields, key => string.Equals(key, column, StringComparison.OrdinalIgnoreCase));
        }

        private static string KeyCondition(object domainObject, TableMapAttribute table, ArrayList values)
        {
            ArrayList parts = new ArrayList();
            foreach (FieldInfo field in DomainObjectUtility.GetMappedFields(domainObject.GetType()))
            {
                string column = DomainObjectUtility.GetFieldMap(field).FieldName;
                if (IsKey(table, column))
                {
                    parts.Add(column + " = :K" + column);
                    values.Add(field.GetValue(domainObject));
                }
            }
            // Several key columns are joined with "and", in mapped-field order.
            return string.Join(" and ", (string[])parts.ToArray(typeof(string)));
        }

        public object[] CustomQuery(Type type, SQLCondition condition)
        {
            return (object[])PersistBroker.Execute(condition, command =>
            {
                ArrayList rows = new ArrayList();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Column positions are resolved once per query, not once per row.
                    FieldInfo[] fields = DomainObjectUtility.GetMappedFields(type);
                    int[] ordinals = new int[fields.Length];
                    for (int i = 0; i < fields.Length; i++)
                    {
                        ordinals[i] = FindColumn(reader, DomainObjectUtility.GetFieldMap(fields[i]).FieldName);
                    }
                    while (reader.Read())
                    {
                        object row = Activator.CreateInstance(type);
                        for (int i = 0; i < fields.Length; i++)
                        {
                            // A field whose column is missing from the result (ordinal -1) keeps
                            // the value the parameterless constructor gave it.
                            if (ordinals[i] >= 0)
                            {
                                fields[i].SetValue(row, ToFieldValue(reader.GetValue(ordinals[i]), fields[i].FieldType));
                            }
                        }
                        rows.Add(row);
                    }
                }
                // An empty result gives null, not an empty array, and FacadeHelper checks for
                // that.
                return rows.Count == 0 ? null : rows.ToArray();
            });
        }

        private static int FindColumn(DbDataReader reader, string name)
        {
            // Returns the first column whose name equals the given one, ignoring case, or -1 when
            // there is none.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A NULL string column reads as an empty string, a NULL number as 0.
        /// </summary>
        private static object ToFieldValue(object value, Type fieldType)
        {
            if (value == null || value == DBNull.Value)
            {
                // Value types other than numbers also get their default value, for example false
                // for bool, and reference types other than string get null.
                return fieldType == typeof(string) ? string.Empty : (fieldType.IsValueType ? Activator.CreateInstance(fieldType) : null);
            }
            // The invariant culture keeps conversions such as text to number the same on every
            // machine culture.
            return Convert.ChangeType(value, fieldType, CultureInfo.InvariantCulture);
        }

        public void CustomExecute(SQLCondition condition)
        {
            // The affected-row count from ExecuteNonQuery is not passed back to the caller.
            PersistBroker.Execute(condition, command => command.ExecuteNonQuery());
        }

        public object[] GetStringResult(SQLCondition condition)
        {
            return (object[])PersistBroker.Execute(condition, command =>
            {
                ArrayList values = new ArrayList();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Every value becomes text; Convert.ToString turns DBNull into an empty
                        // string.
                        values.Add(Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture));
                    }
                }
                return values.Count == 0 ? null : values.ToArray();
            });
        }

        public int GetCount(SQLCondition condition)
        {
            // ExecuteScalar gives the first column of the first row, and Convert.ToInt32 turns a
            // null result (no row) into 0.
            return Convert.ToInt32(PersistBroker.Execute(condition, command => command.ExecuteScalar()));
        }
    }

    /// <summary>
    /// Builds providers from the application config: DBProviderFactory names the ADO.NET factory
    /// type (assembly-qualified), DBConnectionString its connection string.
    /// </summary>
    public class DomainDataProviderManager
    {
        public static IDomainDataProvider DomainDataProvider()
        {
            // Passing true makes an unknown type name throw; ADO.NET provider factories expose
            // their singleton as the static Instance field read next.
            Type factoryType = Type.GetType(ConfigurationManager.AppSettings["DBProviderFactory"], true);
            DbProviderFactory factory = (DbProviderFactory)factoryType.GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            // Each call builds a new broker, so providers from separate calls share no connection
            // or transaction.
            return new SQLDomainDataProvider(new PersistBroker(factory, ConfigurationManager.AppSettings["DBConnectionString"]));
        }
    }
}
