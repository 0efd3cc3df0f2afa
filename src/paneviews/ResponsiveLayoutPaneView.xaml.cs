/*
 * Backs the responsive layout pane. On each UI update, the pane follows BoxView.CurrentBoxView. It
 * keeps one BoxViewModel as both its DataContext and its next command responder. Button clicks
 * route the Command stored in the button's Tag through CommandRouter.
 */
namespace TELTATRO.CatapultResponsiveLayoutKit {
  using System.Windows;
  using System.Windows.Controls;

  using TELTATRO.AppKit;
  using TELTATRO.WpfKit;
  using TELTATRO.XmlTextApi;
  using TELTATRO.XmlTextKit;
  using TELTATRO.XmlKit;

  /// <summary>
  /// Interaction logic for ResponsiveLayoutPaneView.xaml
  /// </summary>
  public partial class ResponsiveLayoutPaneView : PaneView, IUIUpdateConsumer, IEditorClosedEventSink {
    // Constants
    public static string CSHID { get { return "Responsive_Layout_Window_Pane"; } }

    // Instance fields
    private BoxViewModel _currentBoxViewModel;

    public ResponsiveLayoutPaneView() {
      InitializeComponent();
      HelpSystemCSHID = CSHID;
    }

    /// <summary>
    /// When a view model exists, commands from the pane reach it before the base responder chain.
    /// </summary>
    public override IResponder GetNextResponder() {
      return _currentBoxViewModel != null ? _currentBoxViewModel : base.GetNextResponder();
    }

    public void InitiateUpdate() {
      BoxView bv = BoxView.CurrentBoxView;

      // The view model is rebuilt only when there is none or the current box view has changed.
      // Otherwise the existing one is reused.
      if (_currentBoxViewModel == null || bv != _currentBoxViewModel.BoxView) {
        RefreshDataContext(bv);
      }

      // A null box view leaves IsEnabled unchanged.
      if (bv != null) IsEnabled = bv.Editor.RootEditor.FindActiveEditor() == bv.Editor;
    }

    public void OnEditorClosed(Editor e) {
    }

    private void DockPanel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
      // When the pane becomes enabled again, it rebinds to whatever box view is current at that
      // moment.
      if ((bool)e.NewValue) {
        RefreshDataContext(BoxView.CurrentBoxView);
      }
    }

    // Routes the command in the button's Tag from the pane, asking whether it is enabled first.
    private void CommandButton_Click(object sender, RoutedEventArgs e) {
      var cc = new CommandContext { Command = (Command)((Button)sender).Tag, FirstResponder = this, InUpdate = true };

      // The first call, with InUpdate true, only fills in cc.Enabled. The command runs on the
      // second call, and only if the router handled the first and reported it enabled.
      if (CommandRouter.TryInvoke(cc) && cc.Enabled) {
        cc.InUpdate = false;
        CommandRouter.TryInvoke(cc);
      }
    }

    private void RefreshDataContext(BoxView bv) {
      BoxViewModel bvm = null;

      // The old view model is disposed before it is replaced. With no box view, DataContext
      // becomes null.
      if (_currentBoxViewModel != null) {
        _currentBoxViewModel.Dispose();
      }

      if (bv != null) {
        bvm = new BoxViewModel(bv);
      }

      DataContext = bvm;
      _currentBoxViewModel = bvm;
    }
  }
}
