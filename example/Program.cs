// Does the host's part for the Responsive Layout pane: opens a topic, creates the pane's view model over it
// as ResponsiveLayoutPaneView does, runs the steps given on the command line and saves the topic.
using System;
using System.Globalization;
using System.Linq;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;

namespace TELTATRO.CatapultResponsiveLayoutKit.Example
{
    public static class Program
    {
        /// <summary>
        /// These are the only view model properties a NAME=VALUE step may assign. Any other name
        /// given with a value falls through to Usage, so a new settable property needs adding here
        /// and to the usage text.
        /// </summary>
        private static readonly string[] __settable = { "CurrentStyle", "SelectedColumnWidth", "SelectedColumnOffset", "SelectedColumnCentered", "SelectedRowGutter", "AutoSave" };

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return Usage();
            }

            var boxView = new BoxView(args[0]);
            BoxView.CurrentBoxView = boxView;
            var model = new BoxViewModel(boxView);

            // Steps run in command-line order and the model's state is printed after each one, so
            // a command acts on the selection and values that earlier steps left.
            foreach (string step in args.Skip(1))
            {
                // Only the first '=' splits the step, so "select=//p[@a='b']" gives the name
                // "select" and the whole XPath as value. A step without '=' has a null value.
                int eq = step.IndexOf('=');
                string name = eq < 0 ? step : step.Substring(0, eq);
                string value = eq < 0 ? null : step.Substring(eq + 1);
                // EditStyle is built directly. Any other name is looked up as a public static
                // property of FlareResponsiveLayoutCommands, and a name that is not one, or whose
                // value is not a Command, gives null.
                var command = name == "EditStyle" ? new FormatEditStyleCommand() : typeof(FlareResponsiveLayoutCommands).GetProperty(name)?.GetValue(null) as Command;

                if (name == "select" && value != null)
                {
                    boxView.SetSelection(boxView.CreateSelection(boxView.Document.SelectSingleNode(value), SelectNodeInstruction.KeepExisting));
                }
                else if (command != null && value == null)
                {
                    Invoke(model, command);
                }
                else if (__settable.Contains(name) && value != null)
                {
                    var property = typeof(BoxViewModel).GetProperty(name);
                    // The text is converted to the property's own type with the invariant culture,
                    // so the result does not depend on the machine's locale. Text that cannot be
                    // converted throws instead of reaching Usage.
                    property.SetValue(model, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
                else
                {
                    // An unrecognised step ends the run with code 2 before the save below, so the
                    // topic is left unsaved.
                    return Usage();
                }

                Console.WriteLine("{0}\n  Styles: {1}\n  CurrentStyle: {2}  Medium: {3}\n  SelectedRowStyle: {4}  SelectedRowGutter: {5}\n" +
                    "  SelectedColumnWidth: {6}  SelectedColumnOffset: {7}  SelectedColumnCentered: {8}\n  SelectedCellStyle: {9}  CellActive: {10}",
                    step, string.Join(", ", model.Styles), model.CurrentStyle, model.Medium, model.SelectedRowStyle, model.SelectedRowGutter,
                    model.SelectedColumnWidth, model.SelectedColumnOffset, model.SelectedColumnCentered, model.SelectedCellStyle, model.CellActive);
            }

            // The save is reached only when every step was accepted. Its result is not checked, so
            // the exit code is 0 either way.
            CommandRouter.TryInvoke(boxView, null, new FileSaveCommand(), null);
            return 0;
        }

        // Asks with InUpdate first, as the host does, and runs the command only when it is enabled.
        private static void Invoke(BoxViewModel model, Command command)
        {
            var update = new CommandContext { Command = command, FirstResponder = model, InUpdate = true };
            CommandRouter.TryInvoke(update);

            // Enabled is read back from the update context after routing, so it reflects what the
            // router's handling set on that object.
            if (!update.Enabled)
            {
                // A disabled command only prints this message; the step still counts as handled
                // and later steps go on.
                Console.WriteLine(StringManager.Get(typeof(Program), 2, "{0}: disabled"), command.MenuTitle);
                return;
            }

            // A fresh context without InUpdate performs the command, with the model again as first
            // responder.
            CommandRouter.TryInvoke(new CommandContext { Command = command, FirstResponder = model });
        }

        private static int Usage()
        {
            Console.Error.WriteLine(StringManager.Get(typeof(Program), 1,
                "usage: ResponsiveLayoutExample.exe TOPIC STEP...\n" +
                "  select=XPATH   select that element\n" +
                "  COMMAND        NewRowStyle, InsertRow, DeleteRowStyle, AddCell, DeleteCell, MoveCellLeft, MoveCellRight,\n" +
                "                 MoveRowUp, MoveRowDown, SetMobileLayoutMode, SetTabletLayoutMode, SetWebLayoutMode, EditStyle\n" +
                "  NAME=VALUE     CurrentStyle, SelectedColumnWidth, SelectedColumnOffset, SelectedColumnCentered,\n" +
                "                 SelectedRowGutter, AutoSave"));
            return 2;
        }
    }
}
