/*
 * Tests MnrBusinessLogic through public calls only. The first test reads feeds from a local
 * FeedServer, and the others use in-memory text or a scratch folder.
 */
using System.IO;
using System.Text;
using MyNewsReader;
using Xunit;

public class BusinessLogicTests
{
    [Fact]
    public void FeedPageLinksEachItemEncodesTextAndSaysWhyWhenTheFeedCannotBeRead()
    {
        using (var server = new FeedServer())
        {
            string url = server.Add("odd", "Tom &amp; Jerry", "A &lt;b&gt; story");
            var logic = new MnrBusinessLogic(Path.GetTempPath());

            string page = File.ReadAllText(logic.CreateHtmlFromRss(url.Substring("http://".Length)));
            Assert.Contains("<h1>Tom &amp; Jerry</h1>", page);
            Assert.Contains("<a href=\"" + server.Root + "odd/A-&lt;b&gt;-story\">A &lt;b&gt; story</a>", page);

            string missing = File.ReadAllText(logic.CreateHtmlFromRss(server.Root + "none.xml"));
            Assert.Contains("Unable to read the news feed", missing);
        }
    }

    [Fact]
    public void PreviewListsItemsOrSaysTheTextIsNoFeed()
    {
        var logic = new MnrBusinessLogic(Path.GetTempPath());
        string feed = "<rss><channel><title>T</title><item><title>One</title><link>http://x/1</link></item></channel></rss>";

        // The expected text is the channel title, a blank line, then each item title followed by
        // its link indented by four spaces.
        Assert.Equal("T\n\nOne\n    http://x/1\n", logic.Preview(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(feed)))));
        Assert.StartsWith("Not a news feed", logic.Preview(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("<html")))));
    }

    [Fact]
    public void DuplicateDisplayNamesResolveAndRemoveTheFirst()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mnr-logic")).FullName;
        // Deleting a saved state file from an earlier run first means only the two nodes added
        // below exist after RestoreExecutionState.
        File.Delete(Path.Combine(dir, "MyNewsReader.mnr"));
        var logic = new MnrBusinessLogic(dir);
        logic.RestoreExecutionState();
        logic.AddNode("http://a", "Same");
        logic.AddNode("http://b", "Same");

        Assert.Equal("http://a", logic.GetUrl("Same"));
        logic.RemoveNode("Same");
        Assert.Equal("http://b", logic.GetUrl("Same"));
        Assert.Null(logic.GetUrl("Other"));
        Directory.Delete(dir, true);
    }
}
