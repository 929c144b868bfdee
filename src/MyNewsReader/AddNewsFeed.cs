namespace MyNewsReader
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Net;
	using System.Net.Sockets;
	using MyEventLog;
	using System.IO;
	using System.Text;
	
	
	/// <summary>
	/// Modal dialog that collects a feed URL and display name; the caller reads the result through
	/// the two getters after ShowDialog returns.
	/// </summary>
	public class AddNewsFeed : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelUrl;
		private System.Windows.Forms.Button Add;
		private System.Windows.Forms.Button Preview;
		private System.Windows.Forms.RichTextBox PreviewBox;
		private System.Windows.Forms.TextBox NewsFeedUrl;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.TextBox NewsFeedDisplayName;
		private System.Windows.Forms.Label labelDisplayName;
		private System.ComponentModel.Container components = null;
		private string NewsUrl = null;
		private string NewsDisplayName = null;
		
		public AddNewsFeed()
		{
			InitializeComponent();
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelUrl = new System.Windows.Forms.Label();
			this.NewsFeedUrl = new System.Windows.Forms.TextBox();
			this.PreviewBox = new System.Windows.Forms.RichTextBox();
			this.Add = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.Preview = new System.Windows.Forms.Button();
			this.NewsFeedDisplayName = new System.Windows.Forms.TextBox();
			this.labelDisplayName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelUrl
			// 
			this.labelUrl.Location = new System.Drawing.Point(32, 16);
			this.labelUrl.Name = "labelUrl";
			this.labelUrl.Size = new System.Drawing.Size(32, 23);
			this.labelUrl.TabIndex = 8;
			this.labelUrl.Text = "URL:";
			// 
			// NewsFeedUrl
			// 
			this.NewsFeedUrl.Location = new System.Drawing.Point(72, 8);
			this.NewsFeedUrl.Name = "NewsFeedUrl";
			this.NewsFeedUrl.Size = new System.Drawing.Size(232, 20);
			this.NewsFeedUrl.TabIndex = 1;
			this.NewsFeedUrl.Text = "";
			// 
			// PreviewBox
			// 
			this.PreviewBox.Location = new System.Drawing.Point(24, 120);
			this.PreviewBox.Name = "PreviewBox";
			this.PreviewBox.ReadOnly = true;
			this.PreviewBox.Size = new System.Drawing.Size(280, 184);
			this.PreviewBox.TabIndex = 6;
			this.PreviewBox.TabStop = false;
			this.PreviewBox.Text = "";
			// 
			// Add
			// 
			this.Add.Location = new System.Drawing.Point(24, 312);
			this.Add.Name = "Add";
			this.Add.TabIndex = 4;
			this.Add.Text = "Add";
			this.Add.Click += new System.EventHandler(this.Add_Click);
			// 
			// Cancel
			// 
			this.Cancel.Location = new System.Drawing.Point(120, 312);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 5;
			this.Cancel.Text = "Cancel";
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// Preview
			// 
			this.Preview.Location = new System.Drawing.Point(24, 88);
			this.Preview.Name = "Preview";
			this.Preview.TabIndex = 3;
			this.Preview.Text = "Preview";
			this.Preview.Click += new System.EventHandler(this.Preview_Click);
			// 
			// NewsFeedDisplayName
			// 
			this.NewsFeedDisplayName.Location = new System.Drawing.Point(80, 40);
			this.NewsFeedDisplayName.Name = "NewsFeedDisplayName";
			this.NewsFeedDisplayName.Size = new System.Drawing.Size(224, 20);
			this.NewsFeedDisplayName.TabIndex = 2;
			this.NewsFeedDisplayName.Text = "";
			// 
			// labelDisplayName
			// 
			this.labelDisplayName.Location = new System.Drawing.Point(32, 48);
			this.labelDisplayName.Name = "labelDisplayName";
			this.labelDisplayName.Size = new System.Drawing.Size(48, 16);
			this.labelDisplayName.TabIndex = 7;
			this.labelDisplayName.Text = "Display";
			// 
			// AddNewsFeed
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(320, 349);
			this.Controls.Add(this.NewsFeedDisplayName);
			this.Controls.Add(this.NewsFeedUrl);
			this.Controls.Add(this.labelDisplayName);
			this.Controls.Add(this.Preview);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.Add);
			this.Controls.Add(this.PreviewBox);
			this.Controls.Add(this.labelUrl);
			this.Name = "AddNewsFeed";
			this.Text = "AddNewsFeed";
			this.ResumeLayout(false);

		}
		#endregion

		private void Preview_Click(object sender, System.EventArgs e)
		{			
			/*
			 * This method is called every time the 'Preview' button is clicked.  
			 * First, the the RTF control is cleared of any data.  Next, a test is
			 * made to see if the "http://" string is present in the URL that the
			 * user has entered.  If not, it is added for them.  This must be the
			 * case, or the following code will not properly connect.
			 * 
			 * An appropriate HttpWebRequest instance is then created and an appropriate
			 * HttpWebResponse instance is then created from the HttpWebRequest instance.
			 * These to datatype instances will then be used to create a stream to read
			 * the results from the URL that was entered by the user.  
			 * 
			 * An exception handler is wrapped around the construction of both the
			 * HttpWebRequest and the HttpWebResponse instances.  If there is an exception,
			 * the method simply writes an error message to the RTF control and exits.
			 * 
			 * Otherwise, if all is well, the business logic layer builds the preview
			 * text, which is then written into the RTF control.  Finally both the
			 * StreamReader and the HttpWebResponse instances are closed properly.
			 */
			 
			PreviewBox.Clear();
			string url = NewsFeedUrl.Text;
			if (!url.StartsWith( "http" ))
				url = "http://" + url;

			HttpWebRequest  request = null;
			HttpWebResponse response = null;

			this.Cursor = Cursors.WaitCursor;

			// Connect to the given Web page using an HttpWebRequest and an
			// HttpWebResponse to create the connection.

			try
			{
				// Nothing is validated before the request; an empty or malformed URL throws here
				// and is reported by the catch below.
				request = (HttpWebRequest)  WebRequest.Create( url );
				response = (HttpWebResponse) request.GetResponse();
			}
			catch (Exception exc)
			{
				// Use standardized logging utility
				MyEventLog.Logging.Write( exc.Message );
				PreviewBox.Text = "HTTP Request/Response Error!" + exc.Message;
				this.Cursor = Cursors.Default;
				return;
			}

			// Create a StreamReader to fetch the text from the
			// resource specified by url, and show the preview
			// in the RTF control.

			StreamReader sr = null;
			try
			{
				sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);

				MnrBusinessLogic logic = new MnrBusinessLogic( System.Windows.Forms.Application.StartupPath );

				PreviewBox.Text = logic.Preview( sr );
			}
			catch (Exception exc)
			{
				// A feed that breaks off while it is read is reported like a failed request.
				MyEventLog.Logging.Write( exc.Message );
				PreviewBox.Text = "HTTP Request/Response Error!" + exc.Message;
			}
			finally
			{
				// Stream: Close, Flush, Dispose equivalent
				if( sr != null )
					sr.Close();

				// HttpWebResponse: Close, Flush, Dispose equivalent
				if( response != null )
					response.Close();

				this.Cursor = Cursors.Default;
			}
		}
		
		private void Cancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// Only this button sets the two fields; closing by Cancel or the window frame leaves both
		/// null, which the caller treats as "nothing added".
		/// </summary>
		private void Add_Click(object sender, System.EventArgs e)
		{
			NewsUrl = NewsFeedUrl.Text;
			NewsDisplayName = NewsFeedDisplayName.Text;
			Close();
		}
		
		/// <summary>
		/// Returns null until Add has been clicked.
		/// </summary>
		public string GetNewsFeedUrl()
		{
			return NewsUrl; 
		}
		
		/// <summary>
		/// Returns the display name; null until Add has been clicked.
		/// </summary>
		public string GetNewsFeedDisplayName()
		{
			return NewsDisplayName; 
		}			
	}//class AddNewsFeed
}//namespace MyNewsReader
