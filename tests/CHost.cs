using System;
using System.Text;
using System.Windows.Forms;
using MySqlConnector;
using Topobase.Data;
using Topobase.Data.Doc;
using Topobase.Forms.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evneno.CountryKit.Water.Tests
{
    /// <summary>
    /// Does the host's part for one test, on the test database (TOPOBASE_CONNECTION): empties
    /// the document, marks it as data model 2.5.2 with topology WA initialized, and answers the
    /// message boxes that a click opens.
    /// </summary>
    public class CHost : IDisposable
    {
        public static readonly string[] POINT_CLASSES = { "WA_VALVE", "WA_HYDRANT", "WA_ARMATURE", "WA_HOUSE_CONNECTOR", "WA_FITTING", "WA_SAMPLE", "WA_FACILITY", "WA_RESERVOIR", "WA_SOURCE" };

        private readonly TBConnection m_connection = new TBConnection(Environment.GetEnvironmentVariable("TOPOBASE_CONNECTION"));
        private readonly MySqlConnection m_db = new MySqlConnection(Environment.GetEnvironmentVariable("TOPOBASE_CONNECTION"));
        private DialogResult m_answer;

        public CHost()
        {
            m_db.Open();
            StringBuilder sb = new StringBuilder();
            foreach (string table in POINT_CLASSES)
            {
                sb.Append("DELETE FROM " + table + "; ");
            }
            sb.Append("DELETE FROM WA_PIPE; DELETE FROM WA_POINT; DELETE FROM WA_LINE; DELETE FROM WA_CONN; ");
            sb.Append("DELETE FROM WA_HYDRAULIC_KNOT; DELETE FROM WA_HYDRAULIC_SECTION; DELETE FROM TB_DM; DELETE FROM TB_TOPOLOGY; ");
            sb.Append("INSERT INTO TB_DM VALUES (' 2.5.2 '); INSERT INTO TB_TOPOLOGY VALUES ('WA', 1); ");
            Execute(sb.ToString());
        }

        public void Execute(string sql)
        {
            using (MySqlCommand oCommand = new MySqlCommand(sql, m_db))
            {
                oCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of the query as text: columns joined by ':', rows by ' ', null as '-'.
        /// </summary>
        public string Rows(string sql)
        {
            StringBuilder sb = new StringBuilder();
            using (MySqlCommand oCommand = new MySqlCommand(sql, m_db))
            using (MySqlDataReader oReader = oCommand.ExecuteReader())
            {
                while (oReader.Read())
                {
                    for (int i = 0; i < oReader.FieldCount; i++)
                    {
                        sb.Append(i == 0 ? (sb.Length == 0 ? "" : " ") : ":");
                        sb.Append(oReader.IsDBNull(i) ? "-" : Convert.ToString(oReader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Knots, sections and every link column.
        /// </summary>
        public string Network()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT 'K', FID, NAME_NUMBER FROM WA_HYDRAULIC_KNOT UNION ALL SELECT 'S', FID, NAME_NUMBER FROM WA_HYDRAULIC_SECTION ");
            sb.Append("UNION ALL SELECT 'P', FID, FID_HYDRAULIC_SECTION FROM WA_PIPE ");
            foreach (string table in POINT_CLASSES)
            {
                sb.Append("UNION ALL SELECT 'A', FID, FID_HYDRAULIC_KNOT FROM " + table + " ");
            }
            return Rows(sb.ToString() + "ORDER BY 1, 2");
        }

        /// <summary>
        /// Hands the plug-in the document and the toolbar, as the host does once the licence is
        /// granted.
        /// </summary>
        public Topobase.Forms.ToolBar InitToolBars()
        {
            DocumentPlugIn oPlugIn = new DocumentPlugIn();
            oPlugIn.Document = new Document(m_connection);
            ToolBarsEventArgs e = new ToolBarsEventArgs();
            e.ToolBars.Add(new Topobase.Forms.ToolBar("Other"));
            e.ToolBars.Add(new Topobase.Forms.ToolBar("Evneno CountryKit - Water"));
            oPlugIn.OnInitToolBars(this, e);
            return e.ToolBars.Item("Evneno CountryKit - Water");
        }

        /// <summary>
        /// Clicks the toolbar button, gives every message box the answer, and returns the
        /// progress window that the click left open, or null.
        /// </summary>
        public CFrmProgress Click(string image, DialogResult answer)
        {
            m_answer = answer;
            Timer oTimer = new Timer();
            oTimer.Interval = 100;
            oTimer.Tick += new EventHandler(Answer);
            oTimer.Start();
            foreach (Topobase.Forms.ToolBarButton oButton in InitToolBars().Buttons)
            {
                if (oButton.Image == image)
                {
                    oButton.PerformClick();
                }
            }
            oTimer.Dispose();
            foreach (Form frm in OpenForms())
            {
                if (frm is CFrmProgress)
                {
                    return (CFrmProgress)frm;
                }
            }
            return null;
        }

        /// <summary>
        /// A copy of Application.OpenForms, which changes as forms close.
        /// </summary>
        private static Form[] OpenForms()
        {
            Form[] aForm = new Form[Application.OpenForms.Count];
            ((System.Collections.ICollection)Application.OpenForms).CopyTo(aForm, 0);
            return aForm;
        }

        private void Answer(object sender, EventArgs e)
        {
            foreach (Form frm in OpenForms())
            {
                if (frm.Modal)
                {
                    frm.DialogResult = m_answer;
                }
            }
        }

        public void Dispose()
        {
            foreach (Form frm in OpenForms())
            {
                frm.Dispose();
            }
            m_db.Dispose();
            m_connection.Dispose();
        }
    }
}
