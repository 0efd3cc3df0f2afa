/*
 * Supplies a short "Up" menu title, a fuller tooltip and an image for the move-row-up command.
 * Each read of ImageUrl builds a new Url from a resources path.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridMoveRowUpCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(11, "Up"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(12, "Move Row Up"); }
        }

        public override IUrl ImageUrl
        {
            get { return new Url("resources:/Images/ResponsiveGridMoveRowUpCommand.Image.png"); }
        }
    }
}
