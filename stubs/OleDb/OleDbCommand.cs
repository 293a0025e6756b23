// Stands in for the Jet OLE DB provider: OleDbCommand. The Jet SQL in CommandText is translated for SQLite;
// '?' (and '@name') placeholders bind the parameters by position, each converted to its OleDbType first.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : DbCommand, ICloneable
    {
        string commandText = "";
        OleDbConnection connection;
        OleDbTransaction transaction;
        readonly OleDbParameterCollection parameters = new OleDbParameterCollection();
        int commandTimeout = 30;
        CommandType commandType = CommandType.Text;
        UpdateRowSource updatedRowSource = UpdateRowSource.Both;
        bool designTimeVisible = true;

        public OleDbCommand() { }
        public OleDbCommand(string cmdText) { CommandText = cmdText; }
        public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; this.connection = connection; }
        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction) : this(cmdText, connection) { this.transaction = transaction; }

        public override string CommandText { get { return commandText; } set { commandText = value ?? ""; } }
        public override int CommandTimeout { get { return commandTimeout; } set { commandTimeout = value; } }
        public override CommandType CommandType { get { return commandType; } set { commandType = value; } }
        public override bool DesignTimeVisible { get { return designTimeVisible; } set { designTimeVisible = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return updatedRowSource; } set { updatedRowSource = value; } }

        public new OleDbConnection Connection { get { return connection; } set { connection = value; } }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (OleDbConnection)value; } }

        public new OleDbParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        /// <summary>
        /// The transaction set here is stored but never checked: commands run on the connection's
        /// SQLite connection either way. The real OleDbCommand throws when its connection has a
        /// pending local transaction that the command does not carry.
        /// </summary>
        public new OleDbTransaction Transaction { get { return transaction; } set { transaction = value; } }
        protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (OleDbTransaction)value; } }

        /// <summary>
        /// Cancel and Prepare do nothing in this stub, while the real class asks the provider to
        /// stop or to prepare the command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        public void ResetCommandTimeout() { commandTimeout = 30; }

        public new OleDbParameter CreateParameter() { return new OleDbParameter(); }
        protected override DbParameter CreateDbParameter() { return CreateParameter(); }

        public object Clone()
        {
            OleDbCommand c = new OleDbCommand(commandText, connection, transaction);
            c.commandType = commandType;
            c.commandTimeout = commandTimeout;
            foreach (OleDbParameter p in parameters) c.Parameters.Add((OleDbParameter)((ICloneable)p).Clone());
            return c;
        }

        SqliteConnection Physical()
        {
            if (connection == null) throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
            return connection.Physical;
        }

        string Text()
        {
            if (commandType == CommandType.TableDirect) return "SELECT * FROM [" + commandText + "]";
            // A stored procedure name is selected from as if it were a table, where the real
            // provider executes the named procedure.
            if (commandType == CommandType.StoredProcedure) return "SELECT * FROM [" + commandText + "]";
            return commandText;
        }

        public override int ExecuteNonQuery()
        {
            SqliteConnection con = Physical();
            try {
                int ddl;
                JetEngine.Prepared p = JetEngine.Prepare(con, Text(), parameters, out ddl);
                if (p == null) return ddl;
                using (SqliteCommand cmd = JetEngine.Command(con, p)) {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (SqliteException e) {
                throw new OleDbException(e.Message + " [" + commandText + "]", e);
            }
        }

        public override object ExecuteScalar()
        {
            using (OleDbDataReader r = ExecuteReader(CommandBehavior.Default)) {
                if (r.FieldCount == 0 || !r.Read()) return null;
                return r.GetValue(0);
            }
        }

        public new OleDbDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            SqliteConnection con = Physical();
            OleDbConnection closeConnection = (behavior & CommandBehavior.CloseConnection) != 0 ? connection : null;
            try {
                int ddl;
                JetEngine.Prepared p = JetEngine.Prepare(con, Text(), parameters, out ddl);
                if (p == null) return new OleDbDataReader(ddl, closeConnection);
                using (SqliteCommand cmd = JetEngine.Command(con, p)) {
                    using (SqliteDataReader r = cmd.ExecuteReader()) {
                        return new OleDbDataReader(r, closeConnection, JetSchema.Hints.For(con, p.Tokens));
                    }
                }
            }
            catch (SqliteException e) {
                throw new OleDbException(e.Message + " [" + commandText + "]", e);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
    }
}
