/*
 * Runs the SecureDir form end to end against a local FTP server and a throwaway ht.xml. FtpServer
 * is an xUnit class fixture, so one pyftpdlib process and one served folder are shared by every
 * test in the class, and files left there by one test stay visible to the next. Each test gets its
 * own SecureDirTests instance, whose constructor writes a fresh ht.xml into a new temp folder.
 * Start must run before any other step, since it points the form at that folder and shows it.
 * Buttons are pressed and message boxes answered through Ui, and results are checked on disk, in
 * the served folder and in the form's controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A local FTP server with the user webuser, password geheim, and the folder geschuetzt.
    /// </summary>
    public class FtpServer : IDisposable
    {
        /// <summary>
        /// Random folder under the temp path, so separate runs do not share files; the server uses
        /// it as its root and Dispose deletes it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process process;

        public FtpServer()
        {
            // The served subfolder must exist before the server starts, since the tests' server
            // path points at it and Remote maps into it.
            Directory.CreateDirectory(Path.Combine(Root, "geschuetzt"));
            // Listens on loopback port 21 with write access (-w) for one user, rooted at Root; the
            // tests upload and delete, so without -w those steps would fail.
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p 21 -w -u webuser -P geheim -d " + Root);
            start.UseShellExecute = false;
            // Standard error is redirected and read asynchronously so the server's log output is
            // drained rather than filling the pipe and stalling the process.
            start.RedirectStandardError = true;
            process = Process.Start(start);
            process.BeginErrorReadLine();
            // Polls until a TCP connect succeeds, with 100 failed tries 100 ms apart (about ten
            // seconds); the 101st failure, at i == 100, is rethrown so the fixture fails instead
            // of the tests running against a dead server.
            for (int i = 0; ; i++)
            {
                try
                {
                    // A connection that opens proves the listener is up; it is closed at once and
                    // the constructor returns.
                    new TcpClient("127.0.0.1", 21).Close();
                    return;
                }
                catch (SocketException)
                {
                    if (i == 100)
                        throw;
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Maps a file name to its path on disk inside the served folder, so tests can seed or
        /// inspect what the FTP side sees without an FTP client.
        /// </summary>
        public string Remote(string file)
        {
            return Path.Combine(Root, "geschuetzt", file);
        }

        public void Dispose()
        {
            // The server is stopped before its folder is removed recursively.
            process.Kill();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// SecureDir's form as Main starts it, over an ht.xml in a temp folder as the current directory.
    /// </summary>
    public class SecureDirTests : IClassFixture<FtpServer>, IDisposable
    {
        private readonly FtpServer ftp;
        /// <summary>
        /// Per-test temp folder that acts as the program's current directory; ht.xml is written
        /// here and Dispose removes it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The local web folder inside dir; the form's local path points here, so saved .htaccess,
        /// .htpasswd and a copy of ht.xml land in it.
        /// </summary>
        private readonly string local;

        /// <summary>
        /// Builds the test's ht.xml from the template next to the test assembly: the account points
        /// at the fixture's server with its password encrypted by Security.Crypt, the paths point
        /// at the local folder and the served subfolder, and the salt is set. Two users are
        /// appended, the second inactive.
        /// </summary>
        public SecureDirTests(FtpServer ftp)
        {
            this.ftp = ftp;
            local = Path.Combine(dir, "web");
            Directory.CreateDirectory(local);
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ht.xml"));
            XmlElement account = (XmlElement)doc.SelectSingleNode("/securedir/account");
            account.SetAttribute("server", "127.0.0.1");
            account.SetAttribute("name", "webuser");
            account.SetAttribute("pwd", new Security.Crypt().Encrypt("geheim"));
            doc.SelectSingleNode("/securedir/localpath").InnerText = local;
            doc.SelectSingleNode("/securedir/serverpath").InnerText = "/geschuetzt";
            // Salt for the password hashes; the CheckForm test shows that the form resets it from
            // the first row's crypt value.
            doc.SelectSingleNode("/securedir/salt").InnerText = "ab";
            XmlNode htpasswd = doc.SelectSingleNode("/securedir/htpasswd");
            // anna's password as the program keeps it, bert's in plain text as older files hold it.
            htpasswd.AppendChild(User(doc, "anna", new Security.Crypt().Encrypt("test"), "abgOeLfPimXQo", "Y"));
            htpasswd.AppendChild(User(doc, "bert", "geheim", "abOkmxXhjDb.Y", "N"));
            doc.Save(Path.Combine(dir, "ht.xml"));
        }

        /// <summary>
        /// Builds one user element with the attributes the form reads: name, stored password,
        /// hashed password, active flag and a fixed creation date.
        /// </summary>
        private static XmlElement User(XmlDocument doc, string name, string pwd, string cpwd, string active)
        {
            XmlElement user = doc.CreateElement("user");
            user.SetAttribute("name", name);
            user.SetAttribute("pwd", pwd);
            user.SetAttribute("cpwd", cpwd);
            user.SetAttribute("active", active);
            user.SetAttribute("create", "01.02.2003");
            return user;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Sets the form's private static currentDirectory to dir by reflection before constructing
        /// it, since the form reads ht.xml from that folder. The form is then shown with any
        /// message box answered OK, and the assertion fails the test if loading showed one.
        /// </summary>
        private SecureDir.Form Start()
        {
            typeof(SecureDir.Form).GetField("currentDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, dir);
            SecureDir.Form form = new SecureDir.Form();
            Assert.Empty(Ui.Answering(DialogResult.OK, () => Ui.Show(form)));
            return form;
        }

        private static TextBox Box(Control form, string name)
        {
            return Ui.Find<TextBox>(form, name);
        }

        /// <summary>
        /// The grid's data source is a DataSet; its account table holds one row per user, and edits
        /// to it are what Save writes out.
        /// </summary>
        private static DataTable Accounts(Control form)
        {
            return ((DataSet)Ui.Find<DataGrid>(form, "nGrid").DataSource).Tables["account"];
        }

        /// <summary>
        /// PerformClick raises the click without the mouse; the result is the caption and text of
        /// each message box that was answered.
        /// </summary>
        private static List<string> Press(Control form, string button, DialogResult answer)
        {
            return Ui.Answering(answer, () => Ui.Find<Button>(form, button).PerformClick());
        }

        private static string Read(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Reads the log list's item texts in display order for Contains checks.
        /// </summary>
        private static List<string> Log(Control form)
        {
            List<string> lines = new List<string>();
            foreach (ListViewItem item in Ui.Find<ListView>(form, "lbxLog").Items)
                lines.Add(item.Text);
            return lines;
        }

        /// <summary>
        /// The password boxes show plain text: the account password and the first user's come back
        /// decrypted, while the second user's plain stored password is shown as is, so the form
        /// accepts both. The file name box holds htpasswd even though the constructor never sets
        /// it.
        /// </summary>
        [Fact]
        public void StartFillsTheBoxesAndTheGrid()
        {
            using (SecureDir.Form form = Start())
            {
                Assert.Equal("127.0.0.1", Box(form, "tbxServer").Text);
                Assert.Equal("webuser", Box(form, "tbxUsername").Text);
                Assert.Equal("geheim", Box(form, "tbxPassword").Text);
                Assert.Equal(local, Box(form, "tbxLocalPath").Text);
                Assert.Equal("/geschuetzt", Box(form, "tbxServerPath").Text);
                Assert.Equal("htpasswd", Box(form, "tbxFileName").Text);
                Assert.Equal("ab", Box(form, "tbxSalt").Text);
                DataTable accounts = Accounts(form);
                Assert.Equal(2, accounts.Rows.Count);
                Assert.Equal("test", accounts.Rows[0]["Passwort"]);
                Assert.Equal("geheim", accounts.Rows[1]["Passwort"]);
                Assert.Equal("bert", accounts.Rows[1]["Name"]);
                Assert.Equal("N", accounts.Rows[1]["Active"]);
            }
        }

        [Fact]
        public void SaveWritesHtXmlHtaccessAndTheActiveUsersHtpasswd()
        {
            using (SecureDir.Form form = Start())
            {
                DataTable accounts = Accounts(form);
                // A row with an empty name and one new active user; the count of three below shows
                // that the save keeps the new user and drops the nameless row.
                accounts.Rows.Add("", "los", null, "Y", null);
                accounts.Rows.Add("dora", "geheim", null, "Y", null);
                Assert.Empty(Press(form, "btnSave", DialogResult.OK));

                // The AuthUserFile path is built from the FTP user name: webuser gives
                // /home/we/webuser/, its first two letters and then the whole name. The later
                // check with w gives /home/w/w/, so a shorter name is used whole.
                Assert.Equal("AuthType Basic\nAuthName \"Geschuetzter Bereich\"\nAuthUserFile /home/we/webuser/geschuetzt/.htpasswd\nRequire valid-user",
                    Read(Path.Combine(local, ".htaccess")));
                // .htpasswd holds only active users that have a name, one name:hash per line
                // joined by CRLF with no trailing break. The inactive second user is left out, and
                // the new user's hash equals the template hash of that inactive user, who has the
                // same password and salt.
                Assert.Equal("anna:abgOeLfPimXQo\r\ndora:abOkmxXhjDb.Y", Read(Path.Combine(local, ".htpasswd")));
                // ht.xml is written both to the local folder and back to the current directory,
                // with the new user dated today and with both the new user's and the account's
                // passwords stored encrypted.
                foreach (string folder in new string[] { local, dir })
                {
                    XmlDocument saved = new XmlDocument();
                    saved.Load(Path.Combine(folder, "ht.xml"));
                    XmlNodeList users = saved.SelectNodes("/securedir/htpasswd/user");
                    Assert.Equal(3, users.Count);
                    Assert.Equal("dora", users[2].Attributes["name"].Value);
                    Assert.Equal(DateTime.Now.ToShortDateString(), users[2].Attributes["create"].Value);
                    Assert.Equal("geheim", new Security.Crypt().Decrypt(users[2].Attributes["pwd"].Value));
                    Assert.Equal("geheim", new Security.Crypt().Decrypt(saved.SelectSingleNode("/securedir/account/@pwd").Value));
                }

                // Changing only the user name and saving again rewrites .htaccess with the new
                // path.
                Box(form, "tbxUsername").Text = "w";
                Assert.Empty(Press(form, "btnSave", DialogResult.OK));
                Assert.Contains("AuthUserFile /home/w/w/geschuetzt/.htpasswd", Read(Path.Combine(local, ".htaccess")));
            }
        }

        [Fact]
        public void UploadPutsBothFilesOnTheServerAndLogsIt()
        {
            using (SecureDir.Form form = Start())
            {
                // Upload with no prior save still leaves both files in the local folder, and the
                // served copies have the same text.
                Assert.Empty(Press(form, "btnUpload", DialogResult.OK));
                Assert.Equal(Read(Path.Combine(local, ".htaccess")), Read(ftp.Remote(".htaccess")));
                Assert.Equal(Read(Path.Combine(local, ".htpasswd")), Read(ftp.Remote(".htpasswd")));
                List<string> log = Log(form);
                // The log records the change into the server path and one ok line for each file
                // sent.
                Assert.Contains("CWD /geschuetzt", log);
                Assert.Contains(log, line => line.StartsWith("ok ") && line.EndsWith(" ---> .htaccess"));
                Assert.Contains(log, line => line.StartsWith("ok ") && line.EndsWith(" ---> .htpasswd"));
            }
        }

        [Fact]
        public void DeleteRemovesTheFilesFromTheServerOnlyWhenConfirmed()
        {
            // Files are seeded straight into the served folder so the delete has something to
            // remove.
            File.WriteAllText(ftp.Remote(".htaccess"), "a");
            File.WriteAllText(ftp.Remote(".htpasswd"), "p");
            using (SecureDir.Form form = Start())
            {
                // Each answered box comes back as caption, colon and text; Cancel on the
                // confirmation must leave both server files in place.
                Assert.Equal(new string[] { "Achtung !: Wollen Sie die Dateien auf dem Server löschen?\n\nDas Verzeichnis ist dann nicht mehr geschützt!" },
                    Press(form, "btnDelete", DialogResult.Cancel));
                Assert.True(File.Exists(ftp.Remote(".htaccess")));
                Assert.True(File.Exists(ftp.Remote(".htpasswd")));

                Press(form, "btnDelete", DialogResult.OK);
                Assert.False(File.Exists(ftp.Remote(".htaccess")));
                Assert.False(File.Exists(ftp.Remote(".htpasswd")));
            }
        }

        [Fact]
        public void AWrongFtpPasswordIsReportedAndTheButtonsComeBack()
        {
            using (SecureDir.Form form = Start())
            {
                // A wrong FTP password makes the login fail: one box is reported, a red log line
                // is added, and afterwards the upload and delete buttons and the directory group
                // are enabled again.
                Box(form, "tbxPassword").Text = "falsch";
                Assert.Equal(new string[] { "Fehler beim Login: Upload nicht möglich. Bitte FTP Angaben überprüfen." },
                    Press(form, "btnUpload", DialogResult.OK));
                Assert.Contains(Ui.Find<ListView>(form, "lbxLog").Items.Cast<ListViewItem>(), item => item.ForeColor == Color.Red);
                Assert.True(Ui.Find<Button>(form, "btnUpload").Enabled);
                Assert.True(Ui.Find<Button>(form, "btnDelete").Enabled);
                Assert.True(Ui.Find<GroupBox>(form, "gbxDir").Enabled);
            }
        }

        [Fact]
        public void CheckFormRefusesMissingPathsAndTakesTheSaltFromTheFirstRow()
        {
            using (SecureDir.Form form = Start())
            {
                // A local path that does not exist stops the save with a box whose caption is
                // empty.
                Box(form, "tbxLocalPath").Text = Path.Combine(dir, "fehlt");
                Assert.Equal(new string[] { ": Locales Verzeichnis existiert nicht." }, Press(form, "btnSave", DialogResult.OK));

                // The suggestion is the local path after its first folder, as after a drive.
                Box(form, "tbxLocalPath").Text = local.Replace('/', '\\');
                // With the server path empty the save stops and the box is filled with a
                // suggestion: the local path from its second slash on, with the typed backslashes
                // turned back into slashes, e.g. /tmp/x/web gives /x/web.
                Box(form, "tbxServerPath").Text = "";
                Assert.Equal(new string[] { ": Server Pfad fehlt." }, Press(form, "btnSave", DialogResult.OK));
                Assert.Equal(local.Substring(local.IndexOf('/', 1)), Box(form, "tbxServerPath").Text);
                // The refused save wrote nothing locally.
                Assert.False(File.Exists(Path.Combine(local, ".htaccess")));

                // A typed salt is replaced by the one the form takes from the first row, and the
                // save then goes through with the suggested server path.
                Box(form, "tbxSalt").Text = "x";
                Press(form, "btnSave", DialogResult.OK);
                Assert.Equal("ab", Box(form, "tbxSalt").Text);
                Assert.True(File.Exists(Path.Combine(local, ".htaccess")));

                // Without a crypt in the first row the save goes on, as without any row.
                Accounts(form).Rows[0]["Crypt"] = "";
                Box(form, "tbxSalt").Text = "x";
                Assert.Empty(Press(form, "btnSave", DialogResult.OK));
            }
        }

        [Fact]
        public void AToggledAktivCellLeavesTheUserOutOfHtpasswd()
        {
            using (SecureDir.Form form = Start())
            {
                DataGrid grid = Ui.Find<DataGrid>(form, "nGrid");
                // Clicks the middle of row 0, column 4 through the display, toggling the first
                // user's active flag as a mouse would.
                Ui.Click(grid, grid.GetCellBounds(0, 4));
                Button save = Ui.Find<Button>(form, "btnSave");
                // Save is also clicked through the display rather than with PerformClick; the
                // answered boxes are not checked.
                Ui.Answering(DialogResult.OK, () => Ui.Click(save, save.ClientRectangle));
                // Both users are now inactive, so .htpasswd is written empty, while ht.xml keeps
                // the first user with active N.
                Assert.Equal("", Read(Path.Combine(local, ".htpasswd")));
                XmlDocument saved = new XmlDocument();
                saved.Load(Path.Combine(local, "ht.xml"));
                Assert.Equal("N", saved.SelectSingleNode("/securedir/htpasswd/user[@name='anna']/@active").Value);
            }
        }

        [Fact]
        public void TheMagicUserNameShowsThePassword()
        {
            using (SecureDir.Form form = Start())
            {
                // That exact user name clears PasswordChar so the password box shows its text; any
                // other name sets it back to an asterisk.
                Box(form, "tbxUsername").Text = "Zeige mir mein Passwort";
                Assert.Equal('\0', Box(form, "tbxPassword").PasswordChar);
                Box(form, "tbxUsername").Text = "webuser";
                Assert.Equal('*', Box(form, "tbxPassword").PasswordChar);
            }
        }
    }
}
