// Stands in for the Jet OLE DB provider: OleDbConnection and OleDbTransaction. A Jet connection string's
// "Data Source" names the SQLite file (created when missing). Opened inside a System.Transactions scope, the
// connection enlists: all connections of the scope to one file share one SQLite connection and transaction, which
// commits when the scope completes and rolls back otherwise.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : DbConnection, ICloneable
    {
        string connectionString = "";
        string dataSource = "";
        string provider = "";
        SqliteConnection physical;
        JetEnlistment enlistment;
        ConnectionState state = ConnectionState.Closed;
        internal OleDbTransaction LocalTransaction;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set {
                connectionString = value ?? "";
                dataSource = "";
                provider = "";
                // The provider is only recorded and may be absent, while the real class refuses a
                // connection string without one.
                foreach (KeyValuePair<string, string> kv in Parse(connectionString)) {
                    string key = kv.Key.Replace(" ", "").ToUpperInvariant();
                    if (key == "DATASOURCE") dataSource = kv.Value;
                    else if (key == "PROVIDER") provider = kv.Value;
                }
            }
        }

        static List<KeyValuePair<string, string>> Parse(string cs)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            foreach (string item in cs.Split(';')) {
                int eq = item.IndexOf('=');
                if (eq <= 0) continue;
                string v = item.Substring(eq + 1).Trim();
                if (v.Length >= 2 && (v[0] == '"' || v[0] == '\'') && v[v.Length - 1] == v[0]) v = v.Substring(1, v.Length - 2);
                list.Add(new KeyValuePair<string, string>(item.Substring(0, eq).Trim(), v));
            }
            return list;
        }

        /// <summary>
        /// This value is fixed at 15 whatever the connection string says, while the real class
        /// reads its Connect Timeout and only defaults to 15.
        /// </summary>
        public override int ConnectionTimeout { get { return 15; } }
        public override string Database { get { return ""; } }
        public override string DataSource { get { return dataSource; } }
        public string Provider { get { return provider; } }
        /// <summary>
        /// This version string is fixed and is returned even while the connection is closed, while
        /// the real class asks the provider and throws when closed.
        /// </summary>
        public override string ServerVersion { get { return "04.00.0000"; } }
        public override ConnectionState State { get { return state; } }

        internal SqliteConnection Physical
        {
            get {
                if (state != ConnectionState.Open) throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
                if (enlistment != null && enlistment.Finished) {
                    // the scope it was opened in has ended: the connection goes on outside any transaction
                    enlistment = null;
                    physical = JetEngine.OpenPhysical(dataSource);
                }
                return physical;
            }
        }

        public override void Open()
        {
            // Opening a connection that is already open returns quietly here, while the real class
            // throws InvalidOperationException.
            if (state == ConnectionState.Open) return;
            if (String.IsNullOrEmpty(dataSource)) throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            Transaction current = Transaction.Current;
            if (current != null) {
                enlistment = JetEnlistment.For(current, dataSource);
                physical = enlistment.Connection;
            }
            else {
                physical = JetEngine.OpenPhysical(dataSource);
            }
            state = ConnectionState.Open;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (state == ConnectionState.Closed) return;
            if (LocalTransaction != null) {
                LocalTransaction.Finish(false);
            }
            if (enlistment == null) {
                physical.Close();
                physical.Dispose();
            }
            physical = null;
            enlistment = null;
            state = ConnectionState.Closed;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName) { }

        /// <summary>
        /// The given transaction is ignored, so only Transaction.Current at Open enlists the
        /// connection, while the real class enlists in the given transaction.
        /// </summary>
        public override void EnlistTransaction(Transaction transaction) { }

        public new OleDbTransaction BeginTransaction() { return BeginTransaction(IsolationLevel.ReadCommitted); }

        public new OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            if (LocalTransaction != null) throw new InvalidOperationException("OleDbConnection does not support parallel transactions.");
            JetEngine.Exec(Physical, enlistment != null ? "SAVEPOINT jetlocal" : "BEGIN IMMEDIATE");
            // The isolation level is only recorded, and the same statement is issued whatever
            // level is asked for, while the real provider applies it.
            LocalTransaction = new OleDbTransaction(this, isolationLevel, enlistment != null);
            return LocalTransaction;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return BeginTransaction(isolationLevel); }

        public new OleDbCommand CreateCommand() { return new OleDbCommand("", this); }

        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            return JetSchema.Get(Physical, schema, restrictions);
        }

        public object Clone() { return new OleDbConnection(connectionString); }

        public static void ReleaseObjectPool() { }
    }

    public sealed class OleDbTransaction : DbTransaction
    {
        OleDbConnection connection;
        readonly IsolationLevel isolationLevel;
        readonly bool savepoint;

        internal OleDbTransaction(OleDbConnection connection, IsolationLevel isolationLevel, bool savepoint)
        {
            this.connection = connection;
            this.isolationLevel = isolationLevel;
            this.savepoint = savepoint;
        }

        public new OleDbConnection Connection { get { return connection; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return isolationLevel; } }

        public override void Commit() { Finish(true); }

        public override void Rollback() { Finish(false); }

        internal void Finish(bool commit)
        {
            if (connection == null) throw new InvalidOperationException("This OleDbTransaction has completed; it is no longer usable.");
            OleDbConnection con = connection;
            connection = null;
            con.LocalTransaction = null;
            if (savepoint) {
                if (!commit) JetEngine.Exec(con.Physical, "ROLLBACK TO jetlocal");
                JetEngine.Exec(con.Physical, "RELEASE jetlocal");
            }
            else {
                JetEngine.Exec(con.Physical, commit ? "COMMIT" : "ROLLBACK");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && connection != null && connection.State == ConnectionState.Open) Finish(false);
            base.Dispose(disposing);
        }
    }

    /// <summary>One SQLite connection and transaction per System.Transactions transaction and data file.</summary>
    internal sealed class JetEnlistment : IEnlistmentNotification, ISinglePhaseNotification
    {
        static readonly Dictionary<string, JetEnlistment> open = new Dictionary<string, JetEnlistment>();
        readonly string key;
        bool finished;
        public bool Finished { get { return finished; } }
        public readonly SqliteConnection Connection;

        JetEnlistment(string key, SqliteConnection connection)
        {
            this.key = key;
            Connection = connection;
        }

        public static JetEnlistment For(Transaction tx, string dataSource)
        {
            string key = tx.TransactionInformation.LocalIdentifier + "|" + System.IO.Path.GetFullPath(dataSource);
            lock (open) {
                JetEnlistment e;
                if (open.TryGetValue(key, out e)) return e;
                SqliteConnection con = JetEngine.OpenPhysical(dataSource);
                JetEngine.Exec(con, "BEGIN IMMEDIATE");
                e = new JetEnlistment(key, con);
                open[key] = e;
                tx.EnlistVolatile(e, EnlistmentOptions.None);
                return e;
            }
        }

        void End(bool commit)
        {
            lock (open) {
                if (finished) return;
                finished = true;
                open.Remove(key);
            }
            try {
                JetEngine.Exec(Connection, commit ? "COMMIT" : "ROLLBACK");
            }
            finally {
                Connection.Close();
                Connection.Dispose();
            }
        }

        public void Prepare(PreparingEnlistment preparingEnlistment)
        {
            try {
                End(true);
                preparingEnlistment.Done();
            }
            catch (Exception e) {
                preparingEnlistment.ForceRollback(e);
            }
        }

        public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment)
        {
            try {
                End(true);
                singlePhaseEnlistment.Committed();
            }
            catch (Exception e) {
                singlePhaseEnlistment.Aborted(e);
            }
        }

        public void Commit(Enlistment enlistment) { enlistment.Done(); }

        public void Rollback(Enlistment enlistment)
        {
            try { End(false); } catch { }
            enlistment.Done();
        }

        public void InDoubt(Enlistment enlistment)
        {
            try { End(false); } catch { }
            enlistment.Done();
        }
    }
}
