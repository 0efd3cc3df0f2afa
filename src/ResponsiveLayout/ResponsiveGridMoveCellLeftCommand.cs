/*
 * Supplies a short "Left" menu title, a fuller tooltip and an image for the move-cell-left
 * command. Each read of ImageUrl builds a new Url from a resources path.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridMoveCellLeftCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(15, "Left"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(16, "Move Cell Left"); }
        }

        public override IUrl ImageUrl
        {
            get { return new Url("resources:/Images/ResponsiveGridMoveCellLeftCommand.Image.png"); }
        }
    }
}
