using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DormeVex.Data;
using Xunit;

namespace DormeVex.Tests
{
    [Collection("App")]
    public class StartupTests
    {
        private readonly AppFixture app;
        public StartupTests(AppFixture app) { this.app = app; }

        [Fact]
        public void StartShowsTheShippedDeviceWithTreeAndList()
        {
            app.Ui(() =>
            {
                Assert.Equal("DMA-3", app.Form.cBFilter.Text);
                Assert.Equal("10,00a", app.Form.cBVersion.Text);
                Assert.True(app.Form.treeView.Nodes[0].Nodes.Count >= 5);
                Assert.True(app.Form.LVParameter.Items.Count > 10);
                Assert.Equal("File", app.Form.MenuBar.Items[0].Text);
            });
        }
    }
}
