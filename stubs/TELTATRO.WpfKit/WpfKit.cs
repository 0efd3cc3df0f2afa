// Stand-in for the Catapult host's TELTATRO.WpfKit: the pane base class and view model helpers.
using System.Windows.Controls;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.WpfKit
{
    public class PaneView : UserControl, IResponder
    {
        public string HelpSystemCSHID { get; set; }

        public virtual bool OnCommand(CommandContext cc) => false;

        public virtual IResponder GetNextResponder() => null;
    }

    public abstract class ViewModelBase : PropertyChangedBase
    {
    }

    public class ValueDescription
    {
        public string Description { get; set; }
        public object Value { get; set; }
    }
}
