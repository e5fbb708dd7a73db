/*
 * Tests the plug-in's start: the stub refuses the licence, and the toolbar gets Delete then Add,
 * with their tool tips, only while the document's data model code is CHost's 2.5.2 value.
 */
using Topobase.Forms;
using Xunit;

namespace Evneno.CountryKit.Water.Tests
{
    public class CPlugInTests : CHost
    {
        [Fact]
        public void LicenseIsRefused()
        {
            Assert.False(new DocumentPlugIn().LicenseAvailable());
        }

        [Fact]
        public void ButtonsOnlyOnDataModel252()
        {
            ToolBar oToolBar = InitToolBars();
            Assert.Equal(2, oToolBar.Buttons.Count);
            Assert.Equal("Delete", oToolBar.Buttons[0].Image);
            Assert.Equal(CMessage.Get("CLEAN_HYDRAULIC"), oToolBar.Buttons[0].ToolTip);
            Assert.Equal("Add", oToolBar.Buttons[1].Image);
            Assert.Equal(CMessage.Get("POPULATE_HYDRAULIC"), oToolBar.Buttons[1].ToolTip);

            Execute("UPDATE TB_DM SET CODE = '2.5.1'");
            // After the code becomes 2.5.1, no button is added.
            Assert.Empty(InitToolBars().Buttons);
        }
    }
}
