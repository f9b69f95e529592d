/*
 * Shares database connections among the code running on one thread. Creating a scope makes it the
 * thread's Current and remembers the previous one, so scopes nest like a stack. Connections are
 * stored by key, usually the connection string, and reused by GetOpenConnection. Disposing closes
 * and disposes every stored connection and hands Current back to the nearest enclosing scope that
 * is still alive, so scopes belong in a using block on one thread, as in ModifyFromDatabase.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using DrawLogo.Library;
using DrawLogo.Data;

namespace DrawLogo.Data
{
    public sealed class DbConnectionScope : IDisposable
    {
        /// <summary>
        /// Per-thread, so scopes opened on different threads never see each other.
        /// </summary>
        [ThreadStatic]
        private static DbConnectionScope __currentScope = null;
        /// <summary>
        /// Stands in for a null key, since Dictionary rejects null keys.
        /// </summary>
        private static object __nullKey = new object();

        private DbConnectionScope _priorScope;
        private Dictionary<object, DbConnection> _connections;

        public static DbConnectionScope Current
        {
            get
            {
                return __currentScope;
            }
        }

        public DbConnectionScope()
        {
            // Saved so Dispose can hand Current back to the enclosing scope.
            _priorScope = __currentScope;
            _connections = new Dictionary<object, DbConnection>();
            __currentScope = this;
        }

        public DbConnectionScope(object key, DbConnection connection) : this()
        {
            AddConnection(key, connection);
        }

        public void AddConnection(object key, DbConnection connection)
        {
            CheckDisposed();
            if (key == null)
                key = __nullKey;
            _connections[key] = connection;
        }

        public bool ContainsKey(object key)
        {
            CheckDisposed();
            return _connections.ContainsKey(key);
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                if (__currentScope == this)
                {
                    DbConnectionScope scope = _priorScope;
                    // Skips enclosing scopes already disposed out of order, so Current never
                    // points at a dead scope.
                    while (scope != null && scope.IsDisposed)
                        scope = scope._priorScope;
                    __currentScope = scope;
                }

                IDictionary<object, DbConnection> connections = _connections;
                // Setting this to null marks the scope disposed before the connections close, so a
                // second Dispose does nothing.
                _connections = null;
                foreach (DbConnection connection in connections.Values)
                {
                    if (connection.State == System.Data.ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }

        public DbConnection GetConnection(object key)
        {
            CheckDisposed();
            if (key == null)
                key = __nullKey;
            DbConnection connection = _connections[key];
            return connection;
        }

        public DbConnection GetOpenConnection(DbProviderFactory factory, string connectionString)
        {
            CheckDisposed();
            object key = connectionString == null ? __nullKey : connectionString;
            DbConnection connection;
            // The first request for a connection string creates and stores the connection; later
            // ones on this scope reuse it.
            if (!_connections.TryGetValue(key, out connection))
            {
                connection = factory.CreateConnection();
                connection.ConnectionString = connectionString;
                _connections[key] = connection;
            }
            if (connection.State == System.Data.ConnectionState.Closed)
                connection.Open();
            return connection;
        }

        private bool IsDisposed
        {
            get
            {
                return null == _connections;
            }
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("DbConnectionScope");
        }
    }
}
