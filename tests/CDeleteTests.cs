/*
 * Tests that the Delete button changes nothing when answered No and, when answered Yes, removes
 * every knot and section and clears each link to them.
 */
using System.Windows.Forms;
using Xunit;

namespace Evneno.CountryKit.Water.Tests
{
    public class CDeleteTests : CHost
    {
        [Fact]
        public void DeleteRemovesNetworkOnYesOnly()
        {
            Execute("INSERT INTO WA_HYDRAULIC_KNOT (FID, NAME_NUMBER) VALUES (1, 1), (2, 2); " +
                "INSERT INTO WA_HYDRAULIC_SECTION (FID, NAME_NUMBER, FROM_HYDRAULIC_KNOT, TO_HYDRAULIC_KNOT) VALUES (1, 201, 1, 2); " +
                "INSERT INTO WA_PIPE (FID, FID_HYDRAULIC_SECTION) VALUES (201, 1)");
            for (int i = 0; i < POINT_CLASSES.Length; i++)
            {
                // i % 2 links the nine point classes, FIDs 101 to 109, alternately to knot 1 and
                // knot 2.
                Execute("INSERT INTO " + POINT_CLASSES[i] + " (FID, FID_HYDRAULIC_KNOT) VALUES (" + (101 + i) + ", " + (1 + i % 2) + ")");
            }
            string network = Network();

            Assert.Null(Click("Delete", DialogResult.No));
            Assert.Equal(network, Network());

            CFrmProgress frmProgress = Click("Delete", DialogResult.Yes);
            // Only the pipe and point rows remain, each with '-' as its link.
            Assert.Equal("A:101:- A:102:- A:103:- A:104:- A:105:- A:106:- A:107:- A:108:- A:109:- P:201:-", Network());
            Assert.Equal(CMessage.Get("OPERATION_TERMINATED_WITH_SUCCESS"), frmProgress.lbState.Text);
        }
    }
}
