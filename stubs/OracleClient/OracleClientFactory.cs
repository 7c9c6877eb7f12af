// Stand-in for the Oracle ADO.NET client, which cannot be had here. It hands each call on to
// MySqlConnector against MariaDB run in Oracle mode, and adapts only what the project sends and
// MariaDB reads otherwise: a DELETE without FROM gets its FROM, and Oracle's :name parameter
// markers become @name.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace OracleClientStandIn
{
    public sealed class OracleClientFactory : DbProviderFactory
    {
        public static readonly OracleClientFactory Instance = new OracleClientFactory();

        public override DbConnection CreateConnection() => new OracleConnection();
        public override DbCommand CreateCommand() => new OracleCommand();
        /// <summary>
        /// Returns a MySqlConnector parameter, whereas the Oracle client's factory returns its own
        /// OracleParameter.
        /// </summary>
        public override DbParameter CreateParameter() => new MySqlParameter();

        private static readonly Regex DeleteWithoutFrom = new Regex(@"^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase);
        private static readonly Regex Marker = new Regex(@"'[^']*'|:(\w+)");

        public static string ToMariaDB(string sql)
        {
            sql = DeleteWithoutFrom.Replace(sql, "delete from ");
            return Marker.Replace(sql, m => m.Groups[1].Success ? "@" + m.Groups[1].Value : m.Value);
        }
    }

    public sealed class OracleConnection : DbConnection
    {
        internal readonly MySqlConnection Inner = new MySqlConnection();

        [AllowNull]
        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly MySqlCommand _inner = new MySqlCommand();
        private OracleConnection? _connection;
        private string _commandText = string.Empty;

        [AllowNull]
        public override string CommandText
        {
            get => _commandText;
            set
            {
                _commandText = value ?? string.Empty;
                _inner.CommandText = OracleClientFactory.ToMariaDB(_commandText);
            }
        }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        protected override DbConnection? DbConnection
        {
            get => _connection;
            set
            {
                _connection = (OracleConnection?)value;
                _inner.Connection = _connection?.Inner;
            }
        }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbTransaction? DbTransaction { get => _inner.Transaction; set => _inner.Transaction = (MySqlTransaction?)value; }
        public override void Cancel() => _inner.Cancel();
        public override int ExecuteNonQuery() => _inner.ExecuteNonQuery();
        public override object? ExecuteScalar() => _inner.ExecuteScalar();
        public override void Prepare() => _inner.Prepare();
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => _inner.ExecuteReader(behavior);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
