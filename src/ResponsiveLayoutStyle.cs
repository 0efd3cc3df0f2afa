/*
 * Builds the layout model of one grid row from a computed stylesheet. The constructor picks the
 * first ruleset matching the row selector, or a new empty one, and fills fixed row, ::before and
 * ::after properties. It then reads the padding of the row's child divs into GutterWidth and
 * gathers a cell style for each nth-child ruleset under the same primary selector.
 * AcquireRowLayoutStyle finds the row for a document node by walking up its ancestors. The
 * remaining members map grid settings and column numbers to selectors and property sets.
 */
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlKit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace TELTATRO.CatapultResponsiveLayoutKit {
	public class ResponsiveLayoutStyle : ResponsiveLayoutStyleBase {
		/// <summary>
		/// Marker property: the row writes it as true, and AcquireRowLayoutStyle looks it up to
		/// tell whether an element is a grid row.
		/// </summary>
		public static readonly String GRID_ROW_PROPERTY              = "mc-grid-row";
		private static         string __rowBeforeSelectorFormat      = "{0}::before";
		private static         string __rowAfterSelectorFormat       = "{0}::after";
		private static         string __rowChildDivSelectorFormat    = "{0} > div";
		/// <summary>
		/// Takes the row selector, row tag and 1-based position: "div.row", "div" and 2 give
		/// "div.row &gt; div:nth-child(2)".
		/// </summary>
		private static         String __cellSelectorFormat           = "{0} > {1}:nth-child({2})";
		private static         StringComparison __stringComparison   = StringComparison.InvariantCultureIgnoreCase;

		private Dictionary<string, string> _rowProperties;
		private Dictionary<string, string> _rowBeforeProperties;
		private Dictionary<string, string> _rowAfterProperties;
		/// <summary>
		/// Holds the padding for the row's child divs; the GutterWidth setter overwrites each entry
		/// with half the width.
		/// </summary>
		private Dictionary<string, string> _rowGutterProperties;
		private List<ResponsiveLayoutCellStyle> _cellStyles;
		private CssComputedStylesheet _computedStylesheet;

		private int    _maxColumns;
		private Double _gutterWidth;

		// Public Constructors
		public ResponsiveLayoutStyle(String selectorString, CssComputedStylesheet computedStylesheet, int maxColumns = 12)
			: this(new CssSelectorItem(selectorString), computedStylesheet, null, maxColumns) { }

		public ResponsiveLayoutStyle(String selectorString, CssComputedStylesheet computedStylesheet, XmlNode node, int maxColumns = 12)
			: this(new CssSelectorItem(selectorString), computedStylesheet, node, maxColumns) { }

		public ResponsiveLayoutStyle(String name, String classTag, CssComputedStylesheet computedStylesheet, int maxColumns = 12)
			: this(new CssSelectorItem(name, classTag), computedStylesheet, null, maxColumns) { }

		public ResponsiveLayoutStyle(String name, String classTag, CssComputedStylesheet computedStylesheet, XmlNode node, int maxColumns = 12)
			: this(new CssSelectorItem(name, classTag), computedStylesheet, node, maxColumns) { }


		/// <summary>
		/// When FindRules finds nothing, a new empty ruleset for the selector stands in, so the
		/// later steps still have a Rule and a selector string.
		/// </summary>
		public ResponsiveLayoutStyle(CssSelectorItem selector, CssComputedStylesheet computedStylesheet, XmlNode node, int maxColumns = 12) {
			var r             = new CssRulesetItem(selector);
			var matchingRules = computedStylesheet.FindRules(selector);
			if (matchingRules != null && matchingRules.Any()) {
				r = matchingRules.FirstOrDefault();
			}

			_rule               = r;
			_computedStylesheet = computedStylesheet;
			_maxColumns         = maxColumns;
			SourceNode          = node;

			// These must exist before InitRowProperties, because the GutterWidth setter it
			// triggers rewrites _rowGutterProperties.
			_rowProperties       = new Dictionary<string, string>();
			_rowBeforeProperties = new Dictionary<string, string>();
			_rowAfterProperties  = new Dictionary<string, string>();
			_rowGutterProperties = new Dictionary<string, string>();

			InitRowProperties();
			InitCellStyles();
		}

		private void InitRowProperties() {
			_rowProperties.Add(GRID_ROW_PROPERTY, "true");
			_rowProperties.Add("margin-left", "auto");
			_rowProperties.Add("margin-right", "auto");

			// The ::before and ::after pair with display table and clear both is the usual
			// clearfix, so the row encloses its floated cells.
			_rowBeforeProperties.Add("content", " ");
			_rowBeforeProperties.Add("display", "table");

			_rowAfterProperties.Add("content", " ");
			_rowAfterProperties.Add("display", "table");
			_rowAfterProperties.Add("clear", "both");

			InitRowChildDivProperties();
		}

		/// <summary>
		/// Cell rulesets are those whose first compound selector equals the row's, ignoring case,
		/// and that have a second one, as in a row &gt; div:nth-child rule. When a Medium is set,
		/// they come from that medium's collected media items, and nothing is added if none exist.
		/// </summary>
		private void InitCellStyles() {
			IEnumerable<CssRulesetItem> query;
			if (_computedStylesheet.Medium != null) {
				var m = _computedStylesheet.CollectAllMediaItems(_computedStylesheet.Medium);
				if (m == null) return;
				query = m.Rulesets
					.Where(r => String.Equals(r.PrimarySelector.PrimarySelector.ToString(), Rule.PrimarySelector.PrimarySelector.ToString(), __stringComparison) &&
						r.PrimarySelector.Selectors.Count > 1);
			} else {
				query = _computedStylesheet.Rules
					.Where(r => String.Equals(r.PrimarySelector.PrimarySelector.ToString(), Rule.PrimarySelector.PrimarySelector.ToString(), __stringComparison) &&
						r.PrimarySelector.Selectors.Count > 1);
			}

			foreach (var r in query) {
				if (r.PrimarySelector.Selectors.Count > 1) {
					var s = r.PrimarySelector.Selectors[1].PrimaryPseudoClass;
					// Only the first run of digits is read: nth-child(3) gives 3, and
					// nth-child(2n+1) gives 2.
					if (s != null && s.StartsWithIgnoreCase("nth-child")) {
						var e = Regex.Match(s, "[0-9]+");
						var n = e.Success ? Int32.Parse(e.Value, CultureInfo.InvariantCulture) : -1;
						if (SourceNode != null) {
							// nth-child counts from 1 while ChildNodes counts from 0, hence n - 1.
							this.CellStyles.Add(new ResponsiveLayoutCellStyle(this, r, SourceNode.ChildNodes[n - 1]));
						} else {
							this.CellStyles.Add(new ResponsiveLayoutCellStyle(this, r));
						}
					}
				}
			}
		}

		/// <summary>
		/// Padding is looked up on the row &gt; div selector without unit conversion and read as
		/// pixels; a missing side counts as zero.
		/// </summary>
		private void InitRowChildDivProperties() {
			var selector = new CssSelectorItem(RowChildDivSelectorString);
			var left     = _computedStylesheet.Lookup(selector, "padding-left", convertUnits: false);
			var right    = _computedStylesheet.Lookup(selector, "padding-right", convertUnits: false);
			float leftV  = left  != null ? new Value(left.Value, Unit.px).GetPixelFValue(1f) : 0;
			float rightV = right != null ? new Value(right.Value, Unit.px).GetPixelFValue(1f) : 0;

			_rowGutterProperties.Add("padding-left", String.Format(CultureInfo.InvariantCulture, "{0}px", leftV));
			_rowGutterProperties.Add("padding-right", String.Format(CultureInfo.InvariantCulture, "{0}px", rightV));

			// The setter then replaces both paddings with half the sum: 10px and 20px become 15px
			// each.
			this.GutterWidth = leftV + rightV;
		}

		/// <summary>
		/// Returns the live dictionary, so callers that change it change this row.
		/// </summary>
		public override Dictionary<String, String> ToCssProperties() {
			return _rowProperties;
		}

		/// <summary>
		/// Returns a row for the node itself, with childIndex -1, when the node carries the marker.
		/// Otherwise it walks upward to the first parent carrying the marker and sets childIndex to
		/// the position of the child on that path. It returns null when no ancestor qualifies. Each
		/// call builds a new row with 12 columns, taking the selector of the rule that supplied the
		/// marker and using the row element as the source node.
		/// </summary>
		public static ResponsiveLayoutStyle AcquireRowLayoutStyle(XmlNode node, CssComputedStylesheet stylesheet, out int childIndex) {
			childIndex = -1;
			var gridRow = stylesheet.Lookup(node, ResponsiveLayoutStyle.GRID_ROW_PROPERTY);
			// if this node has a grid row property, construct a row layout
			if (gridRow != null) {
				return new ResponsiveLayoutStyle(gridRow.SourceRule.SelectorString, stylesheet, node);
			}

			while (node.ParentNode != null) {
				// if this nodes' parent has a grid row property, we are in a cell of a row layout
				if ((gridRow = stylesheet.Lookup(node.ParentNode, ResponsiveLayoutStyle.GRID_ROW_PROPERTY)) != null) {
					childIndex = XmlNodeWrapper.GetChildIndex(node);
					return new ResponsiveLayoutStyle(gridRow.SourceRule.SelectorString, stylesheet, node.ParentNode);
				}

				node = node.ParentNode;
			}

			return null;
		}

		/// <summary>
		/// Reads n from each cell's pseudo-class the same way InitCellStyles does and returns the
		/// first cell whose n matches, or null.
		/// </summary>
		public ResponsiveLayoutCellStyle FindCellStyleByN(int n) {
			foreach (var c in this.CellStyles) {
				if (c.Rule.PrimarySelector.Selectors.Count > 1) {
					var s      = c.Rule.PrimarySelector.Selectors[1].PrimaryPseudoClass;
					if (s == null) continue;
					var eMatch = Regex.Match(s, "[0-9]+");
					var nSel   = eMatch.Success ? Int32.Parse(eMatch.Value, CultureInfo.InvariantCulture) : -1;
					if (nSel == n) return c;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks stylesheets in URL order, skipping URLs with no stylesheet or no rules for the
		/// row's tag and class. Returns the first stylesheet in which some such rule reads prop as
		/// true, or null.
		/// </summary>
		public CssStylesheet FindEditableStylesheet(String prop, UrlList stylesheetUrls) {
			foreach (IUrl url in stylesheetUrls) {
				var styleSheet = _computedStylesheet.FindStylesheet(url);
				if (styleSheet == null) continue;
				var rules = styleSheet.FindAllRules(this.PrimaryTag, this.PrimaryClass);
				if (rules == null) continue;
				if (rules.Any(r => r.LookupBool(prop, false))) {
					return styleSheet;
				}
			}

			return null;
		}

		/// <summary>
		/// The new cell wraps an empty ruleset for the generated selector and is neither added to
		/// CellStyles nor written to any stylesheet.
		/// </summary>
		public ResponsiveLayoutCellStyle AddCellStyle(int n) {
			var selectorItem  = new CssSelectorItem(this.GenerateChildNString(n));
			var selectorRules = new CssRulesetItem(selectorItem);
			return new ResponsiveLayoutCellStyle(this, selectorRules);
		}

		/// <summary>
		/// Only the gutter setting changes anything, giving every key the same value. The keys are
		/// copied to a list so entries can be written while looping.
		/// </summary>
		private void UpdatePropertyDictionary(GridProperties prop, string value) {
			var hash = this.ToProperties(prop);
			switch (prop) {
				case GridProperties.GutterWidth:
					foreach (var k in hash.Keys.ToList()) {
						hash[k] = value;
					}
					break;
				default: break;
			}
		}

		/// <summary>
		/// Only the gutter maps to a selector, the row's child divs; other settings give null.
		/// </summary>
		public CssSelectorItem ToSelectorItem(GridProperties prop) {
			switch (prop) {
				case GridProperties.GutterWidth:
					return new CssSelectorItem(RowChildDivSelectorString);
				default: break;
			}

			return null;
		}

		/// <summary>
		/// Other settings get a fresh empty dictionary, so writes to it are lost.
		/// </summary>
		public Dictionary<string, string> ToProperties(GridProperties prop) {
			switch (prop) {
				case GridProperties.GutterWidth:
					return this.RowGutterProperties;
				default: break;
			}

			return new Dictionary<string, string>();
		}

		public String GenerateChildNString(int n) {
			return String.Format(__cellSelectorFormat, this.SelectorString, this.PrimaryTag, n);
		}

		// public properties
		public int MaxColumns { get { return _maxColumns; } }
		public Double GutterWidth {
			get { return _gutterWidth; }
			set { 
				SetProperty(ref _gutterWidth, value, nameof(this.GutterWidth));
				// Each set rewrites every gutter padding to half the new width, so the left/right
				// split read at construction is not kept.
				this.UpdatePropertyDictionary(GridProperties.GutterWidth, String.Format(CultureInfo.InvariantCulture, "{0}px", value / 2));
			}
		}

		/// <summary>
		/// Name of the row's first compound selector; GenerateChildNString uses it as the cell
		/// element.
		/// </summary>
		public String PrimaryTag {
			get {
				if (this.Rule == null) return null;
				return this.Rule.PrimarySelector.PrimarySelector.Name;
			}
		}

		public String PrimaryClass {
			get {
				if (this.Rule == null) return null;
				return this.Rule.PrimarySelector.PrimarySelector.PrimaryClass;
			}
		}

		/// <summary>
		/// Created on first use, so callers can add to it straight away.
		/// </summary>
		public List<ResponsiveLayoutCellStyle> CellStyles { get {
			if (_cellStyles == null) {
				_cellStyles = new List<ResponsiveLayoutCellStyle>();
			}
			return _cellStyles;
		} }

		public Dictionary<string, string> RowBeforeProperties { get { return _rowBeforeProperties; } }
		public String RowBeforeSelectorString { get {
			return String.Format(__rowBeforeSelectorFormat, this.SelectorString);
		} }
		public Dictionary<string, string> RowAfterProperties { get { return _rowAfterProperties; } }
		public String RowAfterSelectorString { get {
			return String.Format(__rowAfterSelectorFormat, this.SelectorString);
		} }
		public Dictionary<string, string> RowGutterProperties { get { return _rowGutterProperties; } }
		public String RowChildDivSelectorString { get {
			return String.Format(__rowChildDivSelectorFormat, this.SelectorString);
		} }
	}
}
