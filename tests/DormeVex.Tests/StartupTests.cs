/*
 * Drives the main window without a device. Each test starts from a new dataset, works the menus
 * and editors through the fixture, and answers dialogs with the actions given to UiAnswering and
 * EditRow. It checks values both in the dataset (Value) and in the parameter list (ListValue). The
 * small helpers build those answers: type or choose a value and press OK, or fill a file dialog's
 * private name box and press its open/save button. Files get unique temp names. The test that
 * touches the configuration restores its files and settings, and the command-line test disposes
 * the second instance it builds.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DormeVex.Data;
using DormeVex.Forms;
using Xunit;
using static DormeVex.Tests.AppFixture;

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
            // Calling Dispose from the constructor gives a new dataset before the test as well as
            // after it.
            Dispose();
        }

        // Each test starts from, and leaves, a new dataset of the first version.
        public void Dispose() { app.NewDataset(); }

        private ZENMEZOAppl Form { get { return app.Form; } }
        private CData Data { get { return app.Data; } }

        /// <summary>
        /// Looks the value up in the dataset. First throws if no item has that name.
        /// </summary>
        private string Value(string name) { return Data.AktPrjItems.First(p => p.Name == name).Value; }

        private string ListValue(string name)
        {
            // Gives the value as the parameter list shows it: sub-item 1 holds the name, sub-item
            // 2 the value.
            return Form.LVParameter.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == name).SubItems[2].Text;
        }

        private static Action<Form> TypeValue(string text)
        {
            // Answer for a value editor: type into its text box, then press OK.
            return f => { Field<TextBox>(f, "tBValue").Text = text; Field<Button>(f, "btnOk").PerformClick(); };
        }

        private static Action<Form> ChooseItem(int index)
        {
            // Answer for a list editor: select by index, then press OK.
            return f => { Field<ComboBox>(f, "cBValue").SelectedIndex = index; Field<Button>(f, "btnOk").PerformClick(); };
        }

        private Action<Form> ChooseFile(string dialogField, string path)
        {
            // The file dialog is taken from the main form when the answer is built. Its private
            // name combo box and button are used when the answer runs.
            FileDialog dialog = Field<FileDialog>(Form, dialogField);
            return f =>
            {
                Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                Field<Button>(dialog, "openSaveButton").PerformClick();
            };
        }

        /// <summary>
        /// A GUID prefix in N format, 32 hex digits with no dashes, keeps names from repeating
        /// between runs.
        /// </summary>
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
                // English menus at start; the language test switches back to English when it ends.
                Assert.Equal("File", Form.MenuBar.Items[0].Text);
            });
        }

        // A first start writes the missing Application.config, and the next start takes its settings.
        [Fact]
        public void StartWithoutConfigWritesOneThatTheNextStartReads()
        {
            // Both config files are kept as text, or null if missing, so finally can restore or
            // delete each one.
            string[] files = { Data.GetExecPath() + "Application.config", Data.GetExecPath() + "Port.config" };
            string[] kept = files.Select(f => File.Exists(f) ? File.ReadAllText(f) : null).ToArray();
            string port = Data.ComPort;
            uint timeOut = Data.HCSCOM.UiTimeOut;
            try
            {
                // Only Application.config is removed. The first ReadConfig below then has none to
                // read while the timeout is 321.
                File.Delete(files[0]);
                app.Ui(() =>
                {
                    Data.HCSCOM.UiTimeOut = 321;
                    new ApplConfig(Data).ReadConfig();
                    // Zeroed, so the second read can only give 321 back from the written file.
                    Data.HCSCOM.UiTimeOut = 0;
                    new ApplConfig(Data).ReadConfig();
                    Assert.Equal(321u, Data.HCSCOM.UiTimeOut);
                });
            }
            finally
            {
                // Files that did not exist before are deleted, and the others get their old text
                // back.
                for (int i = 0; i < files.Length; i++)
                    if (kept[i] == null) File.Delete(files[i]); else File.WriteAllText(files[i], kept[i]);
                // Rereads the restored config, then puts back the port and timeout held in memory.
                app.Ui(() => { Data.applConfig.ReadConfig(); Data.ComPort = port; Data.HCSCOM.UiTimeOut = timeOut; });
            }
        }

        [Fact]
        public void EditingValueOnOffEnumAndGroupChangesTheDataset()
        {
            app.EditRow("C1.01", TypeValue("7.250"));
            app.EditRow("R1.02", ChooseItem(1));
            app.EditRow("R1.03", ChooseItem(2));
            app.EditRow("G0.01", f =>
            {
                // The group editor's first cell gets 150 through its Value property, reached by
                // reflection.
                Call(f, "CellOf", 0).GetType().GetProperty("Value").SetValue(Call(f, "CellOf", 0), "150");
                Field<Button>(f, "btnOk").PerformClick();
            });
            app.Ui(() =>
            {
                Assert.Equal("7.250", Value("C1.01"));
                Assert.Equal("7.250", ListValue("C1.01"));
                Assert.Equal("1", Value("R1.02"));
                Assert.Equal("2", Value("R1.03"));
                // The value set through row G0.01 is checked on parameter G1.01.
                Assert.Equal("150", Value("G1.01"));
                // Edits mark the dataset as needing to be saved.
                Assert.True(Data.storeNecessary);
            });
        }

        [Fact]
        public void UndoRedoAndHistoryWalkTheEdits()
        {
            app.EditRow("C1.02", TypeValue("300"));
            app.EditRow("C1.02", TypeValue("400"));
            app.Ui(() =>
            {
                // The second undo goes back past both edits to the starting 100, and redo brings
                // 300 back to both the dataset and the list.
                Call(Form, "HistoryUndo");
                Assert.Equal("300", Value("C1.02"));
                Call(Form, "HistoryUndo");
                Assert.Equal("100", Value("C1.02"));
                Call(Form, "HistoryRedo");
                Assert.Equal("300", Value("C1.02"));
                Assert.Equal("300", ListValue("C1.02"));
            });
            // the history window goes back to the state before the first edit
            app.UiAnswering(() => Call(Form, "ShowHistory"), f =>
            {
                ListView steps = Field<ListView>(f, "lv");
                // Cleared first, so step 0 is the only step Jump uses.
                steps.SelectedItems.Clear();
                steps.Items[0].Selected = true;
                Field<Button>(f, "btnJump").PerformClick();
                Field<Button>(f, "btnClose").PerformClick();
            });
            app.Ui(() => { Assert.Equal("100", Value("C1.02")); Assert.Equal("100", ListValue("C1.02")); });
        }

        [Fact]
        public void ReturnInTheValueBoxEndsTheEditorAndAnOutOfRangeValueIsRefused()
        {
            // typed, then Return (with Shift: also sent), as the value box's key handlers get it
            Func<string, Keys, Action<Form>> typeReturn = (text, keys) => f =>
            {
                TextBox box = Field<TextBox>(f, "tBValue");
                box.Text = text;
                // KeyUp with a digit key comes first, then KeyDown with the given keys, in the
                // order the box gets them.
                Call(f, "tBValue_KeyUp", box, new KeyEventArgs(Keys.D0));
                Call(f, "tBValue_KeyDown", box, new KeyEventArgs(keys));
            };
            app.EditRow("C1.01", typeReturn("7.500", Keys.Return));
            app.Ui(() => { Assert.Equal("7.500", Value("C1.01")); Assert.True(Form.Enabled); });
            // C1.01 ranges 0..10: Return and Shift+Return leave 12.000 in the editor, which Cancel then ends
            app.EditRow("C1.01", f =>
            {
                typeReturn("12.000", Keys.Return)(f);
                typeReturn("12.000", Keys.Return | Keys.Shift)(f);
                // The editor is still open after both refused returns.
                Assert.True(f.Visible);
                Field<Button>(f, "btnCancel").PerformClick();
            });
            // Cancel kept the earlier 7.500, and the main window is usable again.
            app.Ui(() => { Assert.Equal("7.500", ListValue("C1.01")); Assert.True(Form.Enabled); });
        }

        [Fact]
        public void NewAsksAndResetsToTheDefinition()
        {
            app.EditRow("C1.02", TypeValue("250"));
            // No keeps the edited dataset.
            app.UiAnswering(() => Form.MI_New_Click(null, null), Press(DialogResult.No));
            app.Ui(() => Assert.Equal("250", Value("C1.02")));
            app.UiAnswering(() => Form.MI_New_Click(null, null), Press(DialogResult.Yes));
            // After Yes, C1.02 is back at its definition value of 100 and the file name is "-".
            app.Ui(() => { Assert.Equal("100", Value("C1.02")); Assert.Equal("-", Data.FileName); });
        }

        [Fact]
        public void SaveAsSaveAndOpenRoundTripTheValues()
        {
            string file = TempFile(".dat");
            app.EditRow("C1.02", TypeValue("321"));
            // Save As with the temp path also makes it the dataset's file name.
            app.UiAnswering(() => Call(Form, "MI_SAVE_AS_Click", null, EventArgs.Empty), ChooseFile("saveFileDialog", file));
            Assert.True(File.Exists(file));
            app.Ui(() => Assert.Equal(file, Data.FileName));
            app.EditRow("C1.02", TypeValue("654"));
            // Save on a named dataset asks first, and Yes writes 654.
            app.UiAnswering(() => Form.MI_Save_Click(null, null), Press(DialogResult.Yes));
            app.EditRow("C1.02", TypeValue("987"));
            // No leaves the file at 654 and the dataset still unsaved.
            app.UiAnswering(() => Form.MI_Save_Click(null, null), Press(DialogResult.No));
            app.Ui(() => Assert.True(Data.storeNecessary));
            app.EditRow("C1.02", TypeValue("999"));
            // Open reads the file back: 654, not the unsaved 999.
            app.UiAnswering(() => Form.MI_Open_Click(null, null), ChooseFile("openFileDialog", file));
            app.Ui(() => { Assert.Equal("654", Value("C1.02")); Assert.Equal(file, Data.FileName); });
        }

        [Fact]
        public void OpenReportsABlankLineAndLoadsTheRestOfTheFile()
        {
            string file = TempFile(".dat");
            app.EditRow("C1.02", TypeValue("432"));
            app.Ui(() => Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig));
            var lines = File.ReadAllLines(file).ToList();
            // A line of spaces is inserted two lines after the first line starting with "CID ;".
            lines.Insert(lines.FindIndex(l => l.StartsWith("CID ;")) + 2, "  ");
            File.WriteAllLines(file, lines);
            app.NewDataset();
            // The OK answers the report of the blank line. The values after it still load.
            app.UiAnswering(() => Form.MI_Open_Click(null, null), ChooseFile("openFileDialog", file), Press(DialogResult.OK));
            app.Ui(() => { Assert.Equal("432", Value("C1.02")); Assert.Equal(file, Data.FileName); });
        }

        [Fact]
        public void QuitAsksWhenUnsavedAndNoKeepsTheWindow()
        {
            app.EditRow("C1.02", TypeValue("222"));
            // No to the question about unsaved data keeps the window open.
            app.UiAnswering(() => Form.Close(), Press(DialogResult.No));
            app.Ui(() => Assert.True(Form.Visible));
        }

        [Fact]
        public void LanguageSwitchTranslatesTheMenus()
        {
            app.Ui(() =>
            {
                ToolStripItemCollection langs = Form.cMLanguage.Items;
                // Items 1 and 2 switch to German and French menus, and item 0 leaves the next test
                // in English.
                Call(Form, "MI_LANGUAGE_Click", langs[1], EventArgs.Empty);
                Assert.Equal("Datei", Form.MenuBar.Items[0].Text);
                Call(Form, "MI_LANGUAGE_Click", langs[2], EventArgs.Empty);
                Assert.Equal("Fichier", Form.MenuBar.Items[0].Text);
                Call(Form, "MI_LANGUAGE_Click", langs[0], EventArgs.Empty);
                Assert.Equal("File", Form.MenuBar.Items[0].Text);
            });
        }

        [Fact]
        public void ProjectFileOnTheCommandLineIsOpened()
        {
            string file = TempFile(".dat");
            app.EditRow("C1.02", TypeValue("777"));
            app.Ui(() => Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig));
            app.Ui(() =>
            {
                // A second application is given the file path, as from the command line, and is
                // disposed at the end of the block.
                using (ZENMEZOAppl second = new ZENMEZOAppl(file))
                {
                    CData data = Field<CData>(second, "cData");
                    Assert.Equal(file, data.FileName);
                    // Filtered by IsVisible as well as by name.
                    Assert.Equal("777", data.AktPrjItems.First(p => p.Name == "C1.02" && p.IsVisible()).Value);
                }
            });
        }
    
        [Fact]
        public void UpdateParameterFileMapsTheOldVersionOntoTheNew()
        {
            string file = TempFile(".dat");
            app.Ui(() => Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig));
            // The file comes from the new default dataset and is then mapped through the update
            // dialog. OK answers its closing message.
            app.UiAnswering(() => Call(Form, "MI_UPDATE_PARAMETERFILE_DATA_Click", null, EventArgs.Empty),
                ChooseFile("openFileDialog", file), Press(DialogResult.OK));
            app.Ui(() =>
            {
                Assert.Equal("11,00a", Data.AktKonfig.Entrys[0].Version);
                Assert.Equal("200", Value("C1.02"));
                Assert.Equal("15.0", Value("C1.03"));
                // The result is held under a file that exists and differs from the one that was
                // read.
                Assert.True(File.Exists(Data.FileName) && Data.FileName != file);
            });
        }

        [Fact]
        public void ImportDataTakesAProjectIntoTheChosenVersion()
        {
            string file = TempFile(".dat");
            app.EditRow("C1.02", TypeValue("432"));
            app.Ui(() => { Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig); Data.storeNecessary = false; });
            // Removed first, so the check below sees the Import.dat that the import writes in the
            // working directory.
            File.Delete(Path.Combine(Environment.CurrentDirectory, "Import.dat"));
            // The version dialog is answered first with index 1, then the file dialog.
            app.UiAnswering(() => Call(Form, "MI_IMPORT_DATA_Click", null, EventArgs.Empty),
                f => { Field<ComboBox>(f, "cBVersion").SelectedIndex = 1; Field<Button>(f, "btnOk").PerformClick(); },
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
                // Checking CB_LEGACY adds version 12,00a to the list, and unchecking removes it
                // again.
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
                // Selection is cleared first, so C1.01 is the only selected row the hint is shown
                // for.
                Form.LVParameter.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "C1.01").Selected = true;
                Call(Form, "CMI_ShowHint_Click", null, EventArgs.Empty);
                // Single fails if no viewer, or more than one, is open.
                RTFViewer viewer = Application.OpenForms.OfType<RTFViewer>().Single();
                Assert.Contains("command value", Field<RichTextBox>(viewer, "rTfHint").Text);
                viewer.Close();
            });
        }
}
}
