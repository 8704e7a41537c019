using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DormeVex.Data;
using DormeVex.Forms;
using Xunit;

namespace DormeVex.Tests
{
    // The offline jobs of the main window: start, File menu, editing, history, language.
    [Collection("App")]
    public class StartupTests : IDisposable
    {
        private readonly AppFixture app;
        public StartupTests(AppFixture app)
        {
            this.app = app;
            Dispose();
        }

        // Each test starts from, and leaves, a new dataset of the first version.
        public void Dispose()
        {
            app.UiAnswering(() => { Data.storeNecessary = false; Data.ProjectSettings.projectSelection = 0; Form.MI_New_Click(null, null); });
        }

        private ZENMEZOAppl Form { get { return app.Form; } }
        private CData Data { get { return app.Data; } }

        private string Value(string name) { return Data.AktPrjItems.First(p => p.Name == name).Value; }

        private string ListValue(string name)
        {
            return Form.LVParameter.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == name).SubItems[2].Text;
        }

        // Double-clicks a row of the parameter list, as the user does, and answers the editor.
        private void Edit(string name, Action<Form> answer)
        {
            app.UiAnswering(() =>
            {
                Form.LVParameter.SelectedItems.Clear();
                Form.LVParameter.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == name).Selected = true;
                AppFixture.Call(Form, "lVParameter_DoubleClick", Form.LVParameter, EventArgs.Empty);
            }, answer);
        }

        private static Action<Form> TypeValue(string text)
        {
            return f => { ((TextBox)AppFixture.Field(f, "tBValue")).Text = text; ((Button)AppFixture.Field(f, "btnOk")).PerformClick(); };
        }

        private static Action<Form> ChooseItem(int index)
        {
            return f => { ((ComboBox)AppFixture.Field(f, "cBValue")).SelectedIndex = index; ((Button)AppFixture.Field(f, "btnOk")).PerformClick(); };
        }

        private Action<Form> ChooseFile(string dialogField, string path)
        {
            FileDialog dialog = (FileDialog)AppFixture.Field(Form, dialogField);
            return f =>
            {
                ((ComboBox)AppFixture.Field(dialog, "fileNameComboBox")).Text = path;
                ((Button)AppFixture.Field(dialog, "openSaveButton")).PerformClick();
            };
        }

        private static string TempFile(string name) { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name); }

        [Fact]
        public void StartShowsTheShippedDeviceWithTreeAndList()
        {
            app.Ui(() =>
            {
                Assert.Equal("DMA-3", Form.cBFilter.Text);
                Assert.False(string.IsNullOrEmpty(Form.cBVersion.Text));
                Assert.True(Form.treeView.Nodes[0].Nodes.Count >= 5);
                Assert.True(Form.LVParameter.Items.Count > 10);
                Assert.Equal("File", Form.MenuBar.Items[0].Text);
            });
        }

        [Fact]
        public void EditingValueOnOffEnumAndGroupChangesTheDataset()
        {
            Edit("C1.01", TypeValue("7.250"));
            Edit("R1.02", ChooseItem(1));
            Edit("R1.03", ChooseItem(2));
            Edit("G0.01", f =>
            {
                AppFixture.Call(f, "CellOf", 0).GetType().GetProperty("Value").SetValue(AppFixture.Call(f, "CellOf", 0), "150");
                ((Button)AppFixture.Field(f, "btnOk")).PerformClick();
            });
            app.Ui(() =>
            {
                Assert.Equal("7.250", Value("C1.01"));
                Assert.Equal("7.250", ListValue("C1.01"));
                Assert.Equal("1", Value("R1.02"));
                Assert.Equal("2", Value("R1.03"));
                Assert.Equal("150", Value("G1.01"));
                Assert.True(Data.storeNecessary);
            });
        }

        [Fact]
        public void UndoRedoAndHistoryWalkTheEdits()
        {
            Edit("C1.02", TypeValue("300"));
            Edit("C1.02", TypeValue("400"));
            app.Ui(() =>
            {
                AppFixture.Call(Form, "HistoryUndo");
                Assert.Equal("300", Value("C1.02"));
                AppFixture.Call(Form, "HistoryUndo");
                Assert.Equal("100", Value("C1.02"));
                AppFixture.Call(Form, "HistoryRedo");
                Assert.Equal("300", Value("C1.02"));
                Assert.Equal("300", ListValue("C1.02"));
            });
            app.UiAnswering(() => AppFixture.Call(Form, "ShowHistory"),
                f => ((Button)AppFixture.Field(f, "btnClose")).PerformClick());
        }

        [Fact]
        public void NewAsksAndResetsToTheDefinition()
        {
            Edit("C1.02", TypeValue("250"));
            app.UiAnswering(() => Form.MI_New_Click(null, null), AppFixture.Press(DialogResult.No));
            app.Ui(() => Assert.Equal("250", Value("C1.02")));
            app.UiAnswering(() => Form.MI_New_Click(null, null), AppFixture.Press(DialogResult.Yes));
            app.Ui(() => { Assert.Equal("100", Value("C1.02")); Assert.Equal("-", Data.FileName); });
        }

        [Fact]
        public void SaveAsSaveAndOpenRoundTripTheValues()
        {
            string file = TempFile(".dat");
            Edit("C1.02", TypeValue("321"));
            app.UiAnswering(() => Form.MI_Save_Click(null, null), ChooseFile("saveFileDialog", file));
            Assert.True(File.Exists(file));
            app.Ui(() => Assert.Equal(file, Data.FileName));
            Edit("C1.02", TypeValue("654"));
            app.UiAnswering(() => Form.MI_Save_Click(null, null), AppFixture.Press(DialogResult.Yes));
            Edit("C1.02", TypeValue("999"));
            app.UiAnswering(() => Form.MI_Open_Click(null, null), ChooseFile("openFileDialog", file));
            app.Ui(() => { Assert.Equal("654", Value("C1.02")); Assert.Equal(file, Data.FileName); });
        }

        [Fact]
        public void QuitAsksWhenUnsavedAndNoKeepsTheWindow()
        {
            Edit("C1.02", TypeValue("222"));
            app.UiAnswering(() => Form.Close(), AppFixture.Press(DialogResult.No));
            app.Ui(() => Assert.True(Form.Visible));
        }

        [Fact]
        public void LanguageSwitchTranslatesTheMenus()
        {
            app.Ui(() =>
            {
                ToolStripItemCollection langs = Form.cMLanguage.Items;
                AppFixture.Call(Form, "MI_LANGUAGE_Click", langs[1], EventArgs.Empty);
                Assert.Equal("Datei", Form.MenuBar.Items[0].Text);
                AppFixture.Call(Form, "MI_LANGUAGE_Click", langs[2], EventArgs.Empty);
                Assert.Equal("Fichier", Form.MenuBar.Items[0].Text);
                AppFixture.Call(Form, "MI_LANGUAGE_Click", langs[0], EventArgs.Empty);
                Assert.Equal("File", Form.MenuBar.Items[0].Text);
            });
        }

        [Fact]
        public void ProjectFileOnTheCommandLineIsOpened()
        {
            string file = TempFile(".dat");
            Edit("C1.02", TypeValue("777"));
            app.Ui(() => Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig));
            app.Ui(() =>
            {
                using (ZENMEZOAppl second = new ZENMEZOAppl(file))
                {
                    CData data = (CData)AppFixture.Field(second, "cData");
                    Assert.Equal(file, data.FileName);
                    Assert.Equal("777", data.AktPrjItems.First(p => p.Name == "C1.02" && p.IsVisible()).Value);
                }
            });
        }
    
        [Fact]
        public void UpdateParameterFileMapsTheOldVersionOntoTheNew()
        {
            string file = TempFile(".dat");
            app.Ui(() => Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig));
            app.UiAnswering(() => AppFixture.Call(Form, "MI_UPDATE_PARAMETERFILE_DATA_Click", null, EventArgs.Empty),
                ChooseFile("openFileDialog", file), AppFixture.Press(DialogResult.OK));
            app.Ui(() =>
            {
                Assert.Equal("11,00a", Data.AktKonfig.Entrys[0].Version);
                Assert.Equal("200", Value("C1.02"));
                Assert.Equal("15.0", Value("C1.03"));
                Assert.True(File.Exists(Data.FileName) && Data.FileName != file);
            });
        }

        [Fact]
        public void ImportDataTakesAProjectIntoTheChosenVersion()
        {
            string file = TempFile(".dat");
            Edit("C1.02", TypeValue("432"));
            app.Ui(() => { Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig); Data.storeNecessary = false; });
            File.Delete(Path.Combine(Environment.CurrentDirectory, "Import.dat"));
            app.UiAnswering(() => AppFixture.Call(Form, "MI_IMPORT_DATA_Click", null, EventArgs.Empty),
                f => { ((ComboBox)AppFixture.Field(f, "cBVersion")).SelectedIndex = 1; ((Button)AppFixture.Field(f, "btnOk")).PerformClick(); },
                ChooseFile("openFileDialog", file));
            app.Ui(() =>
            {
                Assert.Equal("11,00a", Form.cBVersion.Text);
                Assert.Equal("432", Value("C1.02"));
                Assert.True(File.Exists(Path.Combine(Environment.CurrentDirectory, "Import.dat")));
            });
        }

        [Fact]
        public void LegacySwitchShowsTheHiddenVersion()
        {
            app.Ui(() =>
            {
                Assert.True(Form.TB_LEGACY.Visible);
                Assert.DoesNotContain("12,00a", Form.cBVersion.Items.Cast<object>().Select(o => o.ToString()));
                Form.CB_LEGACY.Checked = true;
                Assert.Contains("12,00a", Form.cBVersion.Items.Cast<object>().Select(o => o.ToString()));
                Form.CB_LEGACY.Checked = false;
                Assert.DoesNotContain("12,00a", Form.cBVersion.Items.Cast<object>().Select(o => o.ToString()));
            });
        }

        [Fact]
        public void ShowHintOpensTheHintFileOfTheParameter()
        {
            app.Ui(() =>
            {
                Form.LVParameter.SelectedItems.Clear();
                Form.LVParameter.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "C1.01").Selected = true;
                AppFixture.Call(Form, "CMI_ShowHint_Click", null, EventArgs.Empty);
                RTFViewer viewer = Application.OpenForms.OfType<RTFViewer>().Single();
                Assert.Contains("command value", ((RichTextBox)AppFixture.Field(viewer, "rTfHint")).Text);
                viewer.Close();
            });
        }
}
}
