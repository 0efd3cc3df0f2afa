/*
 * Gives each responsive layout mode its own command type. A shared base keeps the mode and builds
 * the menu title and tooltip from it, and three parameterless subclasses fix the mode to Mobile,
 * Tablet or Desktop.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;
using System;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public class EditSetLayoutModeCommand : Command
    {
        protected LayoutMode _layoutMode;

        public EditSetLayoutModeCommand(LayoutMode layoutMode)
            : base(layoutMode)
        {
            _layoutMode = layoutMode;
        }

        public override string MenuTitle
        {
            get { return String.Format(S.Get(3, "{0}"), _layoutMode); }
        }

        public override string ToolTipText
        {
            get { return String.Format(S.Get(4, "Switch to {0} layout mode"), _layoutMode); }
        }
    }

    public class EditSetMobileLayoutModeCommand : EditSetLayoutModeCommand
    {
        public EditSetMobileLayoutModeCommand() : base(LayoutMode.Mobile)
        {
        }
    }

    public class EditSetTabletLayoutModeCommand : EditSetLayoutModeCommand
    {
        public EditSetTabletLayoutModeCommand() : base(LayoutMode.Tablet)
        {
        }
    }

    public class EditSetWebLayoutModeCommand : EditSetLayoutModeCommand
    {
        /// <summary>
        /// Despite the Web name, this command is bound to LayoutMode.Desktop, so its title and
        /// tooltip show the Desktop value.
        /// </summary>
        public EditSetWebLayoutModeCommand() : base(LayoutMode.Desktop)
        {
        }
    }
}
