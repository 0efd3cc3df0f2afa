/*
 * Supplies a short "Down" menu title, a fuller tooltip and an image for the move-row-down command.
 * Each read of ImageUrl builds a new Url from a resources path.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class ResponsiveGridMoveRowDownCommand : Command
    {
        public override string MenuTitle
        {
            get { return S.Get(9, "Down"); }
        }

        public override string ToolTipText
        {
            get { return S.Get(10, "Move Row Down"); }
        }

        public override IUrl ImageUrl
        {
            get { return new Url("resources:/Images/ResponsiveGridMoveRowDownCommand.Image.png"); }
        }
    }
}
