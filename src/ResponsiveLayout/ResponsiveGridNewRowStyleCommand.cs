/*
 * Supplies the menu title and tooltip for the new-row-style command. The title ends in an
 * ellipsis, while the tooltip names the full action.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridNewRowStyleCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(17, "New Style..."); }
        }

        public override string ToolTipText
        {
            get { return S.Get(18, "New Row Style"); }
        }
    }
}
