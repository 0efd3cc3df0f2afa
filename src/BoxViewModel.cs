/*
 * Keeps a view model in step with the responsive grid row and cell under the current box
 * selection, and writes the user's edits back as CSS editor operations or document tree changes.
 * The constructor hooks the view's SelectionChanged and the layout's ComputedStylesheetUpdated
 * events. A selection change reads the row and cell styles into the Selected* properties. A change
 * to width, offset, centered or gutter flows through OnPropertyChanged into EditGridCellProperty
 * or EditGridRowProperty, which acquire a CSS editor, run an operation and may auto-save. Commands
 * arrive through OnCommand. Dispose unhooks both events and releases the view.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.WpfKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace TELTATRO.CatapultResponsiveLayoutKit
{
  public class BoxViewModel : ViewModelBase, IResponder, IResponderController, IDisposable
  {
    private ObservableCollection<string> _styles;
    private string _medium;
    private string _currentStyle;
    private string _selectedCellCSS;
    private string _selectedCellStyle;
    private string _selectedRowStyle;
    private int _selectedColumnWidth;
    private int _selectedColumnOffset;
    private double _selectedRowGutter;
    private bool _selectedColumnCentered;
    private bool _cellActive;
    private bool _autoSave;
    private BoxView _boxView;
    private BoxSelection _currentSelection;

    /// <summary>
    /// Choices for a cell's column width, 1 through 12, matching the 12 columns used whenever this
    /// class builds a ResponsiveLayoutStyle itself.
    /// </summary>
    static List<ValueDescription> __fluidGridColumns = new List<ValueDescription>() 
    {
      new ValueDescription() { Description = "1", Value = 1 },
      new ValueDescription() { Description = "2", Value = 2 },
      new ValueDescription() { Description = "3", Value = 3 },
      new ValueDescription() { Description = "4", Value = 4 },
      new ValueDescription() { Description = "5", Value = 5 },
      new ValueDescription() { Description = "6", Value = 6 },
      new ValueDescription() { Description = "7", Value = 7 },
      new ValueDescription() { Description = "8", Value = 8 },
      new ValueDescription() { Description = "9", Value = 9 },
      new ValueDescription() { Description = "10", Value = 10 },
      new ValueDescription() { Description = "11", Value = 11 },
      new ValueDescription() { Description = "12", Value = 12 }
    };

    /// <summary>
    /// Choices for a cell's column offset, 0 through 12; unlike widths, an offset of zero is
    /// allowed.
    /// </summary>
    static List<ValueDescription> __fluidGridOffsets = new List<ValueDescription>()
    {
      new ValueDescription() { Description = "0", Value = 0 },
      new ValueDescription() { Description = "1", Value = 1 },
      new ValueDescription() { Description = "2", Value = 2 },
      new ValueDescription() { Description = "3", Value = 3 },
      new ValueDescription() { Description = "4", Value = 4 },
      new ValueDescription() { Description = "5", Value = 5 },
      new ValueDescription() { Description = "6", Value = 6 },
      new ValueDescription() { Description = "7", Value = 7 },
      new ValueDescription() { Description = "8", Value = 8 },
      new ValueDescription() { Description = "9", Value = 9 },
      new ValueDescription() { Description = "10", Value = 10 },
      new ValueDescription() { Description = "11", Value = 11 },
      new ValueDescription() { Description = "12", Value = 12 }
    };

    public BoxView BoxView
    {
      get { return _boxView; }
    }

    public static IEnumerable<ValueDescription> FluidGridColumns
    {
      get
      {
        return __fluidGridColumns;
      }
    }

    public static IEnumerable<ValueDescription> FluidGridOffsets
    {
      get
      {
        return __fluidGridOffsets;
      }
    }

    /// <summary>
    /// Created on first read, so callers and the constructor can use Styles without a null check.
    /// </summary>
    public ObservableCollection<string> Styles
    {
      get
      {
        if (_styles == null)
        {
          _styles = new ObservableCollection<string>();
        }
        return _styles;
      }
    }

    public string CurrentStyle
    {
      get { return _currentStyle; }
      set { SetProperty(ref _currentStyle, value); }
    }

    public string SelectedCellStyle
    {
      get { return _selectedCellStyle; }
      set { SetProperty(ref _selectedCellStyle, value); }
    }

    public string SelectedCellCSS
    {
      get { return _selectedCellCSS; }
      set { SetProperty(ref _selectedCellCSS, value); }
    }

    public int SelectedColumnWidth
    {
      get { return _selectedColumnWidth; }
      set { SetProperty(ref _selectedColumnWidth, value); }
    }

    public int SelectedColumnOffset
    {
      get { return _selectedColumnOffset; }
      set { SetProperty(ref _selectedColumnOffset, value); }
    }

    public bool SelectedColumnCentered
    {
      get { return _selectedColumnCentered; }
      set { SetProperty(ref _selectedColumnCentered, value); }
    }

    public string SelectedRowStyle
    {
      get { return _selectedRowStyle; }
      set { SetProperty(ref _selectedRowStyle, value); }
    }

    public double SelectedRowGutter
    {
      get { return _selectedRowGutter; }
      set { SetProperty(ref _selectedRowGutter, value); }
    }

    public bool CellActive
    {
      get { return _cellActive; }
      set { SetProperty(ref _cellActive, value); }
    }

    public bool AutoSave
    {
      get { return _autoSave; }
      set { SetProperty(ref _autoSave, value); }
    }

    /// <summary>
    /// Falls back to "web" when no medium has been set or the layout reported null;
    /// SelectStyleCssEditor reads the field directly and does not see this fallback.
    /// </summary>
    public string Medium
    {
      get { return _medium ?? "web"; }
      set { SetProperty(ref _medium, value); }
    }
    
    /// <summary>
    /// Resolved through _boxView on every access, so it cannot be used after Dispose has set
    /// _boxView to null.
    /// </summary>
    private CssComputedStylesheet Stylesheet
    {
      get { return _boxView.CurrentLayout.Stylesheet; }
    }

    /// <summary>
    /// Written as the Comment property of a newly created row style rule in AddCopyRuleChange, so
    /// the new style shows a description in the stylesheet.
    /// </summary>
    private string _customRowStyleDescription = S.Get(63, @"This is a custom responsive layout row style (div class) in your stylesheet. To provide your own description for this style: (1) Open the stylesheet; (2) Find and select the div class with this name; and (3) In the Comment field, replace this text with your own. For more information on adding comments to styles, see the online Help.");

    /// <summary>
    /// The order matters: the selection is captured before RefreshGridRowStyles, and CurrentStyle
    /// takes the first style found. AutoSave starts on, and Medium is copied from the layout
    /// settings.
    /// </summary>
    public BoxViewModel(BoxView boxView)
    {
      _boxView = boxView;
      _boxView.SelectionChanged += _boxView_SelectionChanged;
      _boxView.CurrentLayout.ComputedStylesheetUpdated += CurrentLayout_ComputedStylesheetUpdated;
      _currentSelection = _boxView.BoxSelection;
      RefreshGridRowStyles();

      if (Styles.Count > 0)
      {
        CurrentStyle = Styles[0];
      }

      AutoSave = true;
      Medium = BoxView.CurrentLayout.Settings.Medium;
    }

    /// <summary>
    /// Detaches from the same two events the constructor subscribed to. Clearing _boxView makes a
    /// second call do nothing.
    /// </summary>
    public void Dispose()
    {
      if (_boxView != null)
      {
        _boxView.CurrentLayout.ComputedStylesheetUpdated -= CurrentLayout_ComputedStylesheetUpdated;
        _boxView.SelectionChanged -= _boxView_SelectionChanged;
        _boxView = null;
      }
    }

    /// <summary>
    /// This view model answers commands first. Anything it does not handle passes on to the box
    /// view returned by GetNextResponder.
    /// </summary>
    public IResponder GetFirstResponder()
    {
      return this;
    }

    public IResponder GetNextResponder()
    {
      return BoxView;
    }

    public void UpdateUI()
    {
    }

    /// <summary>
    /// After the stylesheet is recomputed, the row style list and the medium are reloaded.
    /// CurrentStyle is re-announced so bound views re-read it, even when its value did not change.
    /// </summary>
    private void CurrentLayout_ComputedStylesheetUpdated(object sender, EventArgs e)
    {
      RefreshGridRowStyles();
      Medium = BoxView.CurrentLayout.Settings.Medium;
      ExecutePropertyChanged("CurrentStyle");
    }

    /// <summary>
    /// Rereads the row and cell under the new selection. When nothing is selected, the Selected*
    /// values are left as they were and only CellActive is cleared.
    /// </summary>
    private void _boxView_SelectionChanged(object sender, EventArgs e)
    {
      _currentSelection = _boxView.BoxSelection;

      bool gridSelected = false;
      int position = -1;

      var box = _currentSelection.PrimarySameDepthBlockBox;

      if (box != null)
      {
        // position is the zero-based index of the selected cell within its row, or -1 when the box
        // is not inside a cell.
        var layoutStyle = ResponsiveLayoutStyle.AcquireRowLayoutStyle(box.SourceNode, Stylesheet, out position);
        ResponsiveLayoutCellStyle cellStyle = null;

        if (layoutStyle != null)
        {
          gridSelected = true;
          // Cell styles are numbered from one, so position 2 (the third cell) looks up N = 3.
          cellStyle = layoutStyle.FindCellStyleByN(position + 1);
        }

        // These setters raise property changes that reach EditGridCellProperty and
        // EditGridRowProperty. The values come from the same styles they compare against, so the
        // equality checks there stop any write.
        SetRowProperties(layoutStyle);
        SetCellProperties(cellStyle);
      }
      
      CellActive = gridSelected && (position != -1);
    }

    /// <summary>
    /// Turns UI edits of the four grid properties into stylesheet edits. Those edits run before
    /// base.OnPropertyChanged notifies listeners.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName)
    {
      if (propertyName == nameof(SelectedColumnWidth))
      {
        EditGridCellProperty(SelectedColumnWidth, GridProperties.CellWidth);
      }

      if (propertyName == nameof(SelectedColumnOffset))
      {
        EditGridCellProperty(SelectedColumnOffset, GridProperties.CellOffset);
      }

      if (propertyName == nameof(SelectedColumnCentered))
      {
        EditGridCellProperty(SelectedColumnCentered, GridProperties.CellCentered);
      }

      if (propertyName == nameof(SelectedRowGutter))
      {
        EditGridRowProperty(SelectedRowGutter, GridProperties.GutterWidth);
      }

      base.OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// value must be an int for CellWidth and CellOffset and a bool for CellCentered, because the
    /// casts below unbox it to exactly those types. A write happens only when the box sits in a
    /// grid cell and the row's stylesheet is editable.
    /// </summary>
    public void EditGridCellProperty(object value, GridProperties prop)
    {
      var box = _currentSelection?.PrimarySameDepthBlockBox;

      if (box == null)
      {
        return;
      }

      int position = -1;
      XmlNode node = box.SourceNode;
      var layoutStyle = ResponsiveLayoutStyle.AcquireRowLayoutStyle(node, Stylesheet, out position);

      // A negative position means the selected box is not a cell of a grid row, so there is
      // nothing to edit.
      if (position < 0)
      {
        return;
      }

      var cellStyle = layoutStyle.FindCellStyleByN(position + 1);
      IUrl url = null;
      // Picks, from the layout's editable stylesheets, the one that defines the row's grid
      // property; the cell rule is written into that same file.
      var cssStylesheet = layoutStyle.FindEditableStylesheet(ResponsiveLayoutStyle.GRID_ROW_PROPERTY, CollectEditableStylesheets());

      if (cssStylesheet != null)
      {
        // url is set only when something must change: the cell has no rule yet, or the requested
        // value differs from the stored one. For example, width 4 in the rule and 6 chosen sets
        // url; re-applying 4 leaves it null and no operation runs.
        if (cellStyle == null ||
            (prop == GridProperties.CellOffset && cellStyle.CellOffset != (int) value) ||
            (prop == GridProperties.CellWidth && cellStyle.CellWidth != (int)value) ||
            (prop == GridProperties.CellCentered && cellStyle.CellCentered != (bool)value))
        {
          url = cssStylesheet.SourceUrl;
        }
      }
      
      if (url != null)
      {
        var cssEditor = _boxView.AcquireCssEditor(url);

        if (cssEditor != null)
        {
          // Creates the nth cell rule in memory so the first edit of an unstyled cell has a rule
          // to write into.
          if (cellStyle == null)
          {
            cellStyle = layoutStyle.AddCellStyle(position + 1);
          }

          // The new value goes into the in-memory cell style first. Every CSS property of the cell
          // is then emitted, so the whole rule is rewritten, not just the changed declaration.
          if (prop == GridProperties.CellOffset)
          {
            cellStyle.CellOffset = (int) value;
          }
          else
          {
            if (prop == GridProperties.CellWidth)
            {
              cellStyle.CellWidth = (int) value;
            }
            else
            {
              if (prop == GridProperties.CellCentered)
              {
                cellStyle.CellCentered = (bool)value;
              }
            }
          }

          var op = cssEditor.StartOperation(string.Format(S.Get(61, @"Set Responsive Grid {0}"), prop.ToDescription()));
          
          foreach (var pair in cellStyle.ToCssProperties())
          {
            // Each property is set under the computed stylesheet's medium, on the cell rule's
            // primary selector.
            op.AddChange(new SetPropertyCssEditorChange(Stylesheet.Medium, cellStyle.Rule.PrimarySelector, pair.Key, pair.Value));
          }

          op.Run();
          // Saving happens only when AutoSave is on; the save command is routed to the CSS editor.
          TryAutoSave(cssEditor);
        }
      }
    }

    /// <summary>
    /// Only GutterWidth is handled here; any other prop leaves url null, so nothing is written. The
    /// new gutter is stored on the in-memory layout style before the editor is acquired.
    /// </summary>
    public void EditGridRowProperty(double value, GridProperties prop)
    {
      var box = _currentSelection?.PrimarySameDepthBlockBox;

      if (box == null)
      {
        return;
      }

      int position = -1;
      XmlNode node = box.SourceNode;
      var layoutStyle = ResponsiveLayoutStyle.AcquireRowLayoutStyle(node, Stylesheet, out position);

      if (position < 0)
      {
        return;
      }
      
      IUrl url = null;
      var cssStylesheet = layoutStyle.FindEditableStylesheet(ResponsiveLayoutStyle.GRID_ROW_PROPERTY, CollectEditableStylesheets());

      if (cssStylesheet != null)
      {
        if (prop == GridProperties.GutterWidth && layoutStyle.GutterWidth != value)
        {
          url = cssStylesheet.SourceUrl;
          layoutStyle.GutterWidth = value;
        }
      }

      if (url != null)
      {
        var cssEditor = _boxView.AcquireCssEditor(url);

        if (cssEditor != null)
        {
          var op = cssEditor.StartOperation(string.Format(S.Get(62, @"Set Responsive Grid {0}"), prop.ToDescription()));
        
          foreach (var pair in layoutStyle.ToProperties(prop))
          {
            // A null medium is passed, and the selector comes from ToSelectorItem for the property
            // being set.
            op.AddChange(new SetPropertyCssEditorChange(null, layoutStyle.ToSelectorItem(prop), pair.Key, pair.Value));
          }

          op.Run();
          TryAutoSave(cssEditor);
        }
      }
    }

    /// <summary>
    /// Rebuilds Styles from the selector strings of every rule with the grid row property, across
    /// all editable stylesheets. AddUnique drops duplicates, such as the same selector in two
    /// files. Nothing happens while the computed stylesheet is null.
    /// </summary>
    private void RefreshGridRowStyles()
    {
      if (Stylesheet != null)
      {
        Styles.Clear();

        List<CssRulesetItem> allItems = new List<CssRulesetItem>();
        
        foreach (Url url in CollectEditableStylesheets())
        {
          var stylesheet = GetStylesheet(url);

          if (stylesheet != null)
          {
            allItems.AddRange(stylesheet.FindAllRulesWithProperty(ResponsiveLayoutStyle.GRID_ROW_PROPERTY));
          }
        }

        foreach (var rule in allItems)
        {
          Styles.AddUnique(rule.SelectorString);
        }

        // CurrentStyle is kept if it still exists and otherwise moves to the first style. With no
        // styles at all it keeps its old value.
        if (!Styles.Contains(CurrentStyle) && Styles.Any())
        {
          CurrentStyle = Styles.First();
        }
      }
    }

    /// <summary>
    /// Returns an empty list once _boxView has been cleared by Dispose.
    /// </summary>
    private UrlList CollectEditableStylesheets()
    {
      UrlList urlList = new UrlList();

      if (_boxView != null)
      {
        _boxView.CurrentLayout.CollectAllEditableStylesheets(urlList);
      }

      return urlList;
    }

    /// <summary>
    /// Prefers the copy already held by the computed stylesheet. Otherwise it returns a new
    /// CssStylesheet on which TryLoad has been called with the url.
    /// </summary>
    private CssStylesheet GetStylesheet(IUrl stylesheetUrl)
    {
      CssStylesheet cssStylesheet = null;

      if (Stylesheet != null)
      {
        cssStylesheet = Stylesheet.FindStylesheet(stylesheetUrl);
      }

      if (cssStylesheet == null)
      {
        cssStylesheet = new CssStylesheet();
        cssStylesheet.TryLoad(stylesheetUrl);
      }

      return cssStylesheet;
    }
    
    /// <summary>
    /// With no row, the style is cleared and the gutter reset to 0. The edit that change triggers
    /// returns early, because the selection is not inside a grid cell.
    /// </summary>
    private void SetRowProperties(ResponsiveLayoutStyle layoutStyle)
    {
      if (layoutStyle != null)
      {
        SelectedRowStyle = layoutStyle.SelectorString;
        SelectedRowGutter = layoutStyle.GutterWidth;
      }
      else
      {
        SelectedRowStyle = null;
        SelectedRowGutter = 0;
      }
    }

    /// <summary>
    /// With no cell style, only the CSS text and selector are cleared. Width, offset and centered
    /// keep their previous values, so no cell edit is triggered from here.
    /// </summary>
    private void SetCellProperties(ResponsiveLayoutCellStyle cellStyle)
    {
      if (cellStyle != null)
      {
        SelectedColumnWidth = cellStyle.CellWidth;
        SelectedColumnOffset = cellStyle.CellOffset;
        SelectedColumnCentered = cellStyle.CellCentered;
        SelectedCellCSS = cellStyle.ToCssString();
        SelectedCellStyle = cellStyle.SelectorString;
      }
      else
      {
        SelectedCellCSS = null;
        SelectedCellStyle = null;
      }
    }
    
    /// <summary>
    /// Short-circuits when AutoSave is off. Otherwise the result is whether the FileSaveCommand
    /// routed to responder succeeded, which callers such as the new row style command test.
    /// </summary>
    private bool TryAutoSave(IResponder responder)
    {
      return AutoSave &&
             CommandRouter.TryInvoke(responder, this, new FileSaveCommand(), null);
    }

    #region Commands
    
    /// <summary>
    /// Each check stands alone, so success comes from the last handler that matched. An
    /// unrecognised command returns false. Only a successful command is marked as allowed in a
    /// macro.
    /// </summary>
    public bool OnCommand(CommandContext cc)
    {
      bool success = false;

      if (cc.Command is ResponsiveGridNewRowStyleCommand)
      {
        success = OnResponsiveGridNewRowStyleCommand(cc);
      }

      if (cc.Command is ResponsiveGridInsertRowCommand)
      {
        success = OnResponsiveGridInsertRowCommand(cc);

      }

      if (cc.Command is ResponsiveGridDeleteRowStyleCommand)
      {
        success = OnResponsiveGridDeleteRowStyleCommand(cc);
      }

      if (cc.Command is ResponsiveGridAddCellCommand)
      {
        success = OnResponsiveGridAddCellCommand(cc);
      }

      if (cc.Command is ResponsiveGridDeleteCellCommand)
      {
        success = OnResponsiveGridDeleteCellCommand(cc);
      }

      if (cc.Command is ResponsiveGridMoveCellLeftCommand)
      {
        success = OnResponsiveGridMoveCellLeftCommand(cc);
      }

      if (cc.Command is ResponsiveGridMoveCellRightCommand)
      {
        success = OnResponsiveGridMoveCellRightCommand(cc);
      }

      if (cc.Command is ResponsiveGridMoveRowUpCommand)
      {
        success = OnResponsiveGridMoveRowUpCommand(cc);
      }

      if (cc.Command is ResponsiveGridMoveRowDownCommand)
      {
        success = OnResponsiveGridMoveRowDownCommand(cc);
      }

      if (cc.Command is FormatEditStyleCommand)
      {
        success = OnFormatEditStyleCommand(cc);
      }

      if (cc.Command is EditSetLayoutModeCommand)
      {
        success = OnEditSetLayoutModeCommand(cc);
      }

      if (success)
      {
        cc.CanMacro = true;
      }

      return success;
    }

    /// <summary>
    /// While commands are being updated, this one is always enabled. When run, it stops if the
    /// layout has no user stylesheet links. Otherwise it asks for a class name, adds a div rule for
    /// it, and can copy a template rule's declarations for the default, tablet and mobile media.
    /// </summary>
    protected bool OnResponsiveGridNewRowStyleCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = true;
        return true;
      }

      string className = null;
      IUrl selectedStylesheet = null;
      CssRulesetItem selectedTemplateRule = null;

      if (_boxView.CurrentLayout.ComputeUserStylesheetLinks(true).Count == 0)
      {
        _boxView.NotifyNoStylesheet();
        cc.Aborted = true;
        return true;
      }

      using (var dialog = new NewRowStyleDialog())
      {
        dialog.BoxView = _boxView;
        dialog.Run(_boxView.Editor);

        if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK)
        {
          className = dialog.ClassName;
          selectedStylesheet = dialog.SelectedStylesheet;
          selectedTemplateRule = dialog.SelectedTemplateRule;
        }
      }

      // A cancelled dialog or an empty class name leaves className empty, and nothing is added.
      if (!string.IsNullOrEmpty(className))
      {
        var stylesheet = GetStylesheet(selectedStylesheet);

        if (stylesheet != null)
        {
          var newRuleItem = stylesheet.AddRule(null, "div", className);
          var cssEditor = _boxView.AcquireCssEditor(selectedStylesheet);

          if (cssEditor == null)
          {
            return true;
          }

          var op = cssEditor.StartOperation(S.Get(64, "Add ") + newRuleItem.SelectorString);

          if (selectedTemplateRule != null)
          {
            // A null medium stands for the default rules, outside the tablet and mobile media.
            List<string> mediums = new List<string>() { null, "tablet", "mobile" };

            foreach (string medium in mediums)
            {
              var rules = Stylesheet.FindAllRules(medium, selectedTemplateRule.PrimarySelector);
              AddCopyRuleChange(op, rules, newRuleItem.SelectorString, medium);
            }
          }

          op.Run();
          SelectStyleCssEditor(cssEditor, newRuleItem.SelectorString);

          // CurrentStyle moves to the new row style only when the auto-save call succeeds.
          if (TryAutoSave(cssEditor))
          {
            CurrentStyle = newRuleItem.SelectorString;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Inserts a new grid row of CurrentStyle after the row that holds the selection. Each of its
    /// cell styles gets a div containing a numbered paragraph, for example "Cell 1" through "Cell
    /// 3" for three cell styles. Needs a selected box and a current style.
    /// </summary>
    protected bool OnResponsiveGridInsertRowCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = (_currentSelection != null) &&
                     (_currentSelection.PrimarySameDepthBlockBox != null) &&
                     (CurrentStyle != null);
        return true;
      }

      var node = _currentSelection.PrimarySameDepthBlockBox.SourceNode;

      if (node.ParentNode == null)
      {
        return true;
      }

      XmlNode newRowNode = null;
      // The layout style is built from the chosen selector and a 12-column grid; only its tag,
      // class and cell styles are used here.
      ResponsiveLayoutStyle layoutStyle = new ResponsiveLayoutStyle(CurrentStyle, Stylesheet, 12);
      XmlNode nextRowNode = FindNextRowNode(node);
      
      // When the selection is inside a row, the new row goes right after that row. Otherwise it
      // goes after the nearest enclosing table, or after the selected node itself.
      if (nextRowNode != null)
      {
        newRowNode = XmlDocumentWrapper.CreateElement(nextRowNode.OwnerDocument, layoutStyle.PrimaryTag, nextRowNode.NamespaceURI);
        nextRowNode.Insert(InsertWhere.After, newRowNode);
      }
      else
      {
        XmlNode tableNode = node.LookupAncestor("table");

        if (tableNode != null)
        {
          node = tableNode;
        }

        newRowNode = XmlDocumentWrapper.CreateElement(node.OwnerDocument, layoutStyle.PrimaryTag, node.NamespaceURI);
        node.Insert(InsertWhere.After, newRowNode);
      }

      newRowNode.AddClass(layoutStyle.PrimaryClass);

      int n = 0;

      foreach (var cellStyle in layoutStyle.CellStyles)
      {
        newRowNode.AddChild("div").AddChild("p").InnerText = string.Format("Cell {0}", ++n);
      }

      // The new row is already in the tree, and the insert change records it at its current child
      // index so the box view picks it up.
      var op = _boxView.StartOperation(cc.OperationName);
      _boxView.ChangeTracker.AddInsertNodeChange(op, _boxView.TrackChanges, newRowNode.ParentNode, newRowNode, newRowNode.GetChildIndex(), true, SelectNodeInstruction.KeepExisting);
      op.Run();

      return true;
    }

    /// <summary>
    /// Removes every rule for the current row style's tag and class, in the default medium and in
    /// the tablet and mobile media, in one CSS editor operation.
    /// </summary>
    protected bool OnResponsiveGridDeleteRowStyleCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = (_currentStyle != null);
        return true;
      }

      ResponsiveLayoutStyle layoutStyle = new ResponsiveLayoutStyle(_currentStyle, Stylesheet, 12);
      var cssStylesheet = layoutStyle.FindEditableStylesheet(ResponsiveLayoutStyle.GRID_ROW_PROPERTY, CollectEditableStylesheets());

      if (cssStylesheet != null)
      {
        var cssEditor = _boxView.AcquireCssEditor(cssStylesheet.SourceUrl);

        if (cssEditor != null)
        {
          // Switching to the editor's own stylesheet makes the removed rule items belong to the
          // document the editor changes.
          cssStylesheet = cssEditor.Document.Stylesheet;
          var op = cssEditor.StartOperation(string.Format(S.Get(65, "Remove Row Layout {0}"), layoutStyle.SelectorString));
          List<CssRulesetItem> ruleItems = cssStylesheet.FindAllRules(layoutStyle.PrimaryTag, layoutStyle.PrimaryClass);
          
          foreach (string medium in new List<string>() { "tablet", "mobile" })
          {
            ruleItems.AddRange(cssStylesheet.FindAllRules(medium, layoutStyle.PrimaryTag, layoutStyle.PrimaryClass));
          }

          foreach (var ruleItem in ruleItems)
          {
            op.AddChange(new RemoveRuleCssEditorChange(ruleItem));
          }

          op.Run();
          TryAutoSave(cssEditor);
        }
      }

      return true;
    }

    /// <summary>
    /// The row layout is looked up before the InUpdate check because the enabled state depends on
    /// the cell position. When run, Yes also removes the cell's style and renumbers the rules after
    /// it, No removes only the cell node, and Cancel does nothing.
    /// </summary>
    protected bool OnResponsiveGridDeleteCellCommand(CommandContext cc)
    {
      int position = -1;
      var box = _boxView.BoxSelection?.PrimarySameDepthBlockBox;
      var layoutStyle = (box != null) ? ResponsiveLayoutStyle.AcquireRowLayoutStyle(box.SourceNode, Stylesheet, out position) : null;

      if (cc.InUpdate)
      {
        cc.Enabled = (_currentStyle != null) && (position > -1);
        return true;
      }
      
      var cellStyle = layoutStyle.FindCellStyleByN(position + 1);

      // A cell with no style of its own is not removed by this command.
      if (cellStyle != null)
      {
        _boxView.UA.Format(S.Get(66, "Would you like to update {0} in the stylesheet?\n\nClick Yes to delete this cell and also update the stylesheet.  Please note this will affect all other rows using this style.\n\nClick No to just delete this cell."), layoutStyle.SelectorString);
        var result = _boxView.UA.ConfirmYesNoCancel();

        if (result == System.Windows.Forms.DialogResult.Cancel)
        {
          return true;
        }
        
        if (result == System.Windows.Forms.DialogResult.Yes)
        {
          RunRemoveCellStyleOperation(cellStyle);
        }

        var op = _boxView.StartOperation(cc.OperationName);
        _boxView.ChangeTracker.AddRemoveNodeChange(op, _boxView.TrackChanges, cellStyle.SourceNode, false, true, SelectNodeInstruction.KeepExisting);
        op.Run();
      }
      
      return true;
    }

    /// <summary>
    /// Appends a cell to the selected row. The paragraph is numbered by the row's child count after
    /// the append; a row with three cells gets "Cell 4". If no rule exists for that cell number,
    /// one with the default width is written for all three media.
    /// </summary>
    protected bool OnResponsiveGridAddCellCommand(CommandContext cc)
    {
      int position = -1;
      var box = _boxView.BoxSelection?.PrimarySameDepthBlockBox;
      var layoutStyle = (box != null) ? ResponsiveLayoutStyle.AcquireRowLayoutStyle(box.SourceNode, Stylesheet, out position) : null;

      if (cc.InUpdate)
      {
        cc.Enabled = (layoutStyle != null);
        return true;
      }
      
      var node = layoutStyle.SourceNode;
      var newNode = node.AddChild("div");
      newNode.AddChild("p").InnerText = string.Format("Cell {0}", node.ChildNodes.Count);
      var index = newNode.GetChildIndex();

      var op = _boxView.StartOperation(cc.OperationName);
      _boxView.ChangeTracker.AddInsertNodeChange(op, _boxView.TrackChanges, node, newNode, node.ChildNodes.Count);
      op.Run();
       
      // index is zero-based, so the new cell's style number is index + 1.
      var cellStyle = layoutStyle.FindCellStyleByN(index + 1);

      if (cellStyle == null)
      {
        var cssStylesheet = layoutStyle.FindEditableStylesheet(ResponsiveLayoutStyle.GRID_ROW_PROPERTY, CollectEditableStylesheets());
        var cssEditor = (cssStylesheet != null) ? _boxView.AcquireCssEditor(cssStylesheet.SourceUrl) : null;

        if (cssEditor != null)
        {
          cellStyle = layoutStyle.AddCellStyle(index + 1);
          cellStyle.CellWidth = ResponsiveLayoutCellStyle.DefaultCellWidth;

          List<string> mediums = new List<string>() { null, "tablet", "mobile" };

          op = cssEditor.StartOperation(string.Format(S.Get(67, "Set Responsive Grid {0}"), GridProperties.CellWidth.ToDescription()));
          
          foreach (string medium in mediums)
          {
            foreach (var pair in cellStyle.ToCssProperties())
            {
              op.AddChange(new SetPropertyCssEditorChange(medium, cellStyle.Rule.PrimarySelector, pair.Key, pair.Value));
            }
          }

          op.Run();
          // Selects the new cell rule in the CSS editor so it can be edited straight away.
          cssEditor.ViewModel.SelectedSelector = cellStyle.SelectorString;
          TryAutoSave(cssEditor);          
        }
      }

      return true;
    }
    
    /// <summary>
    /// Enabled only while a cell style is selected. It opens the CSS editor for the stylesheet that
    /// defines CurrentStyle's row property, selects the cell's selector and brings that editor to
    /// the front.
    /// </summary>
    bool OnFormatEditStyleCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = (SelectedCellStyle != null);
        return true;
      }

      ResponsiveLayoutStyle layoutStyle = new ResponsiveLayoutStyle(_currentStyle, Stylesheet, 12);
      var cssStylesheet = layoutStyle.FindEditableStylesheet(ResponsiveLayoutStyle.GRID_ROW_PROPERTY, CollectEditableStylesheets());

      if (cssStylesheet != null)
      {
        var cssEditor = _boxView.AcquireCssEditor(cssStylesheet.SourceUrl);

        if (cssEditor != null)
        {
          SelectStyleCssEditor(cssEditor, SelectedCellStyle);
          cssEditor.BringEditorToFront(true);
        }
      }
      
      return true;
    }

    /// <summary>
    /// Maps the command's argument, compared without regard to case, to a view layout command: the
    /// Desktop mode name gives the web view, and "mobile" and "tablet" give their own views. The
    /// command is then sent to the box view as first responder.
    /// </summary>
    private bool OnEditSetLayoutModeCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = true;
        return true;
      }

      var cmd = new CommandContext();
      
      if (string.Equals(cc.Command.DefaultArgument.ToString(), LayoutMode.Desktop.ToString(), StringComparison.InvariantCultureIgnoreCase))
      {
        cmd.Command = new ViewLayoutWebCommand();
      }
      else if (string.Equals(cc.Command.DefaultArgument.ToString(), "mobile", StringComparison.InvariantCultureIgnoreCase))
      {
        cmd.Command = new ViewLayoutMobileCommand();
      }
      else if (string.Equals(cc.Command.DefaultArgument.ToString(), "tablet", StringComparison.InvariantCultureIgnoreCase))
      {
        cmd.Command = new ViewLayoutTabletCommand();
      }

      cmd.FirstResponder = _boxView;
      return CommandRouter.TryInvoke(cmd);
    }

    /// <summary>
    /// Enabled only when the selected cell is not the first (position &gt; 0). The cell is removed
    /// and reinserted one slot earlier, with both changes run together in a single operation.
    /// </summary>
    private bool OnResponsiveGridMoveCellLeftCommand(CommandContext cc)
    {
      int position = -1;
      ResponsiveLayoutStyle layoutStyle = null;
      var box = _boxView.BoxSelection?.PrimarySameDepthBlockBox;

      if (box != null)
      {
        layoutStyle = ResponsiveLayoutStyle.AcquireRowLayoutStyle(box.SourceNode, Stylesheet, out position);
      }

      if (cc.InUpdate)
      {
        cc.Enabled = (layoutStyle != null) && (position > 0);
        return true;
      }

      var cellNode = layoutStyle.SourceNode.ChildNodes[position];
      var op = _boxView.StartOperation(cc.OperationName);
      _boxView.ChangeTracker.AddRemoveNodeChange(op, _boxView.TrackChanges, cellNode);
      _boxView.ChangeTracker.AddInsertNodeChange(op, _boxView.TrackChanges, layoutStyle.SourceNode, cellNode, position - 1, true, SelectNodeInstruction.KeepExisting);
      op.Run();
      
      return true;
    }

    /// <summary>
    /// Enabled only when the cell is not the last; with four children, positions 0 to 2 can move
    /// right and position 3 cannot. The cell is reinserted at position + 1.
    /// </summary>
    private bool OnResponsiveGridMoveCellRightCommand(CommandContext cc)
    {
      int position = -1;
      ResponsiveLayoutStyle layoutStyle = null;
      var box = _boxView.BoxSelection?.PrimarySameDepthBlockBox;

      if (box != null)
      {
        layoutStyle = ResponsiveLayoutStyle.AcquireRowLayoutStyle(box.SourceNode, Stylesheet, out position);
      }

      if (cc.InUpdate)
      {
        cc.Enabled = (layoutStyle != null) && (position > -1) && (position < layoutStyle.SourceNode.ChildNodes.Count - 1);
        return true;
      }

      var cellNode = layoutStyle.SourceNode.ChildNodes[position];
      var op = _boxView.StartOperation(cc.OperationName);
      _boxView.ChangeTracker.AddRemoveNodeChange(op, _boxView.TrackChanges, cellNode);
      _boxView.ChangeTracker.AddInsertNodeChange(op, _boxView.TrackChanges, layoutStyle.SourceNode, cellNode, position + 1, true, SelectNodeInstruction.KeepExisting);
      op.Run();
      
      return true;
    }

    /// <summary>
    /// Here position is the row's index among its parent's children; the cell index from the lookup
    /// is ignored. Moving the row up needs an index above 0.
    /// </summary>
    private bool OnResponsiveGridMoveRowUpCommand(CommandContext cc)
    {
      ResponsiveLayoutStyle layoutStyle = null;
      var box = _boxView.BoxSelection?.PrimarySameDepthBlockBox;
      XmlNode node = null;
      int position = -1;

      if (box != null)
      {
        int dummy;
        layoutStyle = ResponsiveLayoutStyle.AcquireRowLayoutStyle(box.SourceNode, Stylesheet, out dummy);
        node = layoutStyle?.SourceNode;
        position = (node != null) ? node.GetChildIndex() : -1;
      }

      if (cc.InUpdate)
      {
        cc.Enabled = (node != null) && (node.ParentNode != null) && (position > 0);
        return true;
      }

      var op = _boxView.StartOperation(cc.OperationName);
      _boxView.ChangeTracker.AddRemoveNodeChange(op, _boxView.TrackChanges, node);
      _boxView.ChangeTracker.AddInsertNodeChange(op, _boxView.TrackChanges, node.ParentNode, node, position - 1);
      op.Run();
      // Re-selects the originally selected box's node after the move, so the selection follows the
      // moved row.
      var selection = _boxView.CreateSelection(box.SourceNode, SelectNodeInstruction.KeepExisting) as BoxSelection;
      _boxView.SetSelection(selection);
      return true;
    }

    /// <summary>
    /// Mirror of moving up: the row must have a following sibling (index below child count minus 1)
    /// and is reinserted one slot later.
    /// </summary>
    private bool OnResponsiveGridMoveRowDownCommand(CommandContext cc)
    {
      ResponsiveLayoutStyle layoutStyle = null;
      var box = _boxView.BoxSelection?.PrimarySameDepthBlockBox;
      XmlNode node = null;
      int position = -1;

      if (box != null)
      {
        int dummy;
        layoutStyle = ResponsiveLayoutStyle.AcquireRowLayoutStyle(box.SourceNode, Stylesheet, out dummy);
        node = layoutStyle?.SourceNode;
        position = (node != null) ? node.GetChildIndex() : -1;
      }

      if (cc.InUpdate)
      {
        cc.Enabled = (node != null) && (node.ParentNode != null) && (position > -1) && (position < node.ParentNode.ChildNodes.Count - 1);
        return true;
      }

      var op = _boxView.StartOperation(cc.OperationName);
      _boxView.ChangeTracker.AddRemoveNodeChange(op, _boxView.TrackChanges, node);
      _boxView.ChangeTracker.AddInsertNodeChange(op, _boxView.TrackChanges, node.ParentNode, node, position + 1);
      op.Run();
      var selection = _boxView.CreateSelection(box.SourceNode, SelectNodeInstruction.KeepExisting) as BoxSelection;
      _boxView.SetSelection(selection);
      return true;
    }
     
    #endregion

    #region Helpers
    #region Complicated Helpers

    /// <summary>
    /// Walks from node up through its ancestors and returns the first one, possibly node itself,
    /// that has the grid row property in the computed stylesheet. Returns null when the root is
    /// reached without a match.
    /// </summary>
    private XmlNode FindNextRowNode(XmlNode node)
    {
      if (Stylesheet.Lookup(node, ResponsiveLayoutStyle.GRID_ROW_PROPERTY) != null)
      {
        return node;
      }

      if (node.ParentNode != null)
      {
        return FindNextRowNode(node.ParentNode);
      }

      return null;
    }

    /// <summary>
    /// Copies a template row's rules to the new selector by replacing the template's "tag.class"
    /// text inside each rule's selector. For example, "div.row &gt; div" becomes "div.myrow &gt;
    /// div" when selectorString is "div.myrow". Only declaration items are copied.
    /// </summary>
    private void AddCopyRuleChange(Operation op, IEnumerable<CssRulesetItem> rules, string selectorString, string medium)
    {
      foreach (var ruleItem in rules)
      {
        string oldPattern = $"{ruleItem.PrimarySelector.PrimarySelector.Name}.{ruleItem.PrimarySelector.PrimarySelector.PrimaryClass}";
        string newPattern = ruleItem.SelectorString.Replace(oldPattern, selectorString);
        
        foreach (var cssItem in ruleItem.Items)
        {
          var decl = cssItem as CssDeclarationItem;

          if (decl != null)
          {
            op.AddChange(new SetPropertyCssEditorChange(medium, new CssSelectorItem(newPattern), decl.Name, decl.Value));
          }
        }

        // Only the row's own rule in the default medium gets the description comment, not its
        // child cell rules or the tablet and mobile copies.
        if (string.Equals(newPattern, selectorString) && (medium == null))
        {
          op.AddChange(new SetPropertyCssEditorChange(medium, new CssSelectorItem(newPattern), "Comment", _customRowStyleDescription));
        }
      }
    }

    /// <summary>
    /// For each medium, removes the deleted cell's rule and renames later cell rules down by one.
    /// For example, deleting the cell at child index 1 in a row with four cell styles renames rule
    /// 3 to the child-2 selector and rule 4 to child 3. Returns false when no editable stylesheet
    /// or editor is found.
    /// </summary>
    private bool RunRemoveCellStyleOperation(ResponsiveLayoutCellStyle cellStyle)
    {
      var layoutStyle = cellStyle.ParentLayoutStyle;
      var cssStylesheet = layoutStyle.FindEditableStylesheet(ResponsiveLayoutStyle.GRID_ROW_PROPERTY, CollectEditableStylesheets());

      if (cssStylesheet != null)
      {
        var cssEditor = _boxView.AcquireCssEditor(cssStylesheet.SourceUrl);

        if (cssEditor != null)
        {
          cssStylesheet = cssEditor.Document.Stylesheet;
          List<string> mediums = new List<string>() { null, "tablet", "mobile" };
          var op = cssEditor.StartProgressOperation(string.Format(S.Get(68, "Update Stylesheet {0}"), cellStyle.SelectorString));
          // The operation is set to fully reload, since renaming rules changes several selectors
          // at once.
          op.FullReload = true;
          
          foreach (string medium in mediums)
          {
            var ruleItem = cssStylesheet.FindRule(medium, cellStyle.Rule.PrimarySelector);
            
            if (ruleItem != null)
            {
              op.AddChange(new RemoveRuleCssEditorChange(ruleItem));

              for (int n = cellStyle.SourceNode.GetChildIndex() + 2; n <= layoutStyle.CellStyles.Count; n++)
              {
                var nextCellStyle = layoutStyle.FindCellStyleByN(n);

                if (nextCellStyle != null)
                {
                  string oldChildSelector = layoutStyle.GenerateChildNString(n - 1);
                  var renameChange = new RenameRuleCssEditorChange(medium, layoutStyle.PrimaryTag, nextCellStyle.SelectorString, oldChildSelector, "complex", true, false);
                  op.AddChange(renameChange);
                }
              }
            }
          }

          op.Run();
          TryAutoSave(cssEditor);
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Uses the raw _medium field with an empty string fallback, not the Medium property and its
    /// "web" default.
    /// </summary>
    private void SelectStyleCssEditor(CssEditor cssEditor, string selectorString)
    {
      cssEditor.ViewModel.SelectedMedium = _medium ?? string.Empty;
      cssEditor.ViewModel.SelectedSelector = selectorString;
    }

    #endregion
    #endregion
  }
}
