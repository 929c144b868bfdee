namespace MyNewsReader
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Xml;

	/**
	 * The MnrBusinessLogic class holds the user's list of news feed topics, each
	 * a URL with a display name, in the order they were added.  It reads and
	 * writes the flat XML configuration file (.mnr), keeps the last list in the
	 * startup folder so that the next start restores it, and turns a news feed
	 * (RSS) into the HTML page that the Reader shows, or the preview text that
	 * the AddNewsFeed dialog shows.
	 *
	 * @class MnrBusinessLogic
	 */
	public class MnrBusinessLogic
	{
		/*
		 * The configuration that RestoreExecutionState reads; every change to
		 * the list is written to it at once.
		 */
		private const string ExecutionStateFile = "MyNewsReader.mnr";

		private string StartupPath;
		private List<string[]> NewsFeeds = new List<string[]>();

		public MnrBusinessLogic( string startupPath )
		{
			StartupPath = startupPath;
		}

		/**
		 * Restores the list the program last held; a first run, or a state file
		 * that cannot be read, starts with an empty list.
		 */
		public void RestoreExecutionState()
		{
			ReadConfig( Path.Combine( StartupPath, ExecutionStateFile ) );
		}

		public void AddNode( string url, string displayName )
		{
			NewsFeeds.Add( new string[] { url, displayName } );
			SaveExecutionState();
		}

		public void RemoveNode( string displayName )
		{
			int index = NewsFeeds.FindIndex( feed => feed[1] == displayName );
			if( index >= 0 )
			{
				NewsFeeds.RemoveAt( index );
				SaveExecutionState();
			}
		}

		/**
		 * The URL of the first topic with this display name, or null.
		 */
		public string GetUrl( string displayName )
		{
			string[] feed = NewsFeeds.Find( f => f[1] == displayName );
			return feed == null ? null : feed[0];
		}

		public StringCollection GetNewsItemDisplayList()
		{
			StringCollection names = new StringCollection();
			foreach( string[] feed in NewsFeeds )
				names.Add( feed[1] );
			return names;
		}

		/**
		 * Writes the flat XML file: one NewsFeed element with its Url and
		 * DisplayName per topic.  False when the file cannot be written.
		 */
		public bool SaveConfig( string fileName )
		{
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				using( XmlWriter writer = XmlWriter.Create( fileName, settings ) )
				{
					writer.WriteStartElement( "MyNewsReader" );
					foreach( string[] feed in NewsFeeds )
					{
						writer.WriteStartElement( "NewsFeed" );
						writer.WriteElementString( "Url", feed[0] );
						writer.WriteElementString( "DisplayName", feed[1] );
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				return true;
			}
			catch( Exception exc ) when( exc is IOException || exc is UnauthorizedAccessException || exc is ArgumentException )
			{
				return false;
			}
		}

		/**
		 * Replaces the list with the one in the file.  False, with the list left
		 * as it was, when the file cannot be read or is not a configuration file.
		 */
		public bool LoadConfig( string fileName )
		{
			if( !ReadConfig( fileName ) )
				return false;
			SaveExecutionState();
			return true;
		}

		private bool ReadConfig( string fileName )
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load( fileName );
				if( doc.DocumentElement.Name != "MyNewsReader" )
					return false;
				List<string[]> feeds = new List<string[]>();
				foreach( XmlNode node in doc.DocumentElement.SelectNodes( "NewsFeed" ) )
				{
					if( node["Url"] == null || node["DisplayName"] == null )
						return false;
					feeds.Add( new string[] { node["Url"].InnerText, node["DisplayName"].InnerText } );
				}
				NewsFeeds = feeds;
				return true;
			}
			catch( Exception exc ) when( exc is IOException || exc is UnauthorizedAccessException || exc is ArgumentException
				|| exc is XmlException )
			{
				return false;
			}
		}

		private void SaveExecutionState()
		{
			SaveConfig( Path.Combine( StartupPath, ExecutionStateFile ) );
		}

		/**
		 * Fetches the news feed and writes it as an HTML page: the channel title,
		 * then each item's title as a link to the full story, with its summary.
		 * A feed that cannot be fetched or read gives a page that says why.
		 * Returns the page's path, for the browser control.
		 */
		public string CreateHtmlFromRss( string url )
		{
			StringBuilder html = new StringBuilder( "<html><head><meta charset=\"utf-8\"></head><body>\n" );
			try
			{
				// As in the AddNewsFeed preview, a URL without its scheme is taken as http.
				if( !url.StartsWith( "http" ) )
					url = "http://" + url;
				XmlDocument rss = new XmlDocument();
				WebRequest request = WebRequest.Create( url );
				using( WebResponse response = request.GetResponse() )
				using( Stream stream = response.GetResponseStream() )
					rss.Load( stream );

				html.Append( "<h1>" ).Append( WebUtility.HtmlEncode( ChildText( rss.SelectSingleNode( "//channel" ), "title" ) ) ).Append( "</h1>\n" );
				foreach( XmlNode item in rss.SelectNodes( "//item" ) )
				{
					html.Append( "<h3><a href=\"" ).Append( WebUtility.HtmlEncode( ChildText( item, "link" ) ) ).Append( "\">" )
						.Append( WebUtility.HtmlEncode( ChildText( item, "title" ) ) ).Append( "</a></h3>\n" )
						.Append( "<p>" ).Append( WebUtility.HtmlEncode( ChildText( item, "description" ) ) ).Append( "</p>\n" );
				}
			}
			catch( Exception exc ) when( exc is WebException || exc is XmlException || exc is UriFormatException
				|| exc is ArgumentException || exc is NotSupportedException || exc is IOException )
			{
				html.Append( "<h1>Unable to read the news feed</h1>\n<p>" ).Append( WebUtility.HtmlEncode( url + ": " + exc.Message ) ).Append( "</p>\n" );
			}
			html.Append( "</body></html>\n" );

			string page = Path.Combine( Path.GetTempPath(), "MyNewsReader.html" );
			File.WriteAllText( page, html.ToString(), Encoding.UTF8 );
			return page;
		}

		/**
		 * The preview text of a news feed: its title, then each item's title and
		 * link.  Text that is not XML gives the reason instead.
		 */
		public string Preview( StreamReader feed )
		{
			try
			{
				XmlDocument rss = new XmlDocument();
				rss.Load( feed );
				StringBuilder text = new StringBuilder( ChildText( rss.SelectSingleNode( "//channel" ), "title" ) ).Append( "\n\n" );
				foreach( XmlNode item in rss.SelectNodes( "//item" ) )
					text.Append( ChildText( item, "title" ) ).Append( "\n    " ).Append( ChildText( item, "link" ) ).Append( "\n" );
				return text.ToString();
			}
			catch( XmlException exc )
			{
				return "Not a news feed: " + exc.Message;
			}
		}

		private static string ChildText( XmlNode node, string name )
		{
			XmlNode child = node == null ? null : node[name];
			return child == null ? "" : child.InnerText.Trim();
		}
	}
}
