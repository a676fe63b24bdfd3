/*
 * Keeps the user lists for password-protected web directories and can upload them by FTP. The user
 * edits accounts in a grid bound to the single-table DataSet `ds`, and sets FTP and directory
 * settings in text boxes. Saving runs `CheckTable` first, so every row's crypt hash and create
 * date are current. It then writes `ht.xml` twice, plus a local `.htaccess` and password file.
 * Upload and delete each open their own FTP session through `Login` and close it with `Quit`.
 * Every FTP command and finished transfer is echoed to the log list through the client's events.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using EnterpriseDT.Net.Ftp;
using Dalsadex.WinForms;


namespace SecureDir
{
	public class Form : System.Windows.Forms.Form
	{
		/// <summary>
		/// Working directory captured once in `Main` at startup. It is used as the second `ht.xml`
		/// location and as the fallback when the chosen folder has none.
		/// </summary>
		private static string currentDirectory;
		private Xml xml = new Xml();
		/// <summary>
		/// Set by `tbxSalt_Leave` just before it refocuses the salt box, so the next `Enter` skips
		/// its hint dialog once instead of stacking it on the error message.
		/// </summary>
		private bool disableEnterEvent = false; 
		private EnterpriseDT.Net.Ftp.FTPClient ftp;
		private System.Data.DataSet ds; 
		private System.Data.DataTable account;
		private System.Data.DataColumn name;
		private System.Data.DataColumn pwd;
		private System.Data.DataColumn cryptPwd;
		private Dalsadex.WinForms.NDataGridTableStyle tableStyle;
		private Dalsadex.WinForms.DataGridTextBoxColumnEx nameStyle;
		private Dalsadex.WinForms.DataGridTextBoxColumnEx passwortStyle;
		private Dalsadex.WinForms.DataGridTextBoxColumnEx cryptStyle;
		private Dalsadex.WinForms.NDataGrid nGrid;
		private Dalsadex.WinForms.DataGridCheckBoxColumn activeStyle;
		private System.Data.DataColumn active;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Data.DataColumn create;
		private Dalsadex.WinForms.DataGridTextBoxColumnEx createStyle;
		private System.Windows.Forms.Button btnUpload;
		private System.Windows.Forms.TextBox tbxPassword;
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.TextBox tbxServer;
		private System.Windows.Forms.TextBox tbxUsername;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.Button btnFolder;
		private System.Windows.Forms.TextBox tbxLocalPath;
		private System.Windows.Forms.Label lblServerPath;
		private System.Windows.Forms.Label lblFileName;
		private System.Windows.Forms.Label lblLocalPath;
		private System.Windows.Forms.TextBox tbxFileName;
		private System.Windows.Forms.TextBox tbxServerPath;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.ListView lbxLog;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.GroupBox gbxUpload;
		private System.Windows.Forms.GroupBox gbxDir;
		private System.Windows.Forms.TextBox tbxSalt;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

        public Form()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // One FTP client serves the whole form. `Upload` and `Delete` each connect and quit it
            // per operation, and its two events feed `ShowLog`.
            ftp = new FTPClient();
            ftp.TransferCompleteEx += new TransferHandler(ftp_TransferCompleteEx);
            ftp.CommandSent +=new FTPMessageHandler(ftp_CommandSent);


			// Edit Event
			this.nameStyle.CellEditing += new DataGridCellChangeEventHandler(nameStyle_CellEditing);
			// All three editable columns rerun `CheckTable` while a cell is edited, so the
			// read-only Crypt and Create columns follow the typed values.
			this.passwortStyle.CellEditing += new DataGridCellChangeEventHandler(passwortStyle_CellEditing);
			this.activeStyle.CellEditing += new DataGridCellChangeEventHandler(activeStyle_CellEditing);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form));
			this.btnSave = new System.Windows.Forms.Button();
			this.ds = new System.Data.DataSet();
			this.account = new System.Data.DataTable();
			this.name = new System.Data.DataColumn();
			this.pwd = new System.Data.DataColumn();
			this.cryptPwd = new System.Data.DataColumn();
			this.active = new System.Data.DataColumn();
			this.create = new System.Data.DataColumn();
			this.nGrid = new Dalsadex.WinForms.NDataGrid();
			this.tableStyle = new Dalsadex.WinForms.NDataGridTableStyle();
			this.createStyle = new Dalsadex.WinForms.DataGridTextBoxColumnEx();
			this.nameStyle = new Dalsadex.WinForms.DataGridTextBoxColumnEx();
			this.passwortStyle = new Dalsadex.WinForms.DataGridTextBoxColumnEx();
			this.cryptStyle = new Dalsadex.WinForms.DataGridTextBoxColumnEx();
			this.activeStyle = new Dalsadex.WinForms.DataGridCheckBoxColumn();
			this.tbxUsername = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lblServerPath = new System.Windows.Forms.Label();
			this.lblFileName = new System.Windows.Forms.Label();
			this.gbxUpload = new System.Windows.Forms.GroupBox();
			this.lblServer = new System.Windows.Forms.Label();
			this.tbxServer = new System.Windows.Forms.TextBox();
			this.tbxPassword = new System.Windows.Forms.TextBox();
			this.gbxDir = new System.Windows.Forms.GroupBox();
			this.tbxSalt = new System.Windows.Forms.TextBox();
			this.btnFolder = new System.Windows.Forms.Button();
			this.tbxLocalPath = new System.Windows.Forms.TextBox();
			this.lblLocalPath = new System.Windows.Forms.Label();
			this.tbxFileName = new System.Windows.Forms.TextBox();
			this.tbxServerPath = new System.Windows.Forms.TextBox();
			this.btnUpload = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnDelete = new System.Windows.Forms.Button();
			this.lbxLog = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			((System.ComponentModel.ISupportInitialize)(this.ds)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.account)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nGrid)).BeginInit();
			this.gbxUpload.SuspendLayout();
			this.gbxDir.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(280, 152);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(152, 23);
			this.btnSave.TabIndex = 8;
			this.btnSave.Text = "Speichern";
			this.toolTip.SetToolTip(this.btnSave, "Erzeugt die Dateien ht.xml , .htaccess und .htpasswd.");
			this.btnSave.Click += new System.EventHandler(this.btnSpeichern_Click);
			// 
			// ds
			// 
			this.ds.DataSetName = "NewDataSet";
			this.ds.Locale = new System.Globalization.CultureInfo("de-DE");
			this.ds.Tables.AddRange(new System.Data.DataTable[] {
                                                                    this.account});
			// 
			// account
			// 
			this.account.Columns.AddRange(new System.Data.DataColumn[] {
                                                                           this.name,
                                                                           this.pwd,
                                                                           this.cryptPwd,
                                                                           this.active,
                                                                           this.create});
			this.account.TableName = "account";
			// 
			// name
			// 
			this.name.AllowDBNull = false;
			this.name.ColumnName = "Name";
			this.name.DefaultValue = "";
			// 
			// pwd
			// 
			this.pwd.AllowDBNull = false;
			this.pwd.ColumnName = "Passwort";
			this.pwd.DefaultValue = "";
			// 
			// cryptPwd
			// 
			this.cryptPwd.ColumnName = "Crypt";
			// 
			// active
			// 
			this.active.AllowDBNull = false;
			this.active.ColumnName = "Active";
			this.active.DefaultValue = "Y";
			// 
			// create
			// 
			this.create.ColumnName = "Create";
			// 
			// nGrid
			// 
			this.nGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.nGrid.CaptionVisible = false;
			this.nGrid.DataMember = "account";
			this.nGrid.DataSource = this.ds;
			this.nGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.nGrid.Location = new System.Drawing.Point(0, 0);
			this.nGrid.Name = "nGrid";
			this.nGrid.Size = new System.Drawing.Size(565, 272);
			this.nGrid.TabIndex = 1;
			this.nGrid.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
                                                                                              this.tableStyle});
			this.toolTip.SetToolTip(this.nGrid, "Einträge ohne Namen werden gelöscht. Nur die aktiven Einträge werden wirksam.");
			// 
			// tableStyle
			// 
			this.tableStyle.DataGrid = this.nGrid;
			this.tableStyle.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
                                                                                                         this.createStyle,
                                                                                                         this.nameStyle,
                                                                                                         this.passwortStyle,
                                                                                                         this.cryptStyle,
                                                                                                         this.activeStyle});
			this.tableStyle.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.tableStyle.MappingName = "account";
			this.tableStyle.RowHeadersVisible = false;
			// 
			// createStyle
			// 
			this.createStyle.BackColor = System.Drawing.SystemColors.Window;
			this.createStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			this.createStyle.Format = "";
			this.createStyle.FormatInfo = null;
			this.createStyle.HeaderText = "Erstellt";
			this.createStyle.MappingName = "Create";
			this.createStyle.MaxLength = 32767;
			this.createStyle.ReadOnly = true;
			this.createStyle.Width = 65;
			// 
			// nameStyle
			// 
			this.nameStyle.BackColor = System.Drawing.SystemColors.Window;
			this.nameStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			this.nameStyle.Format = "";
			this.nameStyle.FormatInfo = null;
			this.nameStyle.HeaderText = "Name";
			this.nameStyle.MappingName = "Name";
			this.nameStyle.MaxLength = 30;
			this.nameStyle.Width = 165;
			// 
			// passwortStyle
			// 
			this.passwortStyle.BackColor = System.Drawing.SystemColors.Window;
			this.passwortStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			this.passwortStyle.Format = "";
			this.passwortStyle.FormatInfo = null;
			this.passwortStyle.HeaderText = "Passwort";
			this.passwortStyle.MappingName = "Passwort";
			this.passwortStyle.MaxLength = 30;
			this.passwortStyle.Width = 150;
			// 
			// cryptStyle
			// 
			this.cryptStyle.BackColor = System.Drawing.SystemColors.Window;
			this.cryptStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			this.cryptStyle.Format = "";
			this.cryptStyle.FormatInfo = null;
			this.cryptStyle.HeaderText = "Crypt Passwort";
			this.cryptStyle.MappingName = "Crypt";
			this.cryptStyle.MaxLength = 30;
			this.cryptStyle.ReadOnly = true;
			this.cryptStyle.Width = 150;
			// 
			// activeStyle
			// 
			this.activeStyle.BackColor = System.Drawing.SystemColors.Window;
			this.activeStyle.ForeColor = System.Drawing.SystemColors.WindowText;
			this.activeStyle.HeaderText = "Aktiv";
			this.activeStyle.MappingName = "Active";
			this.activeStyle.NullValue = "N";
			this.activeStyle.TrueValue = "Y";
			this.activeStyle.FalseValue = "N";
			this.activeStyle.Width = 34;
			// 
			// tbxUsername
			// 
			this.tbxUsername.Location = new System.Drawing.Point(72, 56);
			this.tbxUsername.Name = "tbxUsername";
			this.tbxUsername.Size = new System.Drawing.Size(216, 20);
			this.tbxUsername.TabIndex = 2;
			this.tbxUsername.Text = "";
			this.toolTip.SetToolTip(this.tbxUsername, "Username für Upload");
			this.tbxUsername.TextChanged += new System.EventHandler(this.tbxUsername_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 24);
			this.label1.TabIndex = 3;
			this.label1.Text = "Username";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 24);
			this.label2.TabIndex = 4;
			this.label2.Text = "Passwort";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblServerPath
			// 
			this.lblServerPath.Location = new System.Drawing.Point(8, 56);
			this.lblServerPath.Name = "lblServerPath";
			this.lblServerPath.Size = new System.Drawing.Size(64, 24);
			this.lblServerPath.TabIndex = 5;
			this.lblServerPath.Text = "Server Pfad";
			this.lblServerPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblFileName
			// 
			this.lblFileName.Location = new System.Drawing.Point(8, 88);
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.Size = new System.Drawing.Size(56, 24);
			this.lblFileName.TabIndex = 6;
			this.lblFileName.Text = "htpasswd";
			this.lblFileName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// gbxUpload
			// 
			this.gbxUpload.Controls.Add(this.lblServer);
			this.gbxUpload.Controls.Add(this.tbxServer);
			this.gbxUpload.Controls.Add(this.tbxPassword);
			this.gbxUpload.Controls.Add(this.label1);
			this.gbxUpload.Controls.Add(this.label2);
			this.gbxUpload.Controls.Add(this.tbxUsername);
			this.gbxUpload.Location = new System.Drawing.Point(16, 16);
			this.gbxUpload.Name = "gbxUpload";
			this.gbxUpload.Size = new System.Drawing.Size(296, 120);
			this.gbxUpload.TabIndex = 11;
			this.gbxUpload.TabStop = false;
			this.gbxUpload.Text = "FTP Upload";
			// 
			// lblServer
			// 
			this.lblServer.Location = new System.Drawing.Point(8, 24);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(56, 24);
			this.lblServer.TabIndex = 7;
			this.lblServer.Text = "Server";
			this.lblServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbxServer
			// 
			this.tbxServer.Location = new System.Drawing.Point(72, 24);
			this.tbxServer.Name = "tbxServer";
			this.tbxServer.Size = new System.Drawing.Size(216, 20);
			this.tbxServer.TabIndex = 1;
			this.tbxServer.Text = "";
			this.toolTip.SetToolTip(this.tbxServer, "Servername für Upload.");
			// 
			// tbxPassword
			// 
			this.tbxPassword.Location = new System.Drawing.Point(72, 88);
			this.tbxPassword.Name = "tbxPassword";
			this.tbxPassword.PasswordChar = '*';
			this.tbxPassword.Size = new System.Drawing.Size(216, 20);
			this.tbxPassword.TabIndex = 3;
			this.tbxPassword.Text = "";
			this.toolTip.SetToolTip(this.tbxPassword, "Passwort für Upload.");
			// 
			// gbxDir
			// 
			this.gbxDir.Controls.Add(this.tbxSalt);
			this.gbxDir.Controls.Add(this.btnFolder);
			this.gbxDir.Controls.Add(this.tbxLocalPath);
			this.gbxDir.Controls.Add(this.lblLocalPath);
			this.gbxDir.Controls.Add(this.tbxFileName);
			this.gbxDir.Controls.Add(this.tbxServerPath);
			this.gbxDir.Controls.Add(this.lblServerPath);
			this.gbxDir.Controls.Add(this.lblFileName);
			this.gbxDir.Location = new System.Drawing.Point(320, 16);
			this.gbxDir.Name = "gbxDir";
			this.gbxDir.Size = new System.Drawing.Size(288, 120);
			this.gbxDir.TabIndex = 12;
			this.gbxDir.TabStop = false;
			this.gbxDir.Text = "Zu schützendes Verzeichnis";
			// 
			// tbxSalt
			// 
			this.tbxSalt.Location = new System.Drawing.Point(248, 88);
			this.tbxSalt.MaxLength = 2;
			this.tbxSalt.Name = "tbxSalt";
			this.tbxSalt.Size = new System.Drawing.Size(32, 20);
			this.tbxSalt.TabIndex = 1000;
			this.tbxSalt.TabStop = false;
			this.tbxSalt.Text = "";
			this.toolTip.SetToolTip(this.tbxSalt, "Ersten beiden Zeichen von \'Crypt Password\'. Zu ermitteln über die arcor Seite.");
			this.tbxSalt.Leave += new System.EventHandler(this.tbxSalt_Leave);
			this.tbxSalt.Enter += new System.EventHandler(this.tbxSalt_Enter);
			// 
			// btnFolder
			// 
			this.btnFolder.Image = ((System.Drawing.Image)(resources.GetObject("btnFolder.Image")));
			this.btnFolder.Location = new System.Drawing.Point(256, 24);
			this.btnFolder.Name = "btnFolder";
			this.btnFolder.Size = new System.Drawing.Size(24, 23);
			this.btnFolder.TabIndex = 4;
			this.toolTip.SetToolTip(this.btnFolder, "Verzeichnis wählen.");
			this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
			// 
			// tbxLocalPath
			// 
			this.tbxLocalPath.Location = new System.Drawing.Point(88, 24);
			this.tbxLocalPath.Name = "tbxLocalPath";
			this.tbxLocalPath.ReadOnly = true;
			this.tbxLocalPath.Size = new System.Drawing.Size(168, 20);
			this.tbxLocalPath.TabIndex = 100;
			this.tbxLocalPath.TabStop = false;
			this.tbxLocalPath.Text = "";
			this.toolTip.SetToolTip(this.tbxLocalPath, "Lokaler Pfad des zu schützenden Verzeichnisses.");
			this.tbxLocalPath.TextChanged += new System.EventHandler(this.tbxLocalPath_TextChanged);
			// 
			// lblLocalPath
			// 
			this.lblLocalPath.Location = new System.Drawing.Point(8, 24);
			this.lblLocalPath.Name = "lblLocalPath";
			this.lblLocalPath.Size = new System.Drawing.Size(72, 24);
			this.lblLocalPath.TabIndex = 8;
			this.lblLocalPath.Text = "Lokaler Pfad";
			this.lblLocalPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbxFileName
			// 
			this.tbxFileName.Location = new System.Drawing.Point(88, 88);
			this.tbxFileName.Name = "tbxFileName";
			this.tbxFileName.Size = new System.Drawing.Size(152, 20);
			this.tbxFileName.TabIndex = 6;
			this.tbxFileName.Text = "";
			this.toolTip.SetToolTip(this.tbxFileName, "Name der Passwort Datei, z. B. htpasswd");
			// 
			// tbxServerPath
			// 
			this.tbxServerPath.Location = new System.Drawing.Point(88, 56);
			this.tbxServerPath.Name = "tbxServerPath";
			this.tbxServerPath.Size = new System.Drawing.Size(192, 20);
			this.tbxServerPath.TabIndex = 5;
			this.tbxServerPath.Text = "";
			// 
			// btnUpload
			// 
			this.btnUpload.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnUpload.Location = new System.Drawing.Point(16, 152);
			this.btnUpload.Name = "btnUpload";
			this.btnUpload.Size = new System.Drawing.Size(240, 23);
			this.btnUpload.TabIndex = 7;
			this.btnUpload.Text = "Speichern + Upload";
			this.toolTip.SetToolTip(this.btnUpload, "Erzeugt die Dateien ht.xml , .htaccess und .htpasswd. Die letzen beiden werden au"+
				"f die Homepage hochgeladen.");
			this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.Description = "Bitte wählen Sie das lokale Verzeichnis der Homepage, welches geschützt werden so"+
				"ll.";
			this.folderBrowserDialog.SelectedPath = "C:\\";
			this.folderBrowserDialog.ShowNewFolderButton = false;
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(456, 152);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(152, 23);
			this.btnDelete.TabIndex = 101;
			this.btnDelete.TabStop = false;
			this.btnDelete.Text = "Löschen (Server)";
			this.toolTip.SetToolTip(this.btnDelete, "Löscht die Dateien ht.xml , .htaccess und .htpasswd auf dem Server. Das Verzeichn"+
				"is ist dann nicht mehr geschützt.");
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// lbxLog
			// 
			this.lbxLog.AllowColumnReorder = true;
			this.lbxLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lbxLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                     this.columnHeader1});
			this.lbxLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbxLog.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lbxLog.Location = new System.Drawing.Point(0, 0);
			this.lbxLog.MultiSelect = false;
			this.lbxLog.Name = "lbxLog";
			this.lbxLog.Size = new System.Drawing.Size(565, 272);
			this.lbxLog.TabIndex = 18;
			this.lbxLog.TabStop = false;
			this.toolTip.SetToolTip(this.lbxLog, "FTP Log Informationen.");
			this.lbxLog.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Log Messages";
			this.columnHeader1.Width = 563;
			// 
			// tabControl1
			// 
			this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Left;
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tabControl1.ItemSize = new System.Drawing.Size(137, 19);
			this.tabControl1.Location = new System.Drawing.Point(16, 184);
			this.tabControl1.Multiline = true;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(592, 280);
			this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.tabControl1.TabIndex = 19;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.nGrid);
			this.tabPage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tabPage1.Location = new System.Drawing.Point(23, 4);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(565, 272);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Accounts";
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.lbxLog);
			this.tabPage2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tabPage2.Location = new System.Drawing.Point(23, 4);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(565, 272);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "FTP Log";
			// 
			// Form
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(614, 478);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnUpload);
			this.Controls.Add(this.gbxDir);
			this.Controls.Add(this.gbxUpload);
			this.Controls.Add(this.btnSave);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Form";
			this.Text = "seHPdi - Secure HP Directory (Version 1.1)";
			this.Load += new System.EventHandler(this.Form_Load);
			((System.ComponentModel.ISupportInitialize)(this.ds)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.account)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nGrid)).EndInit();
			this.gbxUpload.ResumeLayout(false);
			this.gbxDir.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Read before any dialog runs, so the fallback `ht.xml` path stays the startup folder.
			currentDirectory = System.IO.Directory.GetCurrentDirectory();
			Application.Run(new Form());
		}
		
		#region Upload, Delete
		private void Upload(string path, string htaccess, string htpasswd)
		{
			if( !Login() )
			{
				return;
			}

			try
			{
				// The paths passed in are local file paths. They go up under the remote names,
				// relative to the server directory just entered.
				ftp.ChDir(path);
				ftp.Put(htaccess,
						RemoteHtaccess());
				ftp.Put(htpasswd,
						RemoteHtpasswd());
			}
			catch(Exception ex)
			{
				ShowLog(ex.Message, true);
			}
			
			// Reached both after success and after a logged failure, so the connection is closed
			// either way.
			ftp.Quit();
		}
		
		private void Delete(string path, string htaccess, string htpasswd)
		{
			if( !Login() )
			{
				return;
			}

			try
			{
				// A failed directory change aborts the whole delete. It re-enables the buttons and
				// the focus moves to the server path box.
				ftp.ChDir(path);
			}
			catch(Exception ex)
			{
				ShowLog(ex.Message, true);
				MessageBox.Show(this, "Server Verzeichnis existiert nicht.",
									  "Fehler beim Löschen");
				ButtonState(true);
				tbxServerPath.Focus();
				ftp.Quit();
				return;
			}
			
			// Each file is deleted in its own try, so a missing `.htaccess` does not stop the
			// password file from being removed.
			try
			{
				ftp.Delete(RemoteHtaccess());
			}
			catch(Exception ex)
			{
				ShowLog(ex.Message, true);
			}

			try
			{
				ftp.Delete(RemoteHtpasswd());
			}
			catch(Exception ex)
			{
				ShowLog(ex.Message, true);
			}
			
			ftp.Quit();
		}

		private bool Login()
		{
			// Connection settings are read from the text boxes at call time, trimmed. On any
			// failure the session is quit, the buttons are re-enabled and false is returned.
			ftp.RemoteHost = tbxServer.Text.Trim();
			try
			{
				ftp.Connect();
				ftp.Login(tbxUsername.Text.Trim(), tbxPassword.Text.Trim());
			}
			catch(Exception ex)
			{
				ShowLog(ex.Message, true);
				ftp.Quit();
				MessageBox.Show(this, "Upload nicht möglich. Bitte FTP Angaben überprüfen.",
									  "Fehler beim Login");
				ButtonState(true);
				tbxServer.Focus();
				return false;
			}
			return true;
		}
		#endregion

		#region Write files
		private void WriteHtaccess()
		{
			string content = xml.Htaccess;

			// Fills the template placeholders in order. The first two characters of the username
			// go to {0} ("bob" gives "bo"; a one-character name stays whole). {1} is the full
			// username. The server path without its first character goes to {2} ("/secure" gives
			// "secure"). {3} is the password file name. Tabs are removed and the ends trimmed
			// before writing.
			content = String.Format(content,
								    tbxUsername.Text.Substring(0, Math.Min(2, tbxUsername.Text.Length)),
								    tbxUsername.Text,
								    tbxServerPath.Text.Substring(1),
									tbxFileName.Text
									);

			WriteFile(LocalHtaccess(),
					  content.Replace("\t", "").Trim() );
		}

		private void WriteHtpasswd()
		{
			string content = "";
			// Only rows whose Active value is "Y" become lines of the form `name:crypt`. Column
			// lookup here matches the capitalised column names case-insensitively. The final Trim
			// drops the trailing CRLF: rows bob/Y and amy/N produce the single line for bob.
			foreach(System.Data.DataRow r in account.Rows)
			{
				if(r["active"].ToString() == "Y")
				{
					content = content + r["name"].ToString() + ":" + r["crypt"].ToString() + "\r\n";
				}
			}
			WriteFile(LocalHtpasswd(),
					  content.Replace("\t", "").Trim() );
		}

		/// <summary>
		/// Checks the DataColumn 'create' and the new DataColumn 'crypt' 
		/// </summary>
		private void CheckTable()
		{
			ArrayList deleteList = new ArrayList();

			foreach(System.Data.DataRow r in account.Rows)
			{
				// A create date is stamped only once, on rows that have none.
				if(r["create"] == System.DBNull.Value)
				{
					r["create"] = DateTime.Now.ToShortDateString();
				}

				// The hash is recomputed from the plain password on every call, using the
				// two-character salt box, so changing the salt rehashes all rows.
				r["crypt"] = DigiWar.Security.Cryptography.UnixCrypt.Crypt(tbxSalt.Text, r["passwort"].ToString());

				if(r["name"].ToString() == "")
				{
					deleteList.Add(r);
				}
			}

			// Rows without a name are collected first and deleted after the loop, so the Rows
			// collection is not changed while it is being enumerated.
			foreach(System.Data.DataRow dr in deleteList)
			{
				dr.Delete();
			}
		}
		
		private void WriteFile(string name, string content)
		{
			System.IO.StreamWriter sw = new System.IO.StreamWriter(name);
			sw.Write(content);
			sw.Close();
		}

		private string LocalHtaccess()
		{
			// Trailing backslashes are trimmed so that "C:\www\" and "C:\www" both give
			// "C:\www\.htaccess".
			return tbxLocalPath.Text.Trim().TrimEnd('\\') + "\\.htaccess";
		}

		private string LocalHtpasswd()
		{
			return tbxLocalPath.Text.Trim().TrimEnd('\\') + "\\." + tbxFileName.Text.Trim();
		}
		
		private string RemoteHtaccess()
		{
			return ".htaccess";
		}

		private string RemoteHtpasswd()
		{
			// Leading and trailing dots and backslashes are trimmed before one dot is prefixed, so
			// "htpasswd" and ".htpasswd" both become ".htpasswd".
			return  "." + tbxFileName.Text.Trim().Trim(new Char[] {'\\', '.'});
		}

		private string NameHtXml(bool write)
		{
			string name = tbxLocalPath.Text.Trim() + "\\ht.xml";

			// For writing, the path inside the chosen folder is always returned. For reading, it
			// falls back to the startup folder copy when the chosen folder has no `ht.xml`.
			if(System.IO.File.Exists(name) || write)
			{
				return name;
			}
			else
			{
				return currentDirectory + "\\ht.xml";
			}
		}
		#endregion
		
		private void Save()
		{
			// Runs first so the crypt values are current before they reach `SetAccounts` and the
			// password file.
			CheckTable();

			xml.Account["server"].Value = tbxServer.Text; 
			xml.Account["name"].Value = tbxUsername.Text;

			Security.Crypt c = new Security.Crypt();
			// The FTP password is stored only in its encrypted form, which `ReadXml` reverses.
			xml.Account["pwd"].Value = c.Encrypt(tbxPassword.Text);
			
			xml.LocalPath = tbxLocalPath.Text;
			xml.ServerPath = tbxServerPath.Text;
			xml.FileName = tbxFileName.Text;
			xml.Salt = tbxSalt.Text;

			xml.SetAccounts(ds.Tables["account"]);
			
			// Written both beside the protected folder and in the startup folder. The startup copy
			// is what `ReadXml` falls back to when the chosen folder has none.
			xml.Write(NameHtXml(true));
			xml.Write(currentDirectory + "\\ht.xml");
			
			WriteHtaccess();
			WriteHtpasswd();
		}

		private bool CheckForm()
		{
			if( !System.IO.Directory.Exists(tbxLocalPath.Text) )
			{
				MessageBox.Show(this, "Locales Verzeichnis existiert nicht.");
				return false;
			}

			if( tbxServerPath.Text == "" )
			{
				MessageBox.Show(this, "Server Pfad fehlt.");
				// Proposes a server path from the local one. The user must confirm it by clicking
				// again, because false is still returned.
				tbxServerPath.Text = SubDir(tbxLocalPath.Text);
				tbxServerPath.Focus();
				return false;
			}

			if( tbxSalt.Text.Length != 2 )
			{
				// A missing salt is taken from the first two characters of the first row's
				// existing hash when there is one. Otherwise only the focus moves, and the form
				// still counts as valid.
				if(ds.Tables["account"].Rows.Count > 0 && ds.Tables["account"].Rows[0]["crypt"].ToString().Length >= 2)
				{
					tbxSalt.Text = ds.Tables["account"].Rows[0]["crypt"].ToString().Substring(0, 2);
				}
				else
				{
					tbxSalt.Focus();
				}
			}
			return true;
		}

		private string SubDir(string dir)
		{
			// Skips the first two path segments. For "C:\www\secure" the first backslash is at 2,
			// the second at 6, giving "/secure". With no second backslash, "/" is returned.
			int i = tbxLocalPath.Text.IndexOf("\\") + 1;
			i = tbxLocalPath.Text.IndexOf("\\", i);
			
			string dirName = "/";
			if(i >= 0)
			{
				dirName = tbxLocalPath.Text.Substring(i).Replace("\\", "/");
			}

			return dirName;
		}

		private void ButtonState(bool state)
		{
			Cursor.Current = Cursors.WaitCursor;
			Cursor.Show();
			gbxUpload.Enabled = state;
			gbxDir.Enabled = state;
			btnDelete.Enabled = state;
			btnSave.Enabled = state;
			btnUpload.Enabled = state;

			gbxUpload.Enabled = state;
			gbxDir.Enabled = state;
			Cursor.Current = Cursors.Default;
			Cursor.Show();
		}

		private void ShowLog(string message, bool error)
		{
			ListViewItem item = new ListViewItem(message, 0);
			if(error)
			{
				// Error lines are shown in bold red. `Update` repaints at once, so messages appear
				// while the FTP calls are still running on this thread.
				item.Font = new Font(item.Font, item.Font.Style | FontStyle.Bold);
				item.ForeColor = Color.Red;
			}
			
			lbxLog.Items.Add(item);
			lbxLog.EnsureVisible(lbxLog.Items.Count - 1);
			lbxLog.Invalidate();
			lbxLog.Update();
		}

		private void ReadXml(bool localPath)
		{
			try
			{
				// Split into three try blocks, so a bad stored password (for example, one that
				// cannot be decrypted) does not stop the paths and accounts from loading.
				xml.Read( NameHtXml(false) );
				tbxServer.Text = xml.Account["server"].Value;
				tbxUsername.Text = xml.Account["name"].Value;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Fehler in ht.xml");
			}
			
			try
			{
				Security.Crypt c = new Security.Crypt();
				tbxPassword.Text = c.Decrypt(xml.Account["pwd"].Value);
			}
			catch{}

			try
			{
				// False when called from the local path's TextChanged. This keeps the box being
				// changed from being overwritten and firing again.
				if(localPath)
				{
					tbxLocalPath.Text = xml.LocalPath;
				}
				tbxServerPath.Text = xml.ServerPath;
				tbxFileName.Text = xml.FileName;

				xml.GetAccounts(ds.Tables["account"]); 
				tbxSalt.Text = xml.Salt;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Fehler in ht.xml");
			}
		}

		private void Form_Load(object sender, System.EventArgs e)
		{
			ReadXml(true);
			tbxServer.Focus();
		}
		
		private void btnFolder_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog.SelectedPath = tbxLocalPath.Text.Trim();
			DialogResult result =  folderBrowserDialog.ShowDialog();
			
			if(result == DialogResult.OK)
			{
				// Clearing the text first makes TextChanged fire even when the same folder is
				// chosen again, which reloads its `ht.xml`.
				tbxLocalPath.Text = "";
				tbxLocalPath.Text = folderBrowserDialog.SelectedPath;
			}
		}

		private void btnUpload_Click(object sender, System.EventArgs e)
		{
			ButtonState(false);
			// The server path is read before `CheckForm`, which may overwrite an empty path with a
			// proposal. That proposal is only used after the user clicks again.
			string path = tbxServerPath.Text.Trim();
			if( CheckForm() )
			{
				Save();
				Upload(path,
					   LocalHtaccess(),
					   LocalHtpasswd() );
			}
			ButtonState(true);
		}
		
		private void btnSpeichern_Click(object sender, System.EventArgs e)
		{
			ButtonState(false);
			if( CheckForm() )
			{
				Save();
			}
			ButtonState(true);
		}
		
		private void nameStyle_CellEditing(object sender, Dalsadex.WinForms.DataGridCellChangeEventArgs e)
		{
			CheckTable();
		}

		private void passwortStyle_CellEditing(object sender, Dalsadex.WinForms.DataGridCellChangeEventArgs e)
		{
			CheckTable();
		}
		
		private void activeStyle_CellEditing(object sender, Dalsadex.WinForms.DataGridCellChangeEventArgs e)
		{
			CheckTable();
		}

		private void tbxLocalPath_TextChanged(object sender, System.EventArgs e)
		{
			ReadXml(false);
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			ButtonState(false);
			btnDelete.Enabled = false;
			DialogResult result = MessageBox.Show(this,
												  "Wollen Sie die Dateien auf dem Server löschen?\n\nDas Verzeichnis ist dann nicht mehr geschützt!",
												  "Achtung !",
												  MessageBoxButtons.OKCancel);
			// Lets the form repaint after the dialog closes, before the blocking FTP calls start.
			Application.DoEvents();
			if(result == DialogResult.OK)
			{
				string path = tbxServerPath.Text.Trim();
				Delete(path,
					   RemoteHtaccess(),
					   RemoteHtpasswd());
			}
			ButtonState(true);
		}	
		
		private void ftp_CommandSent(object sender, FTPMessageEventArgs e)
		{
			ShowLog(e.Message, false);
		}

		private void ftp_TransferCompleteEx(object sender, TransferEventArgs e)
		{
			// Logs each completed transfer as its local path and remote name.
			ShowLog("ok " + e.LocalFilePath + " ---> " + e.RemoteFilename, false);
		}
		
		private void tbxSalt_Enter(object sender, System.EventArgs e)
		{
			if(disableEnterEvent)
			{
				disableEnterEvent = false;
				return;
			}
			string txt = "Die ersten beiden Zeichen von 'Crypt Passwort'.\r\n\r\n";
			txt += "Auf der arcor-html-Seite ein beliebiges Passwort \r\n";
			txt += "verschüsseln lassen und die ersten beiden Zeichen \r\n";
			txt += "hier eintragen. \r\n\r\n";
			txt += "Auf Gross- und Kleinbuchstaben achten!";
			MessageBox.Show(this, txt, "Hinweis", MessageBoxButtons.OK);
		}

		private void tbxSalt_Leave(object sender, System.EventArgs e)
		{
			// An invalid salt keeps the focus in the box until it holds exactly two characters.
			if( tbxSalt.Text.Length != 2 )
			{
				MessageBox.Show(this, "Zwei Zeichen sind erforderlich.", "Fehler" , MessageBoxButtons.OK);
				disableEnterEvent = true;
				tbxSalt.Focus();
			}
		}

		private void tbxUsername_TextChanged(object sender, System.EventArgs e)
		{
			// Entering exactly this text as the username clears the mask character, so the stored
			// FTP password shows in plain text. Any other text restores the asterisks.
			if(tbxUsername.Text == "Zeige mir mein Passwort")
			{
				tbxPassword.PasswordChar = '\0';
				return;
			}

			tbxPassword.PasswordChar = '*';
		}
	}
}
