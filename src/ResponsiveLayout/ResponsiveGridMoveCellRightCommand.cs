/*
 * Supplies a short "Right" menu title, a fuller tooltip and an image for the move-cell-right
 * command. Each read of ImageUrl builds a new Url from a resources path.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridMoveCellRightCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(13, "Right"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(14, "Move Cell Right"); }
        }

        public override IUrl ImageUrl
        {
            get { return new Url("resources:/Images/ResponsiveGridMoveCellRightCommand.Image.png"); }
        }
    }
}
