// Stand-in for the Acr.UserDialogs package (not served): progress dialogs only; the phone reads
// ProgressDialog.Showing, cancels a dialog and hears ProgressDialog.Hidden.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; } = "Cancel";
        public Action OnCancel { get; set; }
        public bool AutoShow { get; set; } = true;
        public MaskType? MaskType { get; set; }

        public ProgressDialogConfig SetCancel(string cancelText = null, Action onCancel = null)
        {
            if (cancelText != null)
            {
                CancelText = cancelText;
            }
            OnCancel = onCancel;
            return this;
        }
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ProgressDialogs();

        class ProgressDialogs : IUserDialogs
        {
            public IProgressDialog Progress(ProgressDialogConfig config)
            {
                var dialog = new ProgressDialog(config);
                if (config.AutoShow)
                {
                    dialog.Show();
                }
                return dialog;
            }

            public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
            {
                var config = new ProgressDialogConfig { Title = title, AutoShow = show, MaskType = maskType };
                return Progress(config.SetCancel(cancelText, onCancel));
            }
        }
    }

    public class ProgressDialog : IProgressDialog
    {
        static readonly List<ProgressDialog> showing = new List<ProgressDialog>();
        readonly ProgressDialogConfig config;

        public ProgressDialog(ProgressDialogConfig config)
        {
            this.config = config;
            Title = config.Title;
        }

        public static event Action<ProgressDialog> Hidden;

        public static IReadOnlyList<ProgressDialog> Showing
        {
            get
            {
                lock (showing)
                {
                    return showing.ToArray();
                }
            }
        }

        public string Title { get; set; }
        public int PercentComplete { get; set; }
        public string CancelText => config.OnCancel != null ? config.CancelText : null;

        public bool IsShowing
        {
            get
            {
                lock (showing)
                {
                    return showing.Contains(this);
                }
            }
        }

        /// <summary>
        /// Show here only adds the dialog to the static list that Showing reads; nothing is drawn,
        /// and Title, PercentComplete and MaskType have no effect, whereas the real package
        /// displays a native progress dialog.
        /// </summary>
        public void Show()
        {
            lock (showing)
            {
                if (!showing.Contains(this))
                {
                    showing.Add(this);
                }
            }
        }

        public void Hide()
        {
            lock (showing)
            {
                if (!showing.Remove(this))
                {
                    return;
                }
            }
            Hidden?.Invoke(this);
        }

        public void Cancel()
        {
            Hide();
            config.OnCancel?.Invoke();
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
