/*
 * Test helpers for the news reader's UI tests. FeedServer serves RSS documents over HTTP on a
 * loopback port from a background thread, so the feed URLs returned by Add can be fetched by the
 * program under test. Ui reaches into forms by reflection to read private controls and call
 * private handlers. It answers modal dialogs with Windows Forms timers that tick inside the
 * dialog's own message loop, so WhenShown must be set up before the call that opens the dialog.
 * Config and StateFile let a test write the saved-state file the program reads when it starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Serves RSS feeds on 127.0.0.1 at a free port until disposed; each path maps to one feed.
/// </summary>
internal sealed class FeedServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    /// <summary>
    /// Maps a request path such as "/alpha.xml" to the RSS text served for it; Add fills it and
    /// Serve reads it on the listener thread.
    /// </summary>
    private readonly Dictionary<string, string> _feeds = new Dictionary<string, string>();
    public readonly string Root;

    public FeedServer()
    {
        // Binding port 0 lets the OS pick a free port, which is then released for HttpListener to
        // take, since the prefix needs a concrete port.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Root = "http://127.0.0.1:" + port + "/";
        _listener.Prefixes.Add(Root);
        _listener.Start();
        // A background thread, so a listener still blocked in GetContext does not keep the test
        // process alive.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Registers a feed and returns its URL. Each item becomes a title, a link made of Root, the
    /// name and the item with spaces turned into hyphens, and the description "About &lt;item&gt;".
    /// Example: Add("beta", "Beta News", "Beta one") is served at Root + "beta.xml" with the link
    /// Root + "beta/Beta-one".
    /// </summary>
    public string Add(string name, string title, params string[] items)
    {
        var rss = new StringBuilder("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>" + title + "</title>");
        foreach (string item in items)
        {
            rss.Append("<item><title>" + item + "</title><link>" + Root + name + "/" + item.Replace(' ', '-') + "</link>" +
                "<description>About " + item + "</description></item>");
        }
        _feeds["/" + name + ".xml"] = rss.Append("</channel></rss>").ToString();
        return Root + name + ".xml";
    }

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // GetContext throws once Dispose closes the listener, which ends the loop and the
            // thread.
            try { context = _listener.GetContext(); }
            catch (Exception) { return; }
            string body;
            // Known paths get status 200 and the feed; any other path gets 404 and the body "not
            // found".
            context.Response.StatusCode = _feeds.TryGetValue(context.Request.Url.AbsolutePath, out body) ? 200 : 404;
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

/// <summary>
/// Drives the program's forms as a user would: handlers are the ones the menus call, and modal
/// dialogs are answered from a timer tick inside their own message loop.
/// </summary>
internal static class Ui
{
    public static string StartupPath => Application.StartupPath;

    /// <summary>
    /// Reads a private instance field declared on the object's own type, such as a designer-created
    /// control. With a wrong name GetField returns null and the call throws.
    /// </summary>
    public static T Field<T>(object form, string name) =>
        (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    public static void Click(object form, string handler) => Invoke(form, handler, form, EventArgs.Empty);

    /// <summary>
    /// Calls a private instance method by name. An exception thrown inside the method is rethrown
    /// as itself with its original stack, not wrapped in TargetInvocationException, so the test
    /// sees the real failure.
    /// </summary>
    public static void Invoke(object target, string method, params object[] args)
    {
        try
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }

    /// <summary>Runs answer on the first open form that matches, once it is shown.</summary>
    public static void WhenShown(Func<Form, bool> match, Action<Form> answer)
    {
        // A Windows Forms timer ticks on the UI thread through whatever message loop is running,
        // including the loop of a modal dialog opened after this call.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        int ticks = 0;
        timer.Tick += (s, e) =>
        {
            // Takes the most recently opened visible form that matches.
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && match(f));
            // Polls every 50 ms for at most 200 ticks, about ten seconds. If nothing matches by
            // then, the timer stops and answer is never called.
            if (form == null && ++ticks < 200) return;
            timer.Stop();
            timer.Dispose();
            if (form != null) answer(form);
        };
        timer.Start();
    }

    /// <summary>
    /// Every descendant control, depth first, with each parent before its children.
    /// </summary>
    public static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>
    /// Types the path into a file dialog's name box and presses Save or Open; with no path it
    /// presses Cancel.
    /// </summary>
    public static void AnswerFileDialog(string path)
    {
        WhenShown(f => f.Text.StartsWith("MyNewsReader - "), dialog =>
        {
            // Keyed by caption with mnemonic ampersands removed, so "&Save" is found as "Save".
            var buttons = All(dialog).OfType<Button>().ToDictionary(b => b.Text.Replace("&", ""));
            if (path == null)
            {
                buttons["Cancel"].PerformClick();
                return;
            }
            // The file name box is taken to be the first editable drop-down combo box in the
            // dialog.
            All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            (buttons.ContainsKey("Save") ? buttons["Save"] : buttons["Open"]).PerformClick();
        });
    }

    /// <summary>Closes the next message box and hands back its text.</summary>
    public static Func<string> AnswerMessageBox()
    {
        string text = null;
        WhenShown(f => f.GetType().Name == "MessageBoxForm", box =>
        {
            // Reads the message text from the box's private field before closing it.
            text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Close();
        });
        // The returned function gives null until the box has been shown and closed.
        return () => text;
    }

    /// <summary>
    /// Texts of the feed tree's top-level nodes, in tree order.
    /// </summary>
    public static string[] Tree(Form reader) =>
        Field<TreeView>(reader, "treeViewNewsFeed").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

    public static string StateFile => Path.Combine(StartupPath, "MyNewsReader.mnr");

    /// <summary>
    /// Takes URL and display-name pairs. Example: Config("u", "A") gives
    /// "&lt;MyNewsReader&gt;&lt;NewsFeed&gt;&lt;Url&gt;u&lt;/Url&gt;&lt;DisplayName&gt;A&lt;/DisplayName&gt;&lt;/NewsFeed&gt;&lt;/MyNewsReader&gt;".
    /// </summary>
    public static string Config(params string[] urlAndNames)
    {
        var xml = new StringBuilder("<MyNewsReader>");
        for (int i = 0; i < urlAndNames.Length; i += 2)
            xml.Append("<NewsFeed><Url>" + urlAndNames[i] + "</Url><DisplayName>" + urlAndNames[i + 1] + "</DisplayName></NewsFeed>");
        return xml.Append("</MyNewsReader>").ToString();
    }
}
