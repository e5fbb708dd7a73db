/*
 * Tests the Add button against the database that CHost empties before each test. The constructor
 * seeds three junctions and two pipes with their lines and connections, and each test clicks Add,
 * answering Yes. The resulting knots, point-to-knot links and sections are then read back as text
 * through Rows and compared with fixed strings.
 */
using System.Windows.Forms;
using Xunit;

namespace Evneno.CountryKit.Water.Tests
{
    public class CAddTests : CHost
    {
        private const string KNOTS = "SELECT NAME_NUMBER, ID_KNOT_TYPE, CAST(DATE_MODIFICATION AS CHAR), ST_AsText(GEOM) FROM WA_HYDRAULIC_KNOT ORDER BY NAME_NUMBER";
        private const string LINKS = "SELECT a.FID, k.NAME_NUMBER FROM (SELECT FID, FID_HYDRAULIC_KNOT FROM WA_VALVE UNION ALL SELECT FID, FID_HYDRAULIC_KNOT FROM WA_HYDRANT " +
            "UNION ALL SELECT FID, FID_HYDRAULIC_KNOT FROM WA_FITTING) a LEFT JOIN WA_HYDRAULIC_KNOT k ON k.FID = a.FID_HYDRAULIC_KNOT ORDER BY a.FID";
        /// <summary>
        /// Section rows show name, length, diameter and date, then the names of their from and to
        /// knots and the FID of the pipe that points back at them.
        /// </summary>
        private const string SECTIONS = "SELECT s.NAME_NUMBER, s.REFERENCE_LENGTH, s.REFERENCE_DIAMETER, CAST(s.DATE_MODIFICATION AS CHAR), f.NAME_NUMBER, t.NAME_NUMBER, p.FID " +
            "FROM WA_HYDRAULIC_SECTION s LEFT JOIN WA_HYDRAULIC_KNOT f ON f.FID = s.FROM_HYDRAULIC_KNOT LEFT JOIN WA_HYDRAULIC_KNOT t ON t.FID = s.TO_HYDRAULIC_KNOT " +
            "LEFT JOIN WA_PIPE p ON p.FID_HYDRAULIC_SECTION = s.FID ORDER BY s.NAME_NUMBER";
        /// <summary>
        /// Raw knot FIDs of each section, which Network does not show, so a rerun that re-points
        /// sections is caught too.
        /// </summary>
        private const string SECTION_KNOTS = "SELECT FID, FROM_HYDRAULIC_KNOT, TO_HYDRAULIC_KNOT FROM WA_HYDRAULIC_SECTION ORDER BY FID";

        /// <summary>
        /// In the expected result, section 201 has length 20 = 12.5 + 7.5 from its two lines and
        /// diameter 150, while section 202 has length 30, diameter 0 from NULL and the same knot at
        /// both ends.
        /// </summary>
        public CAddTests()
        {
            // Three junctions in three point classes, and two pipes: the first with two lines, a
            // diameter and FLOW 1 and 2 connections, the second with one line, no diameter and
            // connections without FLOW.
            Execute("INSERT INTO WA_VALVE VALUES (101, NULL, '2012-03-15'); INSERT INTO WA_HYDRANT VALUES (102, NULL, NULL); " +
                "INSERT INTO WA_FITTING VALUES (103, NULL, '2020-01-02'); " +
                "INSERT INTO WA_POINT VALUES (1, 101, POINT(0, 0)), (2, 102, POINT(10, 0)), (3, 103, POINT(20, 0)); " +
                "INSERT INTO WA_PIPE VALUES (201, NULL, 150, '2019-05-06'), (202, NULL, NULL, NULL); " +
                "INSERT INTO WA_LINE VALUES (11, 201, 12.5), (12, 201, 7.5), (13, 202, 30); " +
                "INSERT INTO WA_CONN VALUES (11, 1, 22, 10, 1), (2, 12, 10, 22, 2), (3, 13, 10, 22, NULL), (13, 2, 22, 10, NULL)");
        }

        [Fact]
        public void AddBuildsNetwork()
        {
            CFrmProgress frmProgress = Click("Add", DialogResult.Yes);

            Assert.Equal("1:1:2012-03-15:POINT(0 0) 2:1:-:POINT(10 0) 3:1:2020-01-02:POINT(20 0)", Rows(KNOTS));
            Assert.Equal("101:1 102:2 103:3", Rows(LINKS));
            Assert.Equal("201:20:150:2019-05-06:1:2:201 202:30:0:-:3:3:202", Rows(SECTIONS));
            Assert.Equal(CMessage.Get("OPERATION_TERMINATED_WITH_SUCCESS"), frmProgress.lbState.Text);
            Assert.Equal(23, frmProgress.pBar.Value);
            // Value equal to Maximum means the run stepped the bar through to its end.
            Assert.Equal(frmProgress.pBar.Maximum, frmProgress.pBar.Value);
        }

        [Fact]
        public void AddAgainKeepsNetwork()
        {
            Click("Add", DialogResult.Yes).Dispose();
            string network = Network() + Rows(SECTION_KNOTS);

            CFrmProgress frmProgress = Click("Add", DialogResult.Yes);
            Assert.Equal(network, Network() + Rows(SECTION_KNOTS));
            Assert.Equal(CMessage.Get("OPERATION_TERMINATED_WITH_SUCCESS"), frmProgress.lbState.Text);
        }

        [Fact]
        public void AddStopsWhenTopologyNotInitialized()
        {
            Execute("UPDATE TB_TOPOLOGY SET INITIALIZED = 0");
            string network = Network();

            // Even with Yes as the answer, no progress window is left open and the network stays
            // as it was.
            Assert.Null(Click("Add", DialogResult.Yes));
            Assert.Equal(network, Network());
        }
    }
}
