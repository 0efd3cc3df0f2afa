/*
 * Supplies the menu title and tooltip for the add-cell command; each comes from S.Get with its own
 * number and the same text.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridAddCellCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(5, "Add Cell"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(6, "Add Cell"); }
        }
    }
}
