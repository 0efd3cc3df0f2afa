// Stand-in for the Catapult host's TELTATRO.XmlTextKit: the topic view, its layout, selection and node changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.XmlTextKit
{
    public class BoxView : IResponder
    {
        private readonly string _file;
        private readonly Dictionary<IUrl, CssEditor> _cssEditors = new Dictionary<IUrl, CssEditor>();

        public BoxView(string topicFile)
        {
            _file = Path.GetFullPath(topicFile);
            Document.Load(_file);
            Editor = new Editor(new Editor(null));
            Editor.RootEditor.ActiveEditor = Editor;
            CurrentLayout = new Layout(Document, Path.GetDirectoryName(_file));
        }

        public static BoxView CurrentBoxView { get; set; }

        public XmlDocument Document { get; } = new XmlDocument();
        public Editor Editor { get; }
        public Layout CurrentLayout { get; }
        public BoxSelection BoxSelection { get; private set; } = new BoxSelection(null);
        public ChangeTracker ChangeTracker { get; } = new ChangeTracker();
        public bool TrackChanges { get; set; }
        public UA UA { get; set; } = new UA();

        public event EventHandler SelectionChanged;

        public BoxSelection CreateSelection(XmlNode node, SelectNodeInstruction instruction) => new BoxSelection(node);

        public void SetSelection(BoxSelection selection)
        {
            BoxSelection = selection;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public Operation StartOperation(string name) => new Operation(null, null);

        // One editor per stylesheet, over the stylesheet object the layout uses.
        public CssEditor AcquireCssEditor(IUrl url)
        {
            if (!_cssEditors.TryGetValue(url, out CssEditor editor))
            {
                var stylesheet = CurrentLayout.Stylesheet.FindStylesheet(url);
                if (stylesheet == null)
                {
                    stylesheet = new CssStylesheet();
                    stylesheet.TryLoad(url);
                }

                _cssEditors[url] = editor = new CssEditor(Editor.RootEditor, stylesheet, CurrentLayout);
            }

            return editor;
        }

        public void NotifyNoStylesheet()
        {
            UA.Notify(StringManager.Get(typeof(BoxView), 1, "This topic links no stylesheet. Link a stylesheet to the topic first."));
        }

        public bool OnCommand(CommandContext cc)
        {
            string medium = cc.Command is ViewLayoutWebCommand ? "web" : cc.Command is ViewLayoutTabletCommand ? "tablet" : cc.Command is ViewLayoutMobileCommand ? "mobile" : null;
            if (medium == null && !(cc.Command is FileSaveCommand))
            {
                return false;
            }

            cc.Enabled = true;
            if (cc.InUpdate)
            {
                return true;
            }

            if (medium == null)
            {
                Document.Save(_file);
                return true;
            }

            CurrentLayout.Settings.Medium = medium;
            CurrentLayout.Stylesheet.Medium = medium == "web" ? null : medium;
            CurrentLayout.RaiseComputedStylesheetUpdated();
            return true;
        }

        public IResponder GetNextResponder() => null;
    }

    public class Layout
    {
        private readonly UrlList _links = new UrlList();

        internal Layout(XmlDocument topic, string folder)
        {
            foreach (XmlElement link in topic.SelectNodes("//*[local-name()='link'][@rel='stylesheet']"))
            {
                _links.Add(new Url(Path.GetFullPath(Path.Combine(folder, link.GetAttribute("href")))));
            }

            Stylesheet = new CssComputedStylesheet(_links.Select(url =>
            {
                var stylesheet = new CssStylesheet();
                stylesheet.TryLoad(url);
                return stylesheet;
            }).ToList());
        }

        public CssComputedStylesheet Stylesheet { get; }
        public LayoutSettings Settings { get; } = new LayoutSettings();

        public event EventHandler ComputedStylesheetUpdated;

        internal void RaiseComputedStylesheetUpdated()
        {
            ComputedStylesheetUpdated?.Invoke(this, EventArgs.Empty);
        }

        public UrlList ComputeUserStylesheetLinks(bool includeImported)
        {
            var links = new UrlList();
            CollectAllEditableStylesheets(links);
            return links;
        }

        public void CollectAllEditableStylesheets(UrlList urls)
        {
            urls.AddRange(_links);
        }
    }

    public class LayoutSettings
    {
        public string Medium { get; set; }
    }

    public class BoxSelection
    {
        internal BoxSelection(XmlNode node)
        {
            PrimarySameDepthBlockBox = node == null ? null : new Box(node);
        }

        public Box PrimarySameDepthBlockBox { get; }
    }

    public class Box
    {
        internal Box(XmlNode node)
        {
            SourceNode = node;
        }

        public XmlNode SourceNode { get; }
    }

    public class ChangeTracker
    {
        // On Run: detaches the node if attached and inserts it at index, appending past the end.
        public void AddInsertNodeChange(Operation op, bool track, XmlNode parent, XmlNode node, int index,
            bool select = true, SelectNodeInstruction instruction = SelectNodeInstruction.KeepExisting)
        {
            op.AddChange(new NodeChange(() =>
            {
                node.ParentNode?.RemoveChild(node);
                parent.InsertBefore(node, index < parent.ChildNodes.Count ? parent.ChildNodes[index] : null);
            }));
        }

        public void AddRemoveNodeChange(Operation op, bool track, XmlNode node,
            bool keepContent = false, bool select = true, SelectNodeInstruction instruction = SelectNodeInstruction.KeepExisting)
        {
            op.AddChange(new NodeChange(() => node.ParentNode?.RemoveChild(node)));
        }

        private class NodeChange : Change
        {
            private readonly Action _apply;

            public NodeChange(Action apply)
            {
                _apply = apply;
            }

            internal override void Apply(object target) => _apply();
        }
    }
}
