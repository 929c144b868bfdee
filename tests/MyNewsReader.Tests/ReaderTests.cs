/*
 * UI tests of the news reader that drive its main form and dialogs through the Ui helpers and a
 * local FeedServer. Each test gets a fresh server, a temporary folder and no saved-state file.
 * Start writes saved state when it is given feeds, then creates a new Reader and disposes any
 * earlier one. Tests that open modal dialogs register their answers with Ui.WhenShown or the
 * Answer helpers first, then invoke the menu handler, which returns only after the dialog is
 * dismissed. Several tests end by calling Start again to check what a fresh reader restores from
 * the state file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MyNewsReader;
using Xunit;

public class ReaderTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test has its own server on its own
    /// port.
    /// </summary>
    private readonly FeedServer _server = new FeedServer();
    /// <summary>
    /// Unique for each test; Dispose removes it with its contents.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "mnr-tests-" + Guid.NewGuid().ToString("N"));
    private Reader _reader;

    public ReaderTests()
    {
        Directory.CreateDirectory(_dir);
        // The state file sits next to the program and is shared by all tests, so deleting it gives
        // each test an empty starting list.
        File.Delete(Ui.StateFile);
    }

    public void Dispose()
    {
        _reader?.Dispose();
        _server.Dispose();
        File.Delete(Ui.StateFile);
        Directory.Delete(_dir, true);
    }

    /// <summary>Starts the program's main form as Main does, with the feeds given as saved state.</summary>
    private Reader Start(params string[] urlAndNames)
    {
        // With no feeds the state file is left as it is, so a restarted reader shows whatever the
        // previous reader persisted.
        if (urlAndNames.Length > 0) File.WriteAllText(Ui.StateFile, Ui.Config(urlAndNames));
        // Only one reader exists at a time; the previous one is disposed before the new one is
        // created.
        _reader?.Dispose();
        _reader = new Reader();
        _reader.Show();
        // Pumps pending messages so the form's load and layout handling run before the test
        // inspects it.
        Application.DoEvents();
        return _reader;
    }

    private static void Select(Reader reader, string name)
    {
        TreeView tree = Ui.Field<TreeView>(reader, "treeViewNewsFeed");
        // Setting SelectedNode selects the node as a click would, and DoEvents then lets the
        // selection handlers run. First throws if no node has that text.
        tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == name);
        Application.DoEvents();
    }

    /// <summary>
    /// The page is read from the only TextBox inside the browser control; Single throws if there is
    /// none or more than one.
    /// </summary>
    private static string Page(Reader reader) =>
        Ui.All(Ui.Field<AxSHDocVw.AxWebBrowser>(reader, "axWebBrowserNews")).OfType<TextBox>().Single().Text;

    [Fact]
    public void StartRestoresTheSavedFeedList()
    {
        Reader reader = Start("http://127.0.0.1:9/a.xml", "Alpha", "http://127.0.0.1:9/b.xml", "Beta");

        Assert.Equal(new[] { "Alpha", "Beta" }, Ui.Tree(reader));
    }

    [Fact]
    public void AddNewsFeedPreviewsThenAddsAndTheNextStartKeepsIt()
    {
        string url = _server.Add("alpha", "Alpha News", "First story", "Second story");
        Reader reader = Start();
        string preview = null;
        // Registered before the menu click. The Add dialog is modal, so this handler runs from the
        // timer inside the dialog's loop, and the click returns only after Add has closed the
        // dialog.
        Ui.WhenShown(f => f is AddNewsFeed, dialog =>
        {
            Ui.Field<TextBox>(dialog, "NewsFeedUrl").Text = url;
            Ui.Field<TextBox>(dialog, "NewsFeedDisplayName").Text = "Alpha";
            Ui.Field<Button>(dialog, "Preview").PerformClick();
            // Captured between Preview and Add, while the dialog is still open.
            preview = Ui.Field<RichTextBox>(dialog, "PreviewBox").Text;
            Ui.Field<Button>(dialog, "Add").PerformClick();
        });

        Ui.Click(reader, "menuAddNewsFeed_Click");

        Assert.Contains("Alpha News", preview);
        Assert.Contains("Second story", preview);
        Assert.Equal(new[] { "Alpha" }, Ui.Tree(reader));
        // A fresh reader, started without writing any state, still lists the feed, so the addition
        // was persisted.
        Assert.Equal(new[] { "Alpha" }, Ui.Tree(Start()));
    }

    [Fact]
    public void CancelAddsNothing()
    {
        Reader reader = Start();
        Ui.WhenShown(f => f is AddNewsFeed, dialog =>
        {
            Ui.Field<TextBox>(dialog, "NewsFeedUrl").Text = "http://127.0.0.1:9/x.xml";
            Ui.Field<Button>(dialog, "Cancel").PerformClick();
        });

        Ui.Click(reader, "menuAddNewsFeed_Click");

        Assert.Empty(Ui.Tree(reader));
        Assert.Empty(Ui.Tree(Start()));
    }

    [Fact]
    public void SelectingAFeedShowsItsTitleItemsAndLinks()
    {
        string alpha = _server.Add("alpha", "Alpha News", "Alpha story");
        string beta = _server.Add("beta", "Beta News", "Beta one", "Beta two");
        Reader reader = Start(alpha, "Alpha", beta, "Beta");

        Select(reader, "Beta");

        string page = Page(reader);
        Assert.Contains("Beta News", page);
        Assert.Contains("Beta one  [" + _server.Root + "beta/Beta-one]", page);
        Assert.Contains("Beta two  [" + _server.Root + "beta/Beta-two]", page);
        Assert.Contains("About Beta two", page);
        // The page holds only the selected feed.
        Assert.DoesNotContain("Alpha", page);
    }

    [Fact]
    public void DeleteRemovesTheRightClickedOrSelectedFeedAndTheProgramGoesOn()
    {
        string alpha = _server.Add("alpha", "Alpha News", "A");
        string beta = _server.Add("beta", "Beta News", "B");
        // Gamma shares Alpha's URL but stays after Alpha is deleted, so deletion removes one node,
        // not every feed with that URL.
        Reader reader = Start(alpha, "Alpha", beta, "Beta", alpha, "Gamma");
        Select(reader, "Beta");

        // Right-click Alpha and choose Delete: Alpha goes, not the selected Beta, and the tree's
        // mouse-up that follows finds its node gone.
        TreeView tree = Ui.Field<TreeView>(reader, "treeViewNewsFeed");
        // A point 2 pixels inside the first node's bounds, so the mouse-down lands on Alpha.
        var right = new MouseEventArgs(MouseButtons.Right, 1, tree.Nodes[0].Bounds.X + 2, tree.Nodes[0].Bounds.Y + 2, 0);
        // Calls the tree's protected OnMouseDown directly, standing in for a real right-click.
        Ui.Invoke(tree, "OnMouseDown", right);
        Ui.Click(reader, "menuItemDelete_Click");
        Ui.Invoke(tree, "OnMouseUp", right);
        Application.DoEvents();
        Assert.Equal(new[] { "Beta", "Gamma" }, Ui.Tree(reader));

        Select(reader, "Gamma");
        // The main-menu Delete removes the selected node, here Gamma.
        Ui.Click(reader, "menuItemDeleteMM_Click");
        Application.DoEvents();
        Assert.Equal(new[] { "Beta" }, Ui.Tree(reader));
        Assert.Equal(new[] { "Beta" }, Ui.Tree(Start()));
    }

    [Fact]
    public void SaveThenLoadConfigurationRestoresTheList()
    {
        Reader reader = Start("http://127.0.0.1:9/a.xml", "Alpha", "http://127.0.0.1:9/b.xml", "Beta");
        // Cancel writes nothing, not even the dialog's preset "Default.mnr".
        File.Delete("Default.mnr");
        Ui.AnswerFileDialog(null);
        Ui.Click(reader, "menuSaveConfiguration_Click");
        Assert.False(File.Exists("Default.mnr"));

        string file = Path.Combine(_dir, "feeds.mnr");
        Ui.AnswerFileDialog(file);
        Ui.Click(reader, "menuSaveConfiguration_Click");
        Assert.True(File.Exists(file));

        Select(reader, "Alpha");
        // With Alpha selected and no right-click, the context-menu Delete removes the selected
        // node.
        Ui.Click(reader, "menuItemDelete_Click");
        Assert.Equal(new[] { "Beta" }, Ui.Tree(reader));

        Ui.AnswerFileDialog(file);
        // Loading replaces the current list with the saved one, so Alpha returns in its saved
        // position.
        Ui.Click(reader, "menuLoadConfiguration_Click");

        Assert.Equal(new[] { "Alpha", "Beta" }, Ui.Tree(reader));
        Assert.Equal(new[] { "Alpha", "Beta" }, Ui.Tree(Start()));
    }

    [Theory]
    [InlineData("<MyNewsReader><NewsFeed>")]
    [InlineData("<Other/>")]
    public void LoadOfABrokenFileSaysSoAndKeepsTheList(string content)
    {
        // Two cases: XML that breaks off inside a record, and well-formed XML with a different
        // root element.
        string file = Path.Combine(_dir, "feeds.mnr");
        File.WriteAllText(file, content);
        Reader reader = Start("http://127.0.0.1:9/a.xml", "Alpha");
        Ui.AnswerFileDialog(file);
        // Both answers are registered before the click, and each timer waits for its own kind of
        // form.
        Func<string> message = Ui.AnswerMessageBox();

        Ui.Click(reader, "menuLoadConfiguration_Click");

        Assert.Equal("Unable to Load Config", message());
        // The failed load leaves the list as it was.
        Assert.Equal(new[] { "Alpha" }, Ui.Tree(reader));
    }

    [Fact]
    public void SaveToAnUnwritablePlaceSaysSo()
    {
        Reader reader = Start("http://127.0.0.1:9/a.xml", "Alpha");
        // The folder does not exist, so writing the file fails.
        Ui.AnswerFileDialog(Path.Combine(_dir, "no-such-folder", "feeds.mnr"));
        Func<string> message = Ui.AnswerMessageBox();

        Ui.Click(reader, "menuSaveConfiguration_Click");

        Assert.Equal("Unable to Save Config", message());
    }

    [Fact]
    public void PreviewAgainstAClosedPortOrABrokenFeedShowsTheErrorAndLogsIt()
    {
        string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MyNewsReader.log");
        File.Delete(log);
        // Takes a free port and releases it, so nothing listens there afterwards.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int closedPort = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // This one answers with a chunked body that breaks off after its first chunk.
        var broken = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        broken.Start();
        // Serves one connection only: it reads the request, sends the headers and one five-byte
        // chunk, then the line "ZZ", which is not a valid chunk size, and closes.
        new System.Threading.Thread(() =>
        {
            using (var client = broken.AcceptTcpClient())
            {
                var stream = client.GetStream();
                stream.Read(new byte[4096], 0, 4096);
                byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n5\r\n<rss>\r\nZZ\r\n");
                stream.Write(reply, 0, reply.Length);
            }
            broken.Stop();
        }) { IsBackground = true }.Start();

        using (var dialog = new AddNewsFeed())
        {
            dialog.Show();
            // The first pass uses the closed port, the second the broken server.
            foreach (int port in new[] { closedPort, ((System.Net.IPEndPoint)broken.LocalEndpoint).Port })
            {
                Ui.Field<TextBox>(dialog, "NewsFeedUrl").Text = "127.0.0.1:" + port + "/feed.xml";
                Ui.Field<Button>(dialog, "Preview").PerformClick();

                string shown = Ui.Field<RichTextBox>(dialog, "PreviewBox").Text;
                // The text after the fixed prefix is the error itself, and it must also appear in
                // the log file.
                Assert.StartsWith("HTTP Request/Response Error!", shown);
                string error = shown.Substring("HTTP Request/Response Error!".Length);
                Assert.Contains(error, File.ReadAllText(log));
                // The cursor is back to the default after the failed request.
                Assert.Equal(Cursors.Default, dialog.Cursor);
            }
        }
    }
}
