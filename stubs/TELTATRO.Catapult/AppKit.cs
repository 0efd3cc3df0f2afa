// Stand-in for the Catapult host's TELTATRO.AppKit and TELTATRO.XmlTextApi: commands, responders, operations, editors and messages.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
    public class Command
    {
        public Command()
        {
        }

        public Command(object defaultArgument)
        {
            DefaultArgument = defaultArgument;
        }

        public object DefaultArgument { get; }
        public virtual string MenuTitle => GetType().Name;
        public virtual string ToolTipText => MenuTitle;
        public virtual IUrl ImageUrl => null;
    }

    public class FileSaveCommand : Command
    {
    }

    public interface IResponder
    {
        bool OnCommand(CommandContext cc);
        IResponder GetNextResponder();
    }

    public interface IResponderController
    {
    }

    public class CommandContext
    {
        public Command Command { get; set; }
        public IResponder FirstResponder { get; set; }
        public bool InUpdate { get; set; }
        public bool Enabled { get; set; }
        public bool Aborted { get; set; }
        public bool CanMacro { get; set; }
        public string OperationName => Command.MenuTitle;
    }

    public static class CommandRouter
    {
        // Offers the command to the first responder, then to each next one, until one takes it.
        public static bool TryInvoke(CommandContext cc)
        {
            for (var responder = cc.FirstResponder; responder != null; responder = responder.GetNextResponder())
            {
                if (responder.OnCommand(cc))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool TryInvoke(IResponder responder, object sender, Command command, object argument) =>
            TryInvoke(new CommandContext { Command = command, FirstResponder = responder });
    }

    public abstract class Change
    {
        internal abstract void Apply(object target);
    }

    public class Operation
    {
        private readonly List<Change> _changes = new List<Change>();
        private readonly object _target;
        private readonly Action _done;

        internal Operation(object target, Action done)
        {
            _target = target;
            _done = done;
        }

        public bool FullReload { get; set; }

        public void AddChange(Change change)
        {
            _changes.Add(change);
        }

        public void Run()
        {
            _changes.ForEach(c => c.Apply(_target));
            _changes.Clear();
            _done?.Invoke();
        }
    }

    public class Editor
    {
        internal Editor ActiveEditor;

        internal Editor(Editor root)
        {
            RootEditor = root ?? this;
        }

        public Editor RootEditor { get; }

        public Editor FindActiveEditor() => RootEditor.ActiveEditor;
    }

    public interface IUIUpdateConsumer
    {
        void InitiateUpdate();
    }

    public interface IEditorClosedEventSink
    {
        void OnEditorClosed(Editor e);
    }

    // Messages to the writer, shown in WinForms message boxes.
    public class UA
    {
        private string _message;

        public void Format(string format, params object[] args)
        {
            _message = string.Format(format, args);
        }

        public DialogResult ConfirmYesNoCancel() => Show(_message, MessageBoxButtons.YesNoCancel);

        internal void Notify(string message) => Show(message, MessageBoxButtons.OK);

        protected virtual DialogResult Show(string message, MessageBoxButtons buttons) => MessageBox.Show(message, "Catapult", buttons);
    }
}

namespace TELTATRO.XmlTextApi
{
    using TELTATRO.AppKit;

    public enum LayoutMode
    {
        Desktop,
        Tablet,
        Mobile
    }

    public enum SelectNodeInstruction
    {
        KeepExisting
    }

    public class FormatEditStyleCommand : Command
    {
        public override string MenuTitle => StringManager.Get(typeof(FormatEditStyleCommand), 1, "Edit Style");
    }

    public class ViewLayoutWebCommand : Command
    {
    }

    public class ViewLayoutTabletCommand : Command
    {
    }

    public class ViewLayoutMobileCommand : Command
    {
    }
}
