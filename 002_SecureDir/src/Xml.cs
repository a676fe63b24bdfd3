/*
 * Wraps one in-memory XmlDocument rooted at a securedir element and exposes its children as typed
 * properties: the paths, file name, salt, htaccess text and account list. Read loads the document
 * from a file, the properties and account methods then read or edit that same document, and Write
 * saves it, so nothing is persisted until Write is called. Accounts move between the XML and a
 * DataTable, with passwords encrypted by Security.Crypt on the way out and decrypted on the way
 * in. Most setters only change elements that already exist, so Read should run before them.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;

namespace SecureDir
{
    public class Xml
    {
        /// <summary>
        /// The single document shared by every member; it starts empty, so the string getters
        /// return "" and the setters throw until Read has loaded a file.
        /// </summary>
        private XmlDocument xmldoc;

        public Xml()
        {
            xmldoc = new XmlDocument();
        }

        public void Write(string file)
        {
            using (XmlTextWriter writer = new XmlTextWriter(file, Encoding.UTF8))
            {
                // Nested elements are indented with four spaces each.
                writer.Indentation = 4;
                writer.IndentChar = ' ';
                writer.Formatting = Formatting.Indented;
                xmldoc.WriteContentTo(writer);
                writer.Flush();
                writer.Close();
            }
        }

        public void Read(string file)
        {
            using (XmlTextReader reader = new XmlTextReader(file))
            {
                // With the resolver set to null, the reader does not fetch external resources such
                // as a referenced DTD while loading.
                reader.XmlResolver = null;
                // Load replaces the whole previous content of the shared document.
                xmldoc.Load(reader);
                reader.Close();
            }
        }

        public void SetDirectory(string dir)
        {
        }
        #region
        // feld: localer Pfad -----------------------------------------------
        /*
         * Darf nicht leer sein!
         */
        public string LocalPath
        {
            get
            {
                // The getter maps a missing element to an empty string; the setter below has no
                // such check and needs the element to exist already.
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/localpath");
                if (node == null)
                    return "";
                return node.InnerText;
            }
            set
            {
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/localpath");
                node.InnerText = value;
            }
        }
        // -- end feld
        #endregion

        #region
        // feld: Server Pfad ------------------------------------------------
        /*
         * Darf nicht leer sein !
         */
        public string ServerPath
        {
            get
            {
                // Same pattern as LocalPath: "" when the element is absent, while the setter
                // requires the element.
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/serverpath");
                if (node == null)
                    return "";
                return node.InnerText;
            }
            set
            {
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/serverpath");
                node.InnerText = value;
            }
        }
        // -- end 
        #endregion

        #region
        // feld: Account ----------------------------------------------------
        /*
         *  Liefert die Attribute des feldes Account
         */
        public XmlAttributeCollection Account
        {
            get
            {
                // Returns the live attribute collection, so changes to it edit the document
                // directly; a missing account element leads to a NullReferenceException here.
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/account");
                return node.Attributes;
            }
        }

        #endregion

        #region
        // feld: FileName -------------------------------------------------
        /*
         * Darf nicht leer sein !
         */
         public string FileName
        {
            get
            {
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/filename");
                if (node == null)
                    return "";
                return node.InnerText;
            }
            set
            {
                // The setter expects an existing filename element, which Salt also uses as its
                // insertion point.
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/filename");
                node.InnerText = value;
            }
        }
        #endregion

        #region
        // feld: salt --------------------------------------------------
        /*
         * Wenn leer, dann ist kein htaccess eingetragen.
         */
        public string Salt
        {
            get
            {
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/salt");
                if (node == null)
                    return ""; // kein salt
                return node.InnerText;
            }
            set
            {
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/salt");
                // Unlike the other setters, this one creates the element when it is absent and
                // places it right after filename; if filename is missing too, InsertAfter with a
                // null reference node puts salt first under securedir.
                if (node == null)
                {
                    XmlNode parent = xmldoc.SelectSingleNode(@"/securedir");
                    node = xmldoc.CreateNode(XmlNodeType.Element, "salt", "");
                    parent.InsertAfter(node, xmldoc.SelectSingleNode(@"/securedir/filename"));

                }
                // An empty value is stored as "??", so after setting "" the getter returns "??"
                // rather than the "" that means no salt.
                if (value == "") 
                    value = "??";
                node.InnerText = value;
            }
        }
        #endregion

        #region
        /*
         * gibt es noch nicht
         */
        public string Htaccess
        {
            get
            {
                // Read-only; this class reads the element but never writes it.
                XmlNode node = xmldoc.SelectSingleNode(@"/securedir/htaccess");
                if (node == null)
                    return ""; // kein htaccess gesetzt
                return node.InnerText;
            }
        }
        #endregion
        
        #region
        /* 
         * Liest die htpasswd Daten ein
         */
        #endregion
        public void GetAccounts(DataTable table)
        {
            XmlNodeList nodes = xmldoc.SelectNodes(@"/securedir/htpasswd/user");

            // Clear removes the existing rows, so the table ends up holding exactly the users
            // found in the document.
            table.Clear();
            Security.Crypt c = new Security.Crypt();
            foreach (XmlNode node in nodes)
            {
                XmlAttributeCollection attribs = node.Attributes;
                // pwd is encrypted like the FTP password; a file written before that holds it in
                // plain text, which is taken as it is.
                string pwd = attribs["pwd"].Value;
                try
                {
                    pwd = c.Decrypt(pwd);
                }
                catch {}
                // Values are added by position, so the table's columns must be in the order name,
                // password, crypt, active, create; every user needs all five attributes, or the
                // indexer returns null and reading Value throws.
                table.Rows.Add(attribs["name"].Value, pwd, attribs["cpwd"].Value, attribs["active"].Value, attribs["create"].Value);
            }
        }

        #region
        /* 
         * Schreibt die Accounts in die XML
         */
        #endregion
        public void SetAccounts(DataTable table)
        {
            // Setting InnerText to "" removes all existing user elements, so the table replaces
            // the list instead of adding to it; the htpasswd element must already exist.
            XmlNode parent = xmldoc.SelectSingleNode(@"/securedir/htpasswd");
            parent.InnerText = "";
            Security.Crypt c = new Security.Crypt();
            foreach (DataRow row in table.Rows)
            {
                XmlElement node = xmldoc.CreateElement("user");

                XmlNode attname = xmldoc.CreateNode(XmlNodeType.Attribute, "name", null);
                attname.Value = row["name"].ToString();
                node.Attributes.SetNamedItem(attname);

                XmlNode attpassword = xmldoc.CreateNode(XmlNodeType.Attribute, "pwd", null);
                // The table column is passwort while the XML attribute is pwd, and the reverse
                // mapping in GetAccounts works by position. The password is stored encrypted.
                attpassword.Value = c.Encrypt(row["passwort"].ToString());
                node.Attributes.SetNamedItem(attpassword);

                XmlNode attcrypted = xmldoc.CreateNode(XmlNodeType.Attribute, "cpwd", null);
                // Row values pass through ToString, so a DBNull cell becomes an empty attribute.
                attcrypted.Value = row["crypt"].ToString();
                node.Attributes.SetNamedItem(attcrypted);

                XmlNode attactive = xmldoc.CreateNode(XmlNodeType.Attribute, "active", null);
                attactive.Value = row["active"].ToString();
                node.Attributes.SetNamedItem(attactive);

                XmlNode attcreate = xmldoc.CreateNode(XmlNodeType.Attribute, "create", null);
                attcreate.Value = row["create"].ToString();
                node.Attributes.SetNamedItem(attcreate);

                // Users are appended in table row order, which is the order GetAccounts reads them
                // back in.
                parent.AppendChild(node);
            }
        }
    }
}
