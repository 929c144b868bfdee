namespace MyNewsReader
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;


/**
	* The Reader Form class is the root Form of the MyNewsReader application.
	* It has a main menu, with sub menus for saving and loading the flat XML
	* configuration file, as well as menus for adding and deleting news feed
	* topics.  Not much code actually exists in this class -- the majority of
	* it's code is in the MnrBusinessLogic layer, which is where you should
	* look for the code that does actually run this application.
	*
	* @class Reader
	* @extends Form
	*/

public class Reader : System.Windows.Forms.Form
{
		/*
		 * The main user interface widgets are a treeview on the left which lists
		 * the news feed topic names, and a browser control that is used to actual
		 * display the news feed topics, news summaries and links to the full
		 * stories.
		 * 
		 * A simple main menu contains a few menus, the 'Save/Load Configuration'
		 * being to process the flat file XML configuration file, and the 'Add/Delete
		 * News Feed' menus, which Add and Delete news feed topics.  A simple 
		 * pop-up delete news feed topic popup menu is also added to the program. 
		 */
	private System.Windows.Forms.TreeView  treeViewNewsFeed;
	private AxSHDocVw.AxWebBrowser axWebBrowserNews;
	private System.Windows.Forms.Splitter splitter1;
	private System.Windows.Forms.MainMenu mainMenu1;
	private System.Windows.Forms.MenuItem menuFile;
	private System.Windows.Forms.MenuItem menuSaveConfiguration;
	private System.Windows.Forms.MenuItem menuLoadConfiguration;
	private System.Windows.Forms.MenuItem menuEdit;
	private System.Windows.Forms.MenuItem menuAddNewsFeed;
	private string MostRecentlySelectedNode = null;

	/*
	 * The designer creates a Container component, and sets the
	 * main menus, and the popup menust
	 */
		private System.ComponentModel.Container components = null;
	private System.Windows.Forms.ContextMenu contextMenu1;
	private System.Windows.Forms.MenuItem menuItemDelete;
	private System.Windows.Forms.MenuItem menuItemDeleteMM;

	/// <summary>
	/// Holds the feed list; the tree only mirrors its display names, so every change goes through
	/// it first.
	/// </summary>
	private MnrBusinessLogic Blogic = null;

