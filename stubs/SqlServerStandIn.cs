/*
 * Stand-in for a SQL Server connection, since no SQL Server runs here: a DbConnection that opens
 * without a server and records the text of each command it is given. Readers answer with no rows,
 * scalars with DBNull and other commands with no rows affected; transactions do nothing. EF Core's
 * real SQL Server provider runs over it, so the recorded commands are the T-SQL that it sends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Brirelia.BuildingBlocks.DomainEvents.Store.Stubs
{
    public class SqlServerStandIn : DbConnection
    {
        private ConnectionState _state = ConnectionState.Closed;

        public List<string> Commands { get; } = new List<string>();

        public override string ConnectionString { get; set; } = string.Empty;

        public override string Database => "standin";

        public override string DataSource => "standin";

        /// <summary>
        /// This is a fixed string, whereas a real SqlConnection reports the version of the server
        /// it has opened.
        /// </summary>
        public override string ServerVersion => "16.00.0000";

        public override ConnectionState State => _state;

        /// <summary>
        /// The empty body leaves Database as "standin", whereas SqlConnection switches to the named
        /// database.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
        }

        public override void Open()
        {
            _state = ConnectionState.Open;
        }

        public override void Close()
        {
            _state = ConnectionState.Closed;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new StandInTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand(this);
        }

        private class StandInTransaction : DbTransaction
        {
            private readonly DbConnection _connection;

            public StandInTransaction(DbConnection connection, IsolationLevel isolationLevel)
            {
                _connection = connection;
                IsolationLevel = isolationLevel;
            }

            public override IsolationLevel IsolationLevel { get; }

            protected override DbConnection DbConnection => _connection;

            public override void Commit()
            {
            }

            public override void Rollback()
            {
            }
        }

        private class StandInCommand : DbCommand
        {
            private readonly SqlServerStandIn _connection;

            public StandInCommand(SqlServerStandIn connection)
            {
                _connection = connection;
            }

            public override string CommandText { get; set; }

            public override int CommandTimeout { get; set; }

            public override CommandType CommandType { get; set; }

            public override bool DesignTimeVisible { get; set; }

            public override UpdateRowSource UpdatedRowSource { get; set; }

            protected override DbConnection DbConnection { get; set; }

            protected override DbParameterCollection DbParameterCollection { get; } = new SqlCommand().Parameters;

            protected override DbTransaction DbTransaction { get; set; }

            public override void Cancel()
            {
            }

            public override void Prepare()
            {
            }

            protected override DbParameter CreateDbParameter()
            {
                return new SqlParameter();
            }

            public override int ExecuteNonQuery()
            {
                _connection.Commands.Add(CommandText);
                return 0;
            }

            public override object ExecuteScalar()
            {
                _connection.Commands.Add(CommandText);
                return DBNull.Value;
            }

            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            {
                _connection.Commands.Add(CommandText);
                return new DataTable().CreateDataReader();
            }
        }
    }
}
