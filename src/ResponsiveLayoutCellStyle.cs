/*
 * Converts a grid cell's CSS ruleset into column counts and back. Init runs in the constructor and
 * reads width and margin-left, turning percentages into columns of the parent row's MaxColumns. A
 * margin-left of auto marks the cell as centered instead of offset. ToCssProperties reverses this
 * by writing the counts as percentages of the same column total, so the parent must be set before
 * Init runs.
 */
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace TELTATRO.CatapultResponsiveLayoutKit {
	public class ResponsiveLayoutCellStyle : ResponsiveLayoutStyleBase {
		private ResponsiveLayoutStyle _parent;

		// Public Constructors
		public ResponsiveLayoutCellStyle(ResponsiveLayoutStyle parentLayout, CssRulesetItem rule)
			: this(parentLayout, rule, null) { }

		public ResponsiveLayoutCellStyle(ResponsiveLayoutStyle parentLayout, CssRulesetItem rule, XmlNode node) {
			_rule   = rule;
			_parent = parentLayout;
			SourceNode = node;

			Init();
		}

		// Public Properties
		public static int      DefaultCellWidth { get { return 1; } }
		public ResponsiveLayoutStyle ParentLayoutStyle { get { return _parent; } }
		public int             CellWidth  { get; set; }
		public int             CellOffset { get; set; }
		public bool            CellCentered { get; set; }

		// Private Methods
		private void Init() {
			String w  = Rule.LookupString("width", false);
			int    iw = this.ToColumns(w);
			// A result of zero or below, from a null or unparseable width, becomes one column.
			this.CellWidth = iw <= 0 ? DefaultCellWidth : iw;

			String off = Rule.LookupString("margin-left", false);
			if (off == "auto") {
				this.CellCentered = true;
			} else {
				this.CellOffset = this.ToColumns(off);
				this.CellCentered = false;
			}
		}

		public override Dictionary<String, String> ToCssProperties() {
			var props = new Dictionary<String, String>();
			// G5 keeps five significant digits: four of twelve columns gives 33.333%.
			props.Add("width", String.Format(CultureInfo.InvariantCulture, "{0:G5}%", this.ToPercent(this.CellWidth)));
			if (this.CellCentered) {
				props.Add("float", "none");
				props.Add("margin-left", "auto");
				props.Add("margin-right", "auto");
			} else {
				// The null entries give this branch the same keys as the centered one.
				props.Add("float", null);
				props.Add("margin-left", String.Format(CultureInfo.InvariantCulture, "{0:G5}%", this.ToPercent(this.CellOffset)));
				props.Add("margin-right", null);
			}

			return props;
		}

		/// <summary>
		/// With a MaxColumns of zero, the double division yields Infinity or NaN rather than an
		/// exception.
		/// </summary>
		public double ToPercent(int width) {
			return (width / (double)_parent.MaxColumns) * 100;
		}

		/// <summary>
		/// Returns 0 for null and -1 for text that does not parse. With 12 columns, 25% gives 0.25
		/// times 12 = 3. Math.Round rounds halves to even, so 12.5% (1.5) gives 2 and 37.5% (4.5)
		/// gives 4.
		/// </summary>
		public int ToColumns(String percentage) {
			if (percentage == null) return 0;
			var wNoPercent = percentage.Replace(CultureInfo.InvariantCulture.NumberFormat.PercentSymbol, String.Empty);
			var d          = -1.0;
			if (Double.TryParse(wNoPercent, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) {
				return (int)Math.Round(d / 100 * _parent.MaxColumns);
			}

			return -1;
		}
	}
}
