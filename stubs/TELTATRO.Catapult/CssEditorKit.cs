// Stand-in for the Catapult host's TELTATRO.CssEditorKit: the stylesheet editor and the changes it runs.
using TELTATRO.AppKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CssEditorKit
{
    public class CssEditor : Editor, IResponder
    {
        private readonly Layout _layout;

        internal CssEditor(Editor root, CssStylesheet stylesheet, Layout layout)
            : base(root)
        {
            Document = new CssDocument(stylesheet);
            _layout = layout;
        }

        public CssDocument Document { get; }
        public CssEditorViewModel ViewModel { get; } = new CssEditorViewModel();

        public Operation StartOperation(string name) => new Operation(Document.Stylesheet, _layout.RaiseComputedStylesheetUpdated);

        public Operation StartProgressOperation(string name) => StartOperation(name);

        public void BringEditorToFront(bool activate)
        {
            RootEditor.ActiveEditor = this;
        }

        public bool OnCommand(CommandContext cc)
        {
            if (!(cc.Command is FileSaveCommand))
            {
                return false;
            }

            cc.Enabled = true;
            if (!cc.InUpdate)
            {
                Document.Stylesheet.Save();
            }

            return true;
        }

        public IResponder GetNextResponder() => null;
    }

    public class CssDocument
    {
        internal CssDocument(CssStylesheet stylesheet)
        {
            Stylesheet = stylesheet;
        }

        public CssStylesheet Stylesheet { get; }
    }

    public class CssEditorViewModel
    {
        public string SelectedMedium { get; set; }
        public string SelectedSelector { get; set; }
    }

    // Sets a declaration (a null value removes it; the name Comment sets the rule's comment), creating the rule when missing.
    public class SetPropertyCssEditorChange : Change
    {
        private readonly string _medium, _name, _value;
        private readonly CssSelectorItem _selector;

        public SetPropertyCssEditorChange(string medium, CssSelectorItem selector, string name, string value)
        {
            _medium = medium;
            _selector = selector;
            _name = name;
            _value = value;
        }

        internal override void Apply(object target)
        {
            var stylesheet = (CssStylesheet)target;
            var rule = stylesheet.FindRule(_medium, _selector) ?? stylesheet.AddRule(_medium, _selector);
            if (_name == "Comment")
            {
                rule.Comment = _value;
            }
            else
            {
                rule.Set(_name, _value);
            }
        }
    }

    public class RemoveRuleCssEditorChange : Change
    {
        private readonly CssRulesetItem _rule;

        public RemoveRuleCssEditorChange(CssRulesetItem rule)
        {
            _rule = rule;
        }

        internal override void Apply(object target)
        {
            ((CssStylesheet)target).AllRules.Remove(_rule);
        }
    }

    // Gives the medium's rule with the selector from the selector to.
    public class RenameRuleCssEditorChange : Change
    {
        private readonly string _medium, _from, _to;

        public RenameRuleCssEditorChange(string medium, string tag, string from, string to, string kind, bool keepComment, bool updateTopics)
        {
            _medium = medium;
            _from = from;
            _to = to;
        }

        internal override void Apply(object target)
        {
            var rule = ((CssStylesheet)target).FindRule(_medium, new CssSelectorItem(_from));
            if (rule != null)
            {
                rule.PrimarySelector = new CssSelectorItem(_to);
            }
        }
    }
}
