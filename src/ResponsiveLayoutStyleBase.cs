/*
 * Holds what row and cell styles share: the backing CSS ruleset, its selector string and the XML
 * node the style was built from. It also gives CSS text output and a property map that subclasses
 * override, which is empty here.
 */
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace TELTATRO.CatapultResponsiveLayoutKit {
	public class ResponsiveLayoutStyleBase : PropertyChangedBase {
		protected CssRulesetItem _rule;

		public XmlNode SourceNode { get; protected set; }
		public CssRulesetItem Rule { get { return _rule; } }
		public String SelectorString { get {
			if (this.Rule == null) return null;
			return this.Rule.SelectorString;
		} }

		/// <summary>
		/// Writes only generic declarations and needs a non-null Rule, unlike SelectorString.
		/// </summary>
		public virtual String ToCssString() {
			var sb = new StringBuilder();
			sb.AppendLine(this.Rule.SelectorString);
			sb.AppendLine("{");
			foreach (CssItem item in this.Rule.Items) {
				var decl = item as CssGenericDeclarationItem;
				if (decl != null) {
					sb.AppendLine(String.Format("    {0}: {1};", decl.Name, decl.Value));
				}
			}
			sb.AppendLine("}");
			return sb.ToString();
		}

		public virtual Dictionary<string, string> ToCssProperties() {
			var dict = new Dictionary<string, String>();
			return dict;
		}
	}
}
