/*
 * Supplies the menu title and tooltip for the delete-row-style command; each comes from S.Get with
 * its own number and the same text.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridDeleteRowStyleCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(7, "Delete Style"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(8, "Delete Style"); }
        }
    }
}
