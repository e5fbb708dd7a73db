// Stand-in of the host's API: the connection to the document database, here MariaDB through MySqlConnector.
using System;
using MySqlConnector;
using Topobase.Data.Doc.Topologies;

namespace Topobase.Data
{
    public class TBConnection : IDisposable
    {
        private readonly MySqlConnection m_connection;

        public TBConnection(string connectionString)
        {
            m_connection = new MySqlConnection(connectionString);
            m_connection.Open();
            // The original database takes empty text as null.
            using (Command oCommand = new Command("SET SESSION sql_mode = CONCAT_WS(',', @@sql_mode, 'EMPTY_STRING_IS_NULL')", this))
            {
                oCommand.ExecuteNonQuery();
            }
        }

        internal MySqlConnection MySqlConnection
        {
            get { return m_connection; }
        }

        public FeatureClassCollection FeatureClasses
        {
            get { return new FeatureClassCollection(this); }
        }

        public TopologyCollection Topologies
        {
            get { return new TopologyCollection(this); }
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }
    }

    public class FeatureClassCollection
    {
        private readonly TBConnection m_connection;

        internal FeatureClassCollection(TBConnection connection)
        {
            m_connection = connection;
        }

        public FeatureClass this[string name]
        {
            get { return new FeatureClass(m_connection, name); }
        }
    }

    /// <summary>
    /// A statement on the document database, run as its text is given.
    /// </summary>
    public class Command : IDisposable
    {
        private readonly MySqlCommand m_command;

        public Command(string sql, TBConnection connection)
        {
            m_command = new MySqlCommand(sql, connection.MySqlConnection);
        }

        public int ExecuteNonQuery()
        {
            return m_command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return m_command.ExecuteScalar();
        }

        public void Dispose()
        {
            m_command.Dispose();
        }
    }
}
