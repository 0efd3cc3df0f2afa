/*
 * Drives the responsive layout pane's view model through the host's command routing and property
 * setters. Each test writes a topic and a linked stylesheet into a fresh temp folder, then builds
 * a BoxView over the topic and a BoxViewModel over that view. Selection changes come from XPath
 * lookups, commands go through an update pass and then an invoke pass, and results are read back
 * by reloading the stylesheet from disk and by reading the topic's XML. Dialogs are answered by a
 * subclass that records the message, or by a timer that fills in the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultResponsiveLayoutKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using Xunit;

namespace TELTATRO.CatapultResponsiveLayoutKit.Tests
{
    // Drives the pane's view model the way the host does, over a topic and a stylesheet written here.
    public class BoxViewModelTests : IDisposable
    {
        /// <summary>
        /// Two cells of a 12-column grid: 33.333% is 4 columns and 66.667% is 8, and 8.333% is an
        /// offset of 1. The 10px padding on each side gives a gutter of 20. The first cell's
        /// margin-left: auto is what the tests read as centered.
        /// </summary>
        private const string RowCss = "div.row { mc-grid-row: true; }\n" +
            "div.row > div { padding-left: 10px; padding-right: 10px; }\n" +
            "div.row > div:nth-child(1) { width: 33.333%; margin-left: auto; }\n" +
            "div.row > div:nth-child(2) { width: 66.667%; margin-left: 8.333%; }\n";
        /// <summary>
        /// Cell texts A and B let Cells() report the order as "A,B".
        /// </summary>
        private const string TwoCellRow = "<div class='row'><div><p>A</p></div><div><p>B</p></div></div>";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Kept across calls to Open, so an answer set before one Open still holds after a second
        /// Open in the same test.
        /// </summary>
        private readonly AnsweringUA _ua = new AnsweringUA();
        private BoxView _boxView;
        private BoxViewModel _model;

        /// <summary>
        /// Stands in for a message box: it records the last message and returns whatever answer the
        /// test has set.
        /// </summary>
        private class AnsweringUA : UA
        {
            /// <summary>
            /// Cancel by default, so a question the test did not expect leaves the document as it
            /// was.
            /// </summary>
            public DialogResult Answer = DialogResult.Cancel;
            public string Shown;

            protected override DialogResult Show(string message, MessageBoxButtons buttons)
            {
                Shown = message;
                return Answer;
            }
        }

        public void Dispose()
        {
            // Recursive, because Open leaves the topic and stylesheet files inside the folder.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// An empty head leaves the topic with no linked stylesheet. Calling Open again in the same
        /// test rewrites both files and replaces the view and the model.
        /// </summary>
        private void Open(string body, string css = RowCss, string head = "<link rel='stylesheet' href='s.css'/>")
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(StylesheetFile, css);
            File.WriteAllText(Path.Combine(_dir, "t.htm"), "<html><head>" + head + "</head><body>" + body + "</body></html>");
            // The recording UA is attached before the model is built, so every prompt the model
            // raises goes to it.
            _boxView = new BoxView(Path.Combine(_dir, "t.htm")) { UA = _ua };
            _model = new BoxViewModel(_boxView);
        }

        private string StylesheetFile => Path.Combine(_dir, "s.css");

        private void Select(string xpath)
        {
            // The node is the first match for the XPath; the selection is set on the view, and the
            // model reads the row and cell styles from it.
            _boxView.SetSelection(_boxView.CreateSelection(_boxView.Document.SelectSingleNode(xpath), SelectNodeInstruction.KeepExisting));
        }

        // Asks with InUpdate first, as the host does; runs the command only when enabled and returns its context.
        private CommandContext Run(Command command)
        {
            // Run returns null when the update pass reports the command disabled, so the tests can
            // check that moves stop at the ends.
            var update = new CommandContext { Command = command, FirstResponder = _model, InUpdate = true };
            CommandRouter.TryInvoke(update);
            if (!update.Enabled)
            {
                return null;
            }

            // A new context for the real invocation, so no state from the update pass carries into
            // it.
            var cc = new CommandContext { Command = command, FirstResponder = _model };
            CommandRouter.TryInvoke(cc);
            return cc;
        }

        // A declaration of the saved stylesheet file.
        private string Saved(string medium, string selector, string property)
        {
            // Reloaded from disk rather than read from the editor, so only changes already written
            // to the file are visible, which is what the AutoSave check depends on.
            var stylesheet = new CssStylesheet();
            stylesheet.TryLoad(new Url(StylesheetFile));
            // A null medium means rules outside any @media block. The result is null when no rule
            // matches the selector in that medium.
            return stylesheet.FindRule(medium, new CssSelectorItem(selector))?.LookupString(property, false);
        }

        /// <summary>
        /// Texts of the row's children, joined with commas; by default this is the first div with
        /// class row.
        /// </summary>
        private string Cells(string row = "//div[@class='row']") =>
            string.Join(",", _boxView.Document.SelectSingleNode(row).ChildNodes.Cast<XmlNode>().Select(n => n.InnerText));

        [Fact]
        public void SelectionShowsTheRowAndCellStyles()
        {
            Open(TwoCellRow + "<p id='out'>x</p>");
            Assert.Contains("div.row", _model.Styles);

            Select("//div[@class='row']/div[2]");
            Assert.Equal("div.row", _model.SelectedRowStyle);
            // 10px left plus 10px right padding gives 20.
            Assert.Equal(20, _model.SelectedRowGutter);
            // 66.667% of 12 columns is 8.
            Assert.Equal(8, _model.SelectedColumnWidth);
            // 8.333% of 12 columns is 1.
            Assert.Equal(1, _model.SelectedColumnOffset);
            Assert.False(_model.SelectedColumnCentered);
            Assert.Equal("div.row > div:nth-child(2)", _model.SelectedCellStyle);
            Assert.Contains("width: 66.667%;", _model.SelectedCellCSS);
            Assert.True(_model.CellActive);

            // A paragraph inside a cell resolves to that cell, here the first one: 33.333% is 4
            // columns, and its margin-left: auto counts as centered.
            Select("//div[@class='row']/div[1]/p");
            Assert.Equal(4, _model.SelectedColumnWidth);
            Assert.True(_model.SelectedColumnCentered);

            // Selecting the row itself gives a row style but no active cell.
            Select("//div[@class='row']");
            Assert.Equal("div.row", _model.SelectedRowStyle);
            Assert.False(_model.CellActive);

            Select("//p[@id='out']");
            // A paragraph outside any row gives no row style.
            Assert.Null(_model.SelectedRowStyle);
            Assert.False(_model.CellActive);
        }

        [Fact]
        public void StylesFollowTheStylesheet()
        {
            Open(TwoCellRow, RowCss + "div.other { mc-grid-row: true; }\np { color: red; }\n");
            // Only rules with mc-grid-row: true appear, in stylesheet order, so the p rule is left
            // out.
            Assert.Equal(new[] { "div.row", "div.other" }, _model.Styles);
            Assert.Equal("div.row", _model.CurrentStyle);

            var editor = _boxView.AcquireCssEditor(new Url(StylesheetFile));
            var op = editor.StartOperation("change");
            op.AddChange(new RemoveRuleCssEditorChange(editor.Document.Stylesheet.FindRule(null, new CssSelectorItem("div.row"))));
            op.AddChange(new SetPropertyCssEditorChange(null, new CssSelectorItem("div.third"), "mc-grid-row", "true"));
            // The edit goes through the shared CSS editor, and the model's list follows it without
            // the topic being reopened. Once div.row is removed, the current style moves to the
            // first remaining style.
            op.Run();
            Assert.Equal(new[] { "div.other", "div.third" }, _model.Styles);
            Assert.Equal("div.other", _model.CurrentStyle);
        }

        [Fact]
        public void NewRowStyleCopiesTheTemplateInEveryMedium()
        {
            Open(TwoCellRow, RowCss + "@media tablet { div.row > div:nth-child(1) { width: 50%; } }\n" +
                "@media mobile { div.row > div:nth-child(1) { width: 100%; } }\n");
            // The command blocks until the dialog closes, so this timer checks the open forms
            // every 100 ms. When it finds the dialog it stops itself, types the class name, picks
            // template entry 1 and accepts.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.OfType<NewRowStyleDialog>().FirstOrDefault();
                if (dialog != null)
                {
                    timer.Stop();
                    dialog.Controls.Find("className", true)[0].Text = "wide";
                    ((ComboBox)dialog.Controls.Find("template", true)[0]).SelectedIndex = 1;
                    ((Button)dialog.AcceptButton).PerformClick();
                }
            };
            timer.Start();
            Run(FlareResponsiveLayoutCommands.NewRowStyle);
            timer.Dispose();

            // The assertions that follow expect div.row's rules, web, tablet and mobile, to have
            // been copied under div.wide.
            Assert.Equal("true", Saved(null, "div.wide", "mc-grid-row"));
            Assert.Equal("66.667%", Saved(null, "div.wide > div:nth-child(2)", "width"));
            Assert.Equal("50%", Saved("tablet", "div.wide > div:nth-child(1)", "width"));
            Assert.Equal("100%", Saved("mobile", "div.wide > div:nth-child(1)", "width"));
            Assert.Contains("/* This is a custom responsive layout row style", File.ReadAllText(StylesheetFile));
            Assert.Equal("div.wide", _model.CurrentStyle);
            Assert.Contains("div.wide", _model.Styles);
        }

        [Fact]
        public void NewRowStyleWithoutStylesheetIsAborted()
        {
            // An empty head links no stylesheet, so the command aborts and shows a message
            // instead.
            Open(TwoCellRow, head: "");
            Assert.True(Run(FlareResponsiveLayoutCommands.NewRowStyle).Aborted);
            Assert.NotNull(_ua.Shown);
        }

        [Fact]
        public void InsertRowGoesAfterTheRowTheBlockOrTheTable()
        {
            Open(TwoCellRow + "<p id='block'>x</p><table><tr><td><p id='cell'>y</p></td></tr></table>");
            // With the selection inside a row cell, the new row goes after that row.
            Select("//div[@class='row']/div[2]/p");
            Run(FlareResponsiveLayoutCommands.InsertRow);
            // With a plain block selected, the new row goes after the block.
            Select("//p[@id='block']");
            Run(FlareResponsiveLayoutCommands.InsertRow);
            // With a paragraph in a table cell, the new row goes after the whole table and not
            // into the cell.
            Select("//p[@id='cell']");
            Run(FlareResponsiveLayoutCommands.InsertRow);

            var body = _boxView.Document.SelectSingleNode("//body").ChildNodes.Cast<XmlElement>();
            // Expected body: the original row, the row inserted after it, the block, the second
            // new row, the table, and the third new row.
            Assert.Equal("div.row div.row p div.row table div.row", string.Join(" ", body.Select(e => e.Name + (e.Name == "div" ? "." + e.GetAttribute("class") : ""))));
            // A new row holds two cells named Cell 1 and Cell 2.
            Assert.Equal("Cell 1,Cell 2", Cells("//body/div[2]"));
        }

        [Fact]
        public void DeleteRowStyleRemovesItsRulesInAllMedia()
        {
            Open(TwoCellRow, RowCss + "div.other { mc-grid-row: true; }\n@media tablet { div.row > div:nth-child(1) { width: 50%; } }\n" +
                "@media mobile { div.row > div:nth-child(1) { width: 100%; } div.other { color: red; } }\n");
            Run(FlareResponsiveLayoutCommands.DeleteRowStyle);

            string css = File.ReadAllText(StylesheetFile);
            Assert.DoesNotContain("div.row", css);
            // Only rules for div.row are dropped; other selectors in the same @media block stay.
            Assert.Equal("red", Saved("mobile", "div.other", "color"));
            Assert.Equal(new[] { "div.other" }, _model.Styles);
        }

        [Fact]
        public void AddCellAppendsACellAndItsRule()
        {
            Open(TwoCellRow);
            Select("//div[@class='row']/div[2]");
            Run(FlareResponsiveLayoutCommands.AddCell);

            Assert.Equal("A,B,Cell 3", Cells());
            foreach (string medium in new[] { null, "tablet", "mobile" })
            {
                // The new third cell is given 8.3333% (one column of 12) in web, tablet and
                // mobile.
                Assert.Equal("8.3333%", Saved(medium, "div.row > div:nth-child(3)", "width"));
            }

            // A row that is a grid only on tablet has no stylesheet to write a cell rule to: the cell alone is added.
            Open(TwoCellRow, "@media tablet { div.row { mc-grid-row: true; } }\n");
            // Switching to tablet makes the tablet medium current, the only one where this row is
            // a grid.
            Run(FlareResponsiveLayoutCommands.SetTabletLayoutMode);
            Select("//div[@class='row']/div[2]");
            Run(FlareResponsiveLayoutCommands.AddCell);

            Assert.Equal("A,B,Cell 3", Cells());
            // In that case only the cell is added and no width rule is written.
            Assert.Null(Saved("tablet", "div.row > div:nth-child(3)", "width"));
        }

        [Fact]
        public void DeleteCellAsksWhetherToUpdateTheStylesheet()
        {
            string row = "<div class='row'><div>A</div><div>B</div><div>C</div></div>";
            string css = RowCss + "div.row > div:nth-child(3) { width: 25%; }\n";

            Open(row, css);
            Select("//div[@class='row']/div[2]");
            _ua.Answer = DialogResult.Cancel;
            // Cancel leaves the cells as they were.
            Run(FlareResponsiveLayoutCommands.DeleteCell);
            Assert.Equal("A,B,C", Cells());

            _ua.Answer = DialogResult.No;
            Run(FlareResponsiveLayoutCommands.DeleteCell);
            Assert.Equal("A,C", Cells());
            // No deletes the cell but leaves the stylesheet byte for byte unchanged.
            Assert.Equal(css, File.ReadAllText(StylesheetFile));

            Open(row, css);
            Select("//div[@class='row']/div[2]");
            _ua.Answer = DialogResult.Yes;
            Run(FlareResponsiveLayoutCommands.DeleteCell);
            Assert.Equal("A,C", Cells());
            // Yes renumbers the later rules: the 25% width of nth-child(3) moves to nth-child(2),
            // and nth-child(3) is gone.
            Assert.Equal("25%", Saved(null, "div.row > div:nth-child(2)", "width"));
            Assert.Null(Saved(null, "div.row > div:nth-child(3)", "width"));
        }

        [Fact]
        public void MovesChangeTheOrderAndStopAtTheEnds()
        {
            Open(TwoCellRow + "<div class='row'><div>C</div></div>");
            Select("//div[@class='row']/div[1]");
            // The first cell cannot move left, so the command is disabled and Run returns null.
            Assert.Null(Run(FlareResponsiveLayoutCommands.MoveCellLeft));
            Run(FlareResponsiveLayoutCommands.MoveCellRight);
            Assert.Equal("B,A", Cells());
            Assert.Null(Run(FlareResponsiveLayoutCommands.MoveCellRight));
            Run(FlareResponsiveLayoutCommands.MoveCellLeft);
            Assert.Equal("A,B", Cells());

            Assert.Null(Run(FlareResponsiveLayoutCommands.MoveRowUp));
            Run(FlareResponsiveLayoutCommands.MoveRowDown);
            // After the row moves down, the first row is the one holding only C.
            Assert.Equal("C", Cells());
            Assert.Null(Run(FlareResponsiveLayoutCommands.MoveRowDown));
            Run(FlareResponsiveLayoutCommands.MoveRowUp);
            Assert.Equal("A,B", Cells());
        }

        [Fact]
        public void EditStyleBringsTheStylesheetEditorForward()
        {
            Open(TwoCellRow);
            Select("//div[@class='row']/div[2]");
            Run(new FormatEditStyleCommand());

            var editor = _boxView.AcquireCssEditor(new Url(StylesheetFile));
            // The stylesheet editor becomes the active editor, with the selected cell's selector
            // picked in it.
            Assert.Same(editor, _boxView.Editor.RootEditor.FindActiveEditor());
            Assert.Equal("div.row > div:nth-child(2)", editor.ViewModel.SelectedSelector);
        }

        [Fact]
        public void LayoutModesSwitchTheMedium()
        {
            Open(TwoCellRow);
            Run(FlareResponsiveLayoutCommands.SetTabletLayoutMode);
            Assert.Equal("tablet", _model.Medium);
            Assert.Equal("tablet", _boxView.CurrentLayout.Stylesheet.Medium);
            Run(FlareResponsiveLayoutCommands.SetMobileLayoutMode);
            Assert.Equal("mobile", _boxView.CurrentLayout.Stylesheet.Medium);
            Run(FlareResponsiveLayoutCommands.SetWebLayoutMode);
            Assert.Equal("web", _model.Medium);
            // Web mode clears the stylesheet medium rather than naming one.
            Assert.Null(_boxView.CurrentLayout.Stylesheet.Medium);
        }

        [Fact]
        public void CellSettingsWriteTheCellRuleOfTheMedium()
        {
            Open(TwoCellRow);
            Select("//div[@class='row']/div[2]");
            // 6 of 12 columns is 50%.
            _model.SelectedColumnWidth = 6;
            Assert.Equal("50%", Saved(null, "div.row > div:nth-child(2)", "width"));
            // An offset of 3 becomes margin-left 25%.
            _model.SelectedColumnOffset = 3;
            Assert.Equal("25%", Saved(null, "div.row > div:nth-child(2)", "margin-left"));
            // Centering writes margin-right: auto and float: none.
            _model.SelectedColumnCentered = true;
            Assert.Equal("auto", Saved(null, "div.row > div:nth-child(2)", "margin-right"));
            Assert.Equal("none", Saved(null, "div.row > div:nth-child(2)", "float"));

            Run(FlareResponsiveLayoutCommands.SetTabletLayoutMode);
            Select("//div[@class='row']/div[2]");
            // In tablet mode the tablet rule gets 25% (3 columns) and the web rule keeps its 50%.
            _model.SelectedColumnWidth = 3;
            Assert.Equal("25%", Saved("tablet", "div.row > div:nth-child(2)", "width"));
            Assert.Equal("50%", Saved(null, "div.row > div:nth-child(2)", "width"));

            // With AutoSave off the change is not written to the file, so the saved value stays
            // 25%.
            _model.AutoSave = false;
            _model.SelectedColumnWidth = 4;
            Assert.Equal("25%", Saved("tablet", "div.row > div:nth-child(2)", "width"));
        }

        [Fact]
        public void RowGutterSetsHalfOnEachSide()
        {
            Open(TwoCellRow);
            Select("//div[@class='row']/div[1]");
            // A gutter of 30 is split into 15px of padding on each side, in the shared div.row >
            // div rule.
            _model.SelectedRowGutter = 30;
            Assert.Equal("15px", Saved(null, "div.row > div", "padding-left"));
            Assert.Equal("15px", Saved(null, "div.row > div", "padding-right"));
        }

        [Fact]
        public void ColumnsConvertToPercentAndBackWithRounding()
        {
            Open(TwoCellRow, RowCss + "div.row > div:nth-child(3) { width: wide; }\n");
            var cells = new ResponsiveLayoutStyle("div.row", _boxView.CurrentLayout.Stylesheet).CellStyles;
            // 6 columns is 6/12 of 100, which is 50.
            Assert.Equal(50, cells[0].ToPercent(6));
            // 4.1% is 0.492 of a column, which rounds to 0, while 4.2% is 0.504, which rounds to
            // 1.
            Assert.Equal(0, cells[0].ToColumns("4.1%"));
            Assert.Equal(1, cells[0].ToColumns("4.2%"));
            // A width that is not a percentage gives -1.
            Assert.Equal(-1, cells[0].ToColumns("wide"));
            // The third cell's width "wide" cannot be read, so the cell reports the default width
            // instead.
            Assert.Equal(ResponsiveLayoutCellStyle.DefaultCellWidth, cells[2].CellWidth);
        }
    }
}
