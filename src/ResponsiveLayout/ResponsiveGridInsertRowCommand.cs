/*
 * Supplies the menu title and tooltip for the insert-row command; each comes from S.Get with its
 * own number and the same text.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridInsertRowCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(19, "Insert Row"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(20, "Insert Row"); }
        }
    }
}
