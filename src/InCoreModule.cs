/*
 * Provides the pane's display texts. Each public field of Strings, and each label from
 * ToDescription, comes from S.Get, which receives a numeric id together with the English text.
 * ToDescription turns a GridProperties value into a label for one of four grid settings.
 */
namespace TELTATRO.CatapultResponsiveLayoutKit {
    using System;
    using System.Linq;

    using TELTATRO.AppKit;
    using TELTATRO.CoreKit;
    using TELTATRO.XmlTextApi;
    using TELTATRO.XmlTextKit;
    using TELTATRO.WpfKit;
    using System.Windows;

    //============================================================
    public static class Strings {
        /// <summary>
        /// These field initializers run once, when the class is first used. The texts are fetched
        /// then and kept. The fields are public and not readonly, so other code can reassign them.
        /// </summary>
        public static string Row = S.Get(46, "Row");
        public static string Columns = S.Get(47, "columns");
        public static string Pixels = S.Get(48, "pixels");
        public static string Styles = S.Get(49, "Styles:");
        public static string CellWidth = S.Get(50, "Cell Width:");
        public static string CellOffset = S.Get(51, "Cell Offset:");
        public static string RowGutter = S.Get(52, "Row Gutter:");
        /// <summary>
        /// The {0} in this text, and in SelectedRowStyle, is a format placeholder that a caller
        /// fills in.
        /// </summary>
        public static string Medium = S.Get(53, "Medium: {0}");
        public static string Manage = S.Get(54, "Manage");
        public static string Cell = S.Get(55, "Cell");
        public static string CellStyle = S.Get(56, "Cell Style");
        public static string Settings = S.Get(57, "Settings");
        public static string Edit = S.Get(77, "Edit");
        public static string CellCentered = S.Get(76, "Centered");
        public static string AutoSave = S.Get(58, "Auto-save Stylesheet");
        public static string SelectedRowStyle = S.Get(59, "Selected Row Style: {0}");
        public static string ResponsiveQuickHelp = S.Get(60, "To start creating a responsive layout: (1) Select an existing style from the drop-down, or click New Style to create one; (2) Place your cursor in the topic when you want to create the layout; (3) In this window pane, click Insert Row.\n\nYou can use the other buttons and fields in this window pane to add and move cells, change cell widths, and add margins. For more about this window pane and creating responsive layouts, click the Help icon.");
    }
    //============================================================
    public static class GridPropertiesExtensions {
        /// <summary>
        /// The four GridProperties cases each get their own id and default text. For example,
        /// GridProperties.GutterWidth gives S.Get(45, "Gutter Width").
        /// </summary>
        public static String ToDescription(this GridProperties self) {
            switch (self) {
                case GridProperties.CellWidth: return S.Get(42, "Cell Width");
                case GridProperties.CellOffset: return S.Get(43, "Cell Offset");
                case GridProperties.CellCentered: return S.Get(44, "Cell Centered");
                case GridProperties.GutterWidth: return S.Get(45, "Gutter Width");
            }
            // A GridProperties value not handled by the switch gets an empty label instead of an
            // exception.
            return String.Empty;
        }
    }
}
