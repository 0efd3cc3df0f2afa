// Stand-in for the Catapult host's TELTATRO.CssKit: a small CSS model read from and written to stylesheet files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    public enum Unit
    {
        px
    }

    public class Value
    {
        private readonly float _pixels;

        public Value(string text, Unit unit)
        {
            float.TryParse(text.Trim().Replace(unit.ToString(), ""), NumberStyles.Float, CultureInfo.InvariantCulture, out _pixels);
        }

        public float GetPixelFValue(float basis) => _pixels;
    }

    public class CssItem
    {
    }

    public class CssDeclarationItem : CssItem
    {
        public string Name { get; internal set; }
        public string Value { get; internal set; }
        public CssRulesetItem SourceRule { get; internal set; }
    }

    public class CssGenericDeclarationItem : CssDeclarationItem
    {
    }

    // One compound selector such as div.row or div:nth-child(2).
    public class CssCompoundSelector
    {
        private readonly string _text;
        private readonly List<string> _classes = new List<string>();
        private readonly string _id;
        private readonly bool _pseudoElement;

        internal CssCompoundSelector(string text)
        {
            _text = text;
            foreach (Match m in Regex.Matches(text, @"(::?|\.|#)?([\w-]+(?:\([^)]*\))?|\*)"))
            {
                string part = m.Groups[2].Value;
                switch (m.Groups[1].Value)
                {
                    case "": Name = part; break;
                    case ".": _classes.Add(part); break;
                    case "#": _id = part; break;
                    case ":": PrimaryPseudoClass = PrimaryPseudoClass ?? part; break;
                    default: _pseudoElement = true; break;
                }
            }
        }

        public string Name { get; }
        public string PrimaryClass => _classes.FirstOrDefault();
        public string PrimaryPseudoClass { get; }

        public override string ToString() => _text;

        internal bool Matches(XmlNode node)
        {
            var element = node as XmlElement;
            if (element == null || _pseudoElement ||
                (Name != null && Name != "*" && !string.Equals(Name, element.LocalName, StringComparison.OrdinalIgnoreCase)) ||
                _classes.Except(element.GetAttribute("class").Split(' ')).Any() ||
                (_id != null && element.GetAttribute("id") != _id))
            {
                return false;
            }

            if (PrimaryPseudoClass == null)
            {
                return true;
            }

            var n = Regex.Match(PrimaryPseudoClass, @"^nth-child\((\d+)\)$");
            return n.Success && int.Parse(n.Groups[1].Value) == element.ParentNode.ChildNodes.OfType<XmlElement>().ToList().IndexOf(element) + 1;
        }

        internal bool SameClass(CssCompoundSelector other) =>
            string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(PrimaryClass, other.PrimaryClass, StringComparison.OrdinalIgnoreCase);
    }

    public class CssSelectorItem
    {
        private readonly List<bool> _childCombinators = new List<bool>();

        public CssSelectorItem(string selector)
        {
            bool child = false;
            foreach (string token in selector.Replace(">", " > ").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (token == ">")
                {
                    child = true;
                    continue;
                }

                Selectors.Add(new CssCompoundSelector(token));
                _childCombinators.Add(child);
                child = false;
            }
        }

        public CssSelectorItem(string name, string cls)
            : this(name + "." + cls)
        {
        }

        public List<CssCompoundSelector> Selectors { get; } = new List<CssCompoundSelector>();
        public CssCompoundSelector PrimarySelector => Selectors.FirstOrDefault();

        public override string ToString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < Selectors.Count; i++)
            {
                sb.Append(i == 0 ? "" : _childCombinators[i] ? " > " : " ").Append(Selectors[i]);
            }

            return sb.ToString();
        }

        internal bool Matches(XmlNode node) => Matches(node, Selectors.Count - 1);

        private bool Matches(XmlNode node, int i)
        {
            if (!Selectors[i].Matches(node))
            {
                return false;
            }

            for (var parent = node.ParentNode; i > 0 && parent != null; parent = parent.ParentNode)
            {
                if (Matches(parent, i - 1))
                {
                    return true;
                }

                if (_childCombinators[i])
                {
                    return false;
                }
            }

            return i == 0;
        }
    }

    public class CssRulesetItem
    {
        internal string Medium;
        internal string Comment;

        public CssRulesetItem(CssSelectorItem selector)
        {
            PrimarySelector = selector;
        }

        public CssSelectorItem PrimarySelector { get; internal set; }
        public string SelectorString => PrimarySelector.ToString();
        public List<CssItem> Items { get; } = new List<CssItem>();

        public string LookupString(string property, bool inherited) => Find(property)?.Value;

        public bool LookupBool(string property, bool defaultValue)
        {
            string value = LookupString(property, false);
            return value == null ? defaultValue : value == "true";
        }

        internal CssDeclarationItem Find(string property) =>
            Items.OfType<CssDeclarationItem>().LastOrDefault(d => string.Equals(d.Name, property, StringComparison.OrdinalIgnoreCase));

        internal void Set(string property, string value)
        {
            var decl = Find(property);
            if (value == null)
            {
                Items.Remove(decl);
                return;
            }

            if (decl == null)
            {
                Items.Add(decl = new CssGenericDeclarationItem { Name = property, SourceRule = this });
            }

            decl.Value = value;
        }
    }

    public class CssStylesheet
    {
        internal readonly List<CssRulesetItem> AllRules = new List<CssRulesetItem>();
        private readonly List<string> _statements = new List<string>();

        public IUrl SourceUrl { get; private set; }

        public bool TryLoad(IUrl url)
        {
            SourceUrl = url;
            AllRules.Clear();
            _statements.Clear();
            if (!File.Exists(url.ToString()))
            {
                return false;
            }

            string medium = null, comment = null;
            foreach (Match m in Regex.Matches(File.ReadAllText(url.ToString()),
                @"\s*(?:/\*(?<c>[\s\S]*?)\*/|(?<a>@[^{};]+;)|@media\s+(?<m>[^{]+?)\s*\{|(?<e>\})|(?<s>[^{}]+?)\s*\{(?<b>[^}]*)\})"))
            {
                if (m.Groups["c"].Success)
                {
                    comment = m.Groups["c"].Value.Trim();
                }
                else if (m.Groups["a"].Success)
                {
                    _statements.Add(m.Groups["a"].Value);
                }
                else if (m.Groups["m"].Success || m.Groups["e"].Success)
                {
                    medium = m.Groups["m"].Success ? m.Groups["m"].Value : null;
                }
                else
                {
                    var rule = AddRule(medium, new CssSelectorItem(m.Groups["s"].Value));
                    rule.Comment = comment;
                    comment = null;
                    foreach (string decl in Regex.Replace(m.Groups["b"].Value, @"/\*[\s\S]*?\*/", "").Split(';'))
                    {
                        int colon = decl.IndexOf(':');
                        if (colon > 0)
                        {
                            rule.Set(decl.Substring(0, colon).Trim(), decl.Substring(colon + 1).Trim());
                        }
                    }
                }
            }

            return true;
        }

        internal void Save()
        {
            var sb = new StringBuilder();
            _statements.ForEach(statement => sb.AppendLine(statement));
            foreach (var medium in AllRules.GroupBy(r => r.Medium))
            {
                string indent = medium.Key == null ? "" : "    ";
                if (medium.Key != null)
                {
                    sb.AppendLine("@media " + medium.Key + " {");
                }

                foreach (var rule in medium)
                {
                    if (rule.Comment != null)
                    {
                        sb.AppendLine(indent + "/* " + rule.Comment + " */");
                    }

                    sb.AppendLine(indent + rule.SelectorString + " {");
                    foreach (var decl in rule.Items.OfType<CssDeclarationItem>())
                    {
                        sb.AppendLine(indent + "    " + decl.Name + ": " + decl.Value + ";");
                    }

                    sb.AppendLine(indent + "}");
                }

                if (medium.Key != null)
                {
                    sb.AppendLine("}");
                }
            }

            File.WriteAllText(SourceUrl.ToString(), sb.ToString());
        }

        internal IEnumerable<CssRulesetItem> InMedium(string medium) => AllRules.Where(r => r.Medium == medium);

        public List<CssRulesetItem> FindAllRules(string tag, string cls) => FindAllRules(null, tag, cls);

        public List<CssRulesetItem> FindAllRules(string medium, string tag, string cls)
        {
            var compound = new CssSelectorItem(tag, cls).PrimarySelector;
            return InMedium(medium).Where(r => r.PrimarySelector.PrimarySelector.SameClass(compound)).ToList();
        }

        public List<CssRulesetItem> FindAllRulesWithProperty(string property) => InMedium(null).Where(r => r.Find(property) != null).ToList();

        public CssRulesetItem AddRule(string medium, string tag, string cls) => AddRule(medium, new CssSelectorItem(tag, cls));

        internal CssRulesetItem AddRule(string medium, CssSelectorItem selector)
        {
            var rule = new CssRulesetItem(selector) { Medium = medium };
            AllRules.Add(rule);
            return rule;
        }

        public CssRulesetItem FindRule(string medium, CssSelectorItem selector) =>
            InMedium(medium).FirstOrDefault(r => r.SelectorString == selector.ToString());
    }

    public class CssMediaItem
    {
        internal CssMediaItem(List<CssRulesetItem> rulesets)
        {
            Rulesets = rulesets;
        }

        public List<CssRulesetItem> Rulesets { get; }
    }

    // The stylesheets a topic links, in order, seen in one medium.
    public class CssComputedStylesheet
    {
        private readonly List<CssStylesheet> _stylesheets;

        internal CssComputedStylesheet(List<CssStylesheet> stylesheets)
        {
            _stylesheets = stylesheets;
        }

        public string Medium { get; internal set; }
        public IEnumerable<CssRulesetItem> Rules => InMedium(null);

        private List<CssRulesetItem> InMedium(string medium) => _stylesheets.SelectMany(s => s.InMedium(medium)).ToList();

        public CssMediaItem CollectAllMediaItems(string medium)
        {
            var rules = InMedium(medium);
            return rules.Count == 0 ? null : new CssMediaItem(rules);
        }

        public IEnumerable<CssRulesetItem> FindRules(CssSelectorItem selector) => Rules.Where(r => r.SelectorString == selector.ToString());

        public IEnumerable<CssRulesetItem> FindAllRules(string medium, CssSelectorItem selector) =>
            InMedium(medium).Where(r => r.PrimarySelector.PrimarySelector.SameClass(selector.PrimarySelector));

        public CssDeclarationItem Lookup(CssSelectorItem selector, string property, bool convertUnits) =>
            Lookup(r => r.SelectorString == selector.ToString(), property);

        public CssDeclarationItem Lookup(XmlNode node, string property) => Lookup(r => r.PrimarySelector.Matches(node), property);

        // The last declaration of matching rules, the current medium's after the default's.
        private CssDeclarationItem Lookup(Func<CssRulesetItem, bool> match, string property) =>
            Rules.Concat(Medium == null ? new CssRulesetItem[0] : InMedium(Medium)).Where(match)
                .Select(r => r.Find(property)).LastOrDefault(d => d != null);

        public CssStylesheet FindStylesheet(IUrl url) => _stylesheets.FirstOrDefault(s => Equals(s.SourceUrl, url));
    }
}
