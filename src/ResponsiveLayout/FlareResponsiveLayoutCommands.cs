/*
 * Exposes the responsive grid and layout mode commands as static properties so callers can reach
 * them by name. Each getter asks Singleton.FromType for an object of the matching command type and
 * casts it to Command. The call repeats on every read, so any reuse of instances rests on
 * Singleton, not on this class. This class stores nothing and needs no call order.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
    public static class FlareResponsiveLayoutCommands
    {
        public static Command NewRowStyle
        {
            get
            {
                // The explicit cast throws InvalidCastException when the property is read if the
                // returned object is not a Command; every property below follows the same pattern.
                return (Command)Singleton.FromType<ResponsiveGridNewRowStyleCommand>();
            }
        }

        public static Command InsertRow
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridInsertRowCommand>();
            }
        }

        public static Command DeleteRowStyle
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridDeleteRowStyleCommand>();
            }
        }

        public static Command DeleteCell
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridDeleteCellCommand>();
            }
        }

        public static Command AddCell
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridAddCellCommand>();
            }
        }

        public static Command MoveCellRight
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridMoveCellRightCommand>();
            }
        }


        public static Command MoveCellLeft
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridMoveCellLeftCommand>();
            }
        }

        public static Command MoveRowUp
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridMoveRowUpCommand>();
            }
        }

        public static Command MoveRowDown
        {
            get
            {
                return (Command)Singleton.FromType<ResponsiveGridMoveRowDownCommand>();
            }
        }

        /// <summary>
        /// The three layout mode properties differ only in the mode that each subclass constructor
        /// fixes.
        /// </summary>
        public static Command SetMobileLayoutMode
        {
            get
            {
                return (Command)Singleton.FromType<EditSetMobileLayoutModeCommand>();
            }
        }

        public static Command SetTabletLayoutMode
        {
            get
            {
                return (Command)Singleton.FromType<EditSetTabletLayoutModeCommand>();
            }
        }

        public static Command SetWebLayoutMode
        {
            get
            {
                // Despite the Web name, this resolves the command that carries LayoutMode.Desktop.
                return (Command)Singleton.FromType<EditSetWebLayoutModeCommand>();
            }
        }
    }
}
