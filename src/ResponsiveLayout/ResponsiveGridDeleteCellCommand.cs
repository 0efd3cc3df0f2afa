/*
 * Supplies the menu title and tooltip for the delete-cell command; each comes from S.Get with its
 * own number and the same text.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridDeleteCellCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(1, "Delete Cell"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(2, "Delete Cell"); }
        }
    }
}
