// Stand-in of the host's API: a table or view of the document and its features.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MySqlConnector;

namespace Topobase.Data
{
    public class FeatureClass
    {
        private readonly TBConnection m_connection;
        private readonly string m_name;

        internal FeatureClass(TBConnection connection, string name)
        {
            m_connection = connection;
            m_name = name;
        }

        public void DeleteFeatures(string filter)
        {
            using (MySqlCommand oCommand = new MySqlCommand("DELETE FROM " + m_name + " WHERE " + filter, m_connection.MySqlConnection))
            {
                oCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads every row before it returns, so that the caller may run other statements on the
        /// same connection while it walks the list.
        /// </summary>
        public FeatureList GetFeatures(string filter)
        {
            FeatureList listFeature = new FeatureList();
            using (MySqlCommand oCommand = new MySqlCommand("SELECT * FROM " + m_name + " WHERE " + filter, m_connection.MySqlConnection))
            using (MySqlDataReader oReader = oCommand.ExecuteReader())
            {
                while (oReader.Read())
                {
                    Feature oFeature = NewFeature(oReader);
                    for (int i = 0; i < oReader.FieldCount; i++)
                    {
                        object value = oReader.IsDBNull(i) ? null : oReader.GetValue(i);
                        string column = oReader.GetName(i);
                        if (column == "FID")
                        {
                            oFeature.FID = Convert.ToInt64(value);
                        }
                        else if (column == "GEOM")
                        {
                            oFeature.Geometry = value;
                        }
                        else
                        {
                            oFeature.Attributes[column].Value = value;
                        }
                    }
                    listFeature.Add(oFeature);
                }
            }
            return listFeature;
        }

        /// <summary>
        /// A new feature, not yet stored, with an empty attribute for each column.
        /// </summary>
        public Feature CreateFeature()
        {
            using (MySqlCommand oCommand = new MySqlCommand("SELECT * FROM " + m_name + " WHERE 1 = 0", m_connection.MySqlConnection))
            using (MySqlDataReader oReader = oCommand.ExecuteReader())
            {
                return NewFeature(oReader);
            }
        }

        /// <summary>
        /// Stores the feature; the database assigns its FID, which is set on the feature.
        /// </summary>
        public void InsertFeature(ref Feature feature)
        {
            StringBuilder sbColumns = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            using (MySqlCommand oCommand = new MySqlCommand())
            {
                if (feature.Geometry != null)
                {
                    AddValue(oCommand, sbColumns, sbValues, "GEOM", feature.Geometry);
                }
                foreach (KeyValuePair<string, FeatureAttribute> oAttribute in feature.Attributes)
                {
                    AddValue(oCommand, sbColumns, sbValues, oAttribute.Key, oAttribute.Value.Value);
                }
                oCommand.Connection = m_connection.MySqlConnection;
                oCommand.CommandText = "INSERT INTO " + m_name + " (" + sbColumns + ") VALUES (" + sbValues + ")";
                oCommand.ExecuteNonQuery();
                feature.FID = oCommand.LastInsertedId;
            }
        }

        private static void AddValue(MySqlCommand oCommand, StringBuilder sbColumns, StringBuilder sbValues, string column, object value)
        {
            string parameter = "@p" + oCommand.Parameters.Count.ToString(CultureInfo.InvariantCulture);
            if (oCommand.Parameters.Count > 0)
            {
                sbColumns.Append(", ");
                sbValues.Append(", ");
            }
            sbColumns.Append(column);
            sbValues.Append(parameter);
            oCommand.Parameters.AddWithValue(parameter, value == null ? DBNull.Value : value);
        }

        private static Feature NewFeature(MySqlDataReader oReader)
        {
            Feature oFeature = new Feature();
            for (int i = 0; i < oReader.FieldCount; i++)
            {
                string column = oReader.GetName(i);
                if (column != "FID" && column != "GEOM")
                {
                    oFeature.Attributes.Add(column, new FeatureAttribute());
                }
            }
            return oFeature;
        }
    }

    public class FeatureList : List<Feature>
    {
    }

    public class Feature
    {
        private readonly Dictionary<string, FeatureAttribute> m_attributes = new Dictionary<string, FeatureAttribute>(StringComparer.OrdinalIgnoreCase);

        public long FID { get; set; }

        /// <summary>
        /// The GEOM column, as the database gives it.
        /// </summary>
        public object Geometry { get; set; }

        public Dictionary<string, FeatureAttribute> Attributes
        {
            get { return m_attributes; }
        }
    }

    public class FeatureAttribute
    {
        /// <summary>
        /// The column's value; SQL NULL reads as null.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The value as text; "" for null.
        /// </summary>
        public string ValueString
        {
            get { return Convert.ToString(Value, CultureInfo.InvariantCulture); }
        }
    }
}