		/**
		 * Description:
		 * The constructor performs the usual alloaction chores, but
		 * also constructs the internals code layer [Blogic].  The user
		 * interface to be presented is also constructed.
		 */
public Reader()
{
	/**
	 * Create the UI used for this application by initializing all 
	 * of the widgets and positioning them in the main application frame.
	 */
	InitializeComponent();

	/**
	 * Instantiate the business logic component and tell it to attempt to 
	 * restore the last known user configuration.
	 */
	Blogic = new MnrBusinessLogic( Application.StartupPath );
	// Must run before GrowTreeWithCurrentConfigInfo, which fills the tree from the state restored
	// here.
	Blogic.RestoreExecutionState();

	/*
	 * As new or restored topic nodes are understood by the business logic
	 * component, they are added as such by calling this method.
	 */
	GrowTreeWithCurrentConfigInfo();
}


/**
 * Description:
 * Dispose of all container components if disposing is TRUE.  Must
 * also call the base class when done and it's this call that 
 * raises the Disposed event.
 */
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
/**
 * Description:
 * Perform the designer initialized assigments here.  Create the
 * widgets, their menus, positions, event handlers and so forth.
 */
private void InitializeComponent()
{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MyNewsReader.Reader));
			this.treeViewNewsFeed = new System.Windows.Forms.TreeView();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuSaveConfiguration = new System.Windows.Forms.MenuItem();
			this.menuLoadConfiguration = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuAddNewsFeed = new System.Windows.Forms.MenuItem();
			this.axWebBrowserNews = new AxSHDocVw.AxWebBrowser();
			this.menuItemDeleteMM = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowserNews)).BeginInit();
			this.SuspendLayout();
			// 
			// treeViewNewsFeed
			// 
			this.treeViewNewsFeed.BackColor = System.Drawing.SystemColors.Window;
			this.treeViewNewsFeed.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeViewNewsFeed.ContextMenu = this.contextMenu1;
			this.treeViewNewsFeed.Dock = System.Windows.Forms.DockStyle.Left;
			this.treeViewNewsFeed.ImageIndex = -1;
			this.treeViewNewsFeed.Location = new System.Drawing.Point(0, 0);
			this.treeViewNewsFeed.Name = "treeViewNewsFeed";
			this.treeViewNewsFeed.SelectedImageIndex = -1;
			this.treeViewNewsFeed.Size = new System.Drawing.Size(152, 449);
			this.treeViewNewsFeed.TabIndex = 0;
			this.treeViewNewsFeed.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewNewsFeed_AfterSelect);
			this.treeViewNewsFeed.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewNewsFeed_MouseDown);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemDelete});
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Index = 0;
			this.menuItemDelete.Text = "Delete";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.HotTrack;
			this.splitter1.Location = new System.Drawing.Point(152, 0);
			this.splitter1.MinExtra = 5;
			this.splitter1.MinSize = 5;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(2, 449);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuFile,
																					  this.menuEdit});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuSaveConfiguration,
																					  this.menuLoadConfiguration});
			this.menuFile.Text = "&File";
			// 
			// menuSaveConfiguration
			// 
			this.menuSaveConfiguration.Index = 0;
			this.menuSaveConfiguration.Text = "&Save Configuration";
			this.menuSaveConfiguration.Click += new System.EventHandler(this.menuSaveConfiguration_Click);
			// 
			// menuLoadConfiguration
			// 
			this.menuLoadConfiguration.Index = 1;
			this.menuLoadConfiguration.Text = "&Load Configuration";
			this.menuLoadConfiguration.Click += new System.EventHandler(this.menuLoadConfiguration_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 1;
			this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuAddNewsFeed,
																					  this.menuItemDeleteMM});
			this.menuEdit.Text = "&Edit";
			// 
			// menuAddNewsFeed
			// 
			this.menuAddNewsFeed.Index = 0;
			this.menuAddNewsFeed.Text = "&Add News Feed";
			this.menuAddNewsFeed.Click += new System.EventHandler(this.menuAddNewsFeed_Click);
			// 
			// axWebBrowserNews
			// 
			this.axWebBrowserNews.Dock = System.Windows.Forms.DockStyle.Fill;
			this.axWebBrowserNews.Enabled = true;
			this.axWebBrowserNews.Location = new System.Drawing.Point(154, 0);
			this.axWebBrowserNews.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowserNews.OcxState")));
			this.axWebBrowserNews.Size = new System.Drawing.Size(454, 449);
			this.axWebBrowserNews.TabIndex = 2;
			// 
			// menuItemDeleteMM
			// 
			this.menuItemDeleteMM.Index = 1;
			this.menuItemDeleteMM.Text = "&Delete News Feed";
			this.menuItemDeleteMM.Click += new System.EventHandler(this.menuItemDeleteMM_Click);
			// 
			// Reader
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(608, 449);
			this.Controls.Add(this.axWebBrowserNews);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.treeViewNewsFeed);
			this.Menu = this.mainMenu1;
			this.Name = "Reader";
			this.Text = "MyNewsReader";
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowserNews)).EndInit();
			this.ResumeLayout(false);
}
#endregion
    
		/*
		 * Call the designer's componets to start us off (STAThread is required
		 * for all Windows apps)
		 */
		[STAThread]
		static void Main() 
		{
			// Main is marked STAThread because Windows Forms and the embedded ActiveX browser need
			// a single threaded apartment.
			Application.Run(new Reader());
		}
		
		private void menuAddNewsFeed_Click(object sender, System.EventArgs e)
		{
			/*
			 * Instanitate a new instance of the AddNewsFeed class -- the user 
			 * interface of this application that lets the user enter the URL for
			 * a news feed topic, and a name for the topic.
			 */
			AddNewsFeed dlg = new AddNewsFeed();

			/*
			 * Disable the reader Form window and enable dlg (add new UI) window.
			 * This 'modal' dialog behavior remains in effect until the users
			 * presses either the 'Cancel' or 'Add' buttons.
			 */
			dlg.ShowDialog();
			string url = dlg.GetNewsFeedUrl();
			string displayName = dlg.GetNewsFeedDisplayName();
			dlg.Dispose();

			/*
			 * Both the url and the displayName strings must have been provided
			 * by the dialog user in order to proceed with updating the user
			 * interface.  This 'banks' against either strings being null, 
			 * which is how the dialog signifies that the user provided nothing
			 * and pressed the 'Cancel' button instead of the 'Add' button.
			 * 
			 * When data is present, the data is used to create a new news feed
			 * topic node, which is inserted into the treeview control in order to
			 * make the new topic visible to the user.  The new topic data is also
			 * handed off to the business logic layer for internal book keeping.
			 */
			if ( (url != null) && (displayName != null) )
			{

				// Update the tree view of the Reader to show the URL just added
				TreeNode newNode = new TreeNode( displayName );
				// The node is appended directly instead of rebuilding the tree, so its position
				// matches the business layer list only if AddNode appends too.
				treeViewNewsFeed.Nodes.Add( newNode );

				Blogic.AddNode( url, displayName );
			}
		}
		
		private void treeViewNewsFeed_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			/*
			 * Whenever the user clicks a node in the treeview, the code in this method
			 * is called.  The currently selected node's label (title) is stored into a
			 * private local member for later use, and is passed into the business logic
			 * layer, which returns the URL of that news feed topic.  The news feed is
			 * then translated by the business logic layer into a formatted HTML page,
			 * and an URI to this HTML page is returned to this method, which sets the
			 * browser control's content to that URI.
			 */
			// Mono raises AfterSelect with no node when the selected node is removed, as Delete
			// does; there is then nothing to show.
			if( e.Node == null )
				return;
			MostRecentlySelectedNode = e.Node.Text;

			// Lookup is by the node's label, so two feeds with the same display name cannot be
			// told apart here.
			string url = Blogic.GetUrl( e.Node.Text );
			// The returned value is handed straight to the browser, so it must be something
			// Navigate accepts, such as a file path or URI.
			string uri = Blogic.CreateHtmlFromRss( url );
			
			// Then drive the browser that accepts URI's to browse this content
			axWebBrowserNews.Navigate( uri );
		}
		
		private void menuSaveConfiguration_Click(object sender, System.EventArgs e)
		{
			/*
			 * This method is envoked when the user selects the 'Save Configuration'
			 * file menu item from the main menu.  It displays a 'Save As...' type of
			 * dialog, so that the user can either accept the default file name, which
			 * is "Default.mnr", or provide another file name of his / her choosing.
			 * 
			 * After allowing the user to accept or select a file name and a path, the
			 * flat XML configuration file is written to disk, using the file name that
			 * has been selected.
			 */
			SaveFileDialog chooser = new SaveFileDialog();

			/*
			 * This sets the default file name.
			 */
			chooser.FileName = "Default.mnr";

			/*
			 * We always want to add the users flat file XML type extension!
			 */
			chooser.AddExtension = true;
			chooser.DefaultExt = "mnr";

			/*
			 * Then set the dialog up for saving to file system, and show the dialog
			 */
			chooser.Title = "MyNewsReader - Save Configuration File";

			/*
			 * Display the Dialog
			 */
			if( chooser.ShowDialog() != DialogResult.OK )
				return;
			if( !Blogic.SaveConfig( chooser.FileName ) )
			{
				MessageBox.Show( "Unable to Save Config", "MyNewsReader");
			}
		}
		
		private void menuLoadConfiguration_Click(object sender, System.EventArgs e)
		{
			/*
			 * If the user selects the 'Load Configuration' menu item, this method
			 * will eventually be called.  First, another file system dialog is presented,
			 * and the user is allowed to browse for alternate flat file XML configuration
			 * files to load.  This simply works much like the 'Save Configuration User
			 * Interface.
			 * 
			 * Compare this code to the previous user interface.  They are virtually identical.
			 * The only real differences here are that 'load' operation is performed (instead
			 * of the 'save' that was performed in the previous method).   The rest of this code
			 * simply loads the specified flat file and updates the user interface and internal
			 * tables to reflect the new user's requirements.  If the load operation fails,
			 * the user is notified via a message box.  Otherwise, the new set of news feed
			 * topics is displayed in the topic tree.
			 */
			OpenFileDialog chooser = new OpenFileDialog();

			/*
			 * We always want to add the users flat file XML type extension!
			 */
			chooser.AddExtension = true;
			chooser.DefaultExt = "mnr";

			/*
			 * Then set the dialog up for loading from file system, and show the dialog
			 */
			chooser.Title = "MyNewsReader - Load Configuration File";

			/*
			 * Display the Dialog
			 */
			if( chooser.ShowDialog() != DialogResult.OK )
				return;
			if( !Blogic.LoadConfig( chooser.FileName ) )
			{
				MessageBox.Show( "Unable to Load Config", "MyNewsReader");
			}
			else
				/*
				 * Now that the user's news feed topic list has been updated, it's
				 * time to update the user interface so that the changes are now 
				 * visible to the end user.  This effectively grows new branches
				 * to the Treeview, based on the current configuration parameter
				 * specified by the user.
				 */
				GrowTreeWithCurrentConfigInfo();
		}
		
		private void GrowTreeWithCurrentConfigInfo()
		{
			/*
			 * Before growing any new branches in the UI, the machine regains
			 * the root of the tree.  Wipe out the existing tree.
			 */
			treeViewNewsFeed.Nodes.Clear();

			/*
			 * Ask the business logic layer for the user's current list of news
			 * feed topic display names, and add all of them to the user interface.
			 */
			foreach (string displayName in Blogic.GetNewsItemDisplayList())
				treeViewNewsFeed.Nodes.Add( displayName );

			/*
			 * When a new tree has grown, this forces it to be displayed.  New nodes
			 * may or may not show without this method being called, so it's a good
			 * idea to call it at this point, to be safe.
			 */
			treeViewNewsFeed.Refresh();
		}
		
		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			/*
			 * If the user right clicks his/her mouse button over a news topic, a
			 * small menu event button will appear.  Selecting 'Delete' from this
			 * menu will eventually call this method.  The end result is that the
			 * news feed topic label currently displayed, will be removed from the
			 * visible list of named news feed topics, and it will also be removed
			 * from the business logic layer's table of topics that it stores and
			 * manages.
			 */
			
			/*
			 * Tell the business logic layer to remove the topic node that
			 * corresponds to the displayed label in the user interface.
			 */
			Blogic.RemoveNode( MostRecentlySelectedNode );
			MostRecentlySelectedNode = null;

			/*
			 * Then update the user interface to reflect the new list of news
			 * feed topics being managed by the business logic.
			 */
			GrowTreeWithCurrentConfigInfo();
		}

		private void menuItemDeleteMM_Click(object sender, System.EventArgs e)
		{
			// The main menu Delete removes the selected feed, through the context menu handler.
			MostRecentlySelectedNode = treeViewNewsFeed.SelectedNode == null ? null : treeViewNewsFeed.SelectedNode.Text;
			this.menuItemDelete_Click( sender, e );
		}

		private void treeViewNewsFeed_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The context menu's Delete removes the feed under the right click, or none when the
			// click is on no feed.
			if( e.Button == MouseButtons.Right )
			{
				TreeNode node = treeViewNewsFeed.GetNodeAt( e.X, e.Y );
				MostRecentlySelectedNode = node == null ? null : node.Text;
			}
		}
	}//class Reader
}//namespace MyNewsReader
