// Stand-in for the WebView2 control (Microsoft.Web.WebView2.WinForms / .Core). The real control
// needs Edge's runtime, which no machine here has. This one has the members cMain uses:
// Navigate fetches the page over HTTP and shows its text, or the error.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions { }

    public class CoreWebView2Environment
    {
        public string UserDataFolder { get; private set; }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            // Nothing is checked, so this stub never fails, unlike the real CreateAsync, which
            // fails where the WebView2 runtime is missing.
            return Task.FromResult(new CoreWebView2Environment { UserDataFolder = userDataFolder });
        }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
        public Exception InitializationException { get; internal set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class CoreWebView2
    {
        private readonly Action<string> m_Show;

        internal CoreWebView2(Action<string> show)
        {
            m_Show = show;
        }

        /// <summary>
        /// Neither event is ever raised in this stub; the real control raises them for new-window
        /// requests and context menus.
        /// </summary>
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;

        public string Source { get; private set; }

        public void Navigate(string uri)
        {
            Uri parsed = new Uri(uri);
            Source = parsed.AbsoluteUri;
            Task.Run(() =>
            {
                string text;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        string html = client.DownloadString(parsed);
                        text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")).Trim();
                    }
                }
                catch (Exception e)
                {
                    text = "Unable to show " + parsed.AbsoluteUri + ": " + e.Message;
                }
                // A later navigation drops this one, as the real control does.
                if (Source == parsed.AbsoluteUri)
                    m_Show(text);
            });
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties { }

    public class WebView2 : Control, ISupportInitialize
    {
        private readonly TextBox m_Text = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        public WebView2()
        {
            Controls.Add(m_Text);
        }

        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            // The environment argument is ignored and initialization always succeeds, with the
            // event raised before the task is returned; the real control reports failure when its
            // runtime is missing.
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(ShowText);
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs { IsSuccess = true });
            }
            return Task.FromResult(0);
        }

        private void ShowText(string text)
        {
            if (IsHandleCreated)
                BeginInvoke(new Action(() => m_Text.Text = text));
            else
                m_Text.Text = text;
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
