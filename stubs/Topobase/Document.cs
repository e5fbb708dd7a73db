// Stand-in of the host's API: the open document, with its data model codes and topologies,
// read from the stand-in's own tables (Topobase.sql).
using System.Collections.Generic;
using MySqlConnector;
using Topobase.Data;

namespace Topobase.Data.Doc
{
    public class Document
    {
        public Document(TBConnection connection)
        {
            Connection = connection;
        }

        public TBConnection Connection { get; private set; }

        public List<string> DMCodes
        {
            get
            {
                List<string> listCode = new List<string>();
                using (MySqlCommand oCommand = new MySqlCommand("SELECT CODE FROM TB_DM", Connection.MySqlConnection))
                using (MySqlDataReader oReader = oCommand.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        listCode.Add(oReader.GetString(0));
                    }
                }
                return listCode;
            }
        }
    }
}

namespace Topobase.Data.Doc.Topologies
{
    public class TopologyCollection
    {
        private readonly TBConnection m_connection;

        internal TopologyCollection(TBConnection connection)
        {
            m_connection = connection;
        }

        public Topology Get(string name)
        {
            using (MySqlCommand oCommand = new MySqlCommand("SELECT INITIALIZED FROM TB_TOPOLOGY WHERE NAME = @name", m_connection.MySqlConnection))
            {
                oCommand.Parameters.AddWithValue("@name", name);
                object initialized = oCommand.ExecuteScalar();
                return new Topology(initialized != null && System.Convert.ToBoolean(initialized));
            }
        }
    }

    public class Topology
    {
        internal Topology(bool initialized)
        {
            Initialized = initialized;
        }

        public bool Initialized { get; private set; }
    }
}
