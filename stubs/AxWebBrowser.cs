/*
 * Stand-in for AxSHDocVw.AxWebBrowser, the ActiveX wrapper of Internet Explorer's browser control,
 * which this platform does not have. It is not a browser: Navigate reads the local page it is sent
 * and shows it as plain text (headings, links with their targets, paragraphs), so that what a news
 * feed turns into can be seen. Only the members MyNewsReader uses are here.
 */
namespace AxSHDocVw
{
	using System.ComponentModel;
	using System.IO;
	using System.Net;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;

	public class AxWebBrowser : Control, ISupportInitialize
	{
		private readonly TextBox page = new TextBox();

		public AxWebBrowser()
		{
			page.Multiline = true;
			page.ReadOnly = true;
			page.ScrollBars = ScrollBars.Vertical;
			page.Dock = DockStyle.Fill;
			Controls.Add( page );
		}

		/// <summary>The control's saved ActiveX state; kept, never read.</summary>
		public AxHost.State OcxState { get; set; }

		void ISupportInitialize.BeginInit() { }

		void ISupportInitialize.EndInit() { }

		public void Navigate( string url )
		{
			string html = File.ReadAllText( url ).Replace( "\r", "" ).Replace( "\n", " " );
			html = Regex.Replace( html, "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", "$2  [$1]", RegexOptions.IgnoreCase );
			html = Regex.Replace( html, "</(h[1-6]|p|div|li)>|<br\\s*/?>", "\r\n", RegexOptions.IgnoreCase );
			html = Regex.Replace( html, "<[^>]*>", "" );
			page.Text = WebUtility.HtmlDecode( html ).Trim();
		}
	}
}
