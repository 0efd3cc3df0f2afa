/*
 * Shows a modal form that asks for a class name, a stylesheet and an optional existing rule to
 * copy from, for making a new row style. Run fills the stylesheet list with the current layout's
 * user stylesheet links. It fills the copy-from list with each of those stylesheets' rules that
 * carry the grid row property, then shows the form. After Run returns, the caller reads the
 * outcome from ClassName, SelectedStylesheet and SelectedTemplateRule.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextKit;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class NewRowStyleDialog : Form
    {
        private TextBox _className = new TextBox { Name = "className", Width = 240 };
        private ComboBox _stylesheets = new ComboBox { Name = "stylesheet", Width = 240, DropDownStyle = ComboBoxStyle.DropDownList };
        private ComboBox _templates = new ComboBox { Name = "template", Width = 240, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "SelectorString" };

        public NewRowStyleDialog()
        {
            var ok = new Button { Text = S.Get(74, "OK"), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = S.Get(75, "Cancel"), DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // With right-to-left flow the first control added sits rightmost, so Cancel ends up on
            // the right and OK to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });

            var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(8) };
            table.Controls.Add(new Label { Text = S.Get(70, "Class name:"), AutoSize = true }, 0, 0);
            table.Controls.Add(_className, 1, 0);
            table.Controls.Add(new Label { Text = S.Get(71, "Stylesheet:"), AutoSize = true }, 0, 1);
            table.Controls.Add(_stylesheets, 1, 1);
            table.Controls.Add(new Label { Text = S.Get(72, "Copy from:"), AutoSize = true }, 0, 2);
            table.Controls.Add(_templates, 1, 2);
            table.Controls.Add(buttons, 1, 3);

            Text = S.Get(69, "New Row Style");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 150);
            // Enter clicks OK and Esc clicks Cancel; each button's DialogResult closes the form
            // with that result.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
        }

        public BoxView BoxView { get; set; }

        public string ClassName
        {
            // The text is trimmed, so a name of only spaces yields an empty string; nothing here
            // rejects it.
            get { return _className.Text.Trim(); }
        }

        public IUrl SelectedStylesheet
        {
            get { return _stylesheets.SelectedItem as IUrl; }
        }

        public CssRulesetItem SelectedTemplateRule
        {
            // The "(none)" entry is a string, so choosing it makes this as-cast return null,
            // meaning no rule to copy.
            get { return _templates.SelectedItem as CssRulesetItem; }
        }

        public DialogResult Run(Editor editor)
        {
            var layout = BoxView.CurrentLayout;
            // "(none)" goes in first so that index 0 of the copy-from list always means no
            // template.
            _templates.Items.Add(S.Get(73, "(none)"));

            foreach (Url url in layout.ComputeUserStylesheetLinks(true))
            {
                _stylesheets.Items.Add(url);
                // Rules from every listed stylesheet go into one list, so the rule copied from
                // need not be in the stylesheet chosen above.
                _templates.Items.AddRange(layout.Stylesheet.FindStylesheet(url).FindAllRulesWithProperty(ResponsiveLayoutStyle.GRID_ROW_PROPERTY).ToArray());
            }

            // This needs at least one stylesheet link; with none, setting index 0 throws
            // ArgumentOutOfRangeException.
            _stylesheets.SelectedIndex = 0;
            _templates.SelectedIndex = 0;
            return ShowDialog();
        }
    }
}
