/*
 * Holds a configuration as an XmlDocument loaded from a file or a stream, and reads and writes
 * settings addressed by slash-separated paths. FindSetting resolves those paths segment by segment
 * and, for writes, creates missing elements, including keyed segments written as [@Key='Value']. A
 * root child with a LoadFromFile attribute is loaded as a separate document from a file beside the
 * main one, and paths whose plain first segment is its name are routed into that document. Every
 * read and write except GetPaths locks the handler, and writes and deletes call Save when
 * SaveAutomatically is on. Save writes to whichever stream or file was last loaded or saved.
 */
namespace Dalledex.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using Dalledex.Core;

    [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent = 75, Notes = "Missing unit tests on reloading and stream-based handling")]
    public class XmlHandler
    {
        /// <summary>
        /// Written as the Version attribute only when FindSetting has to create a missing root
        /// element.
        /// </summary>
        const string _VERSION = "1.0.0.0";

        /// <summary>
        /// Main document; paths resolve against its root unless their first segment names an
        /// external section.
        /// </summary>
        XmlDocument _xmlDataStore;

        /// <summary>
        /// True when the target is a stream; it decides where Save writes and makes any
        /// LoadFromFile section an error.
        /// </summary>
        bool _usingStreams;
        string _xmlDataStoreName;
        Stream _xmlDataStoreStream;
        /// <summary>
        /// Maps the element name of a root child to the document loaded from its LoadFromFile file;
        /// each Reload starts it empty.
        /// </summary>
        Dictionary<string, XmlDocument> _xmlExternalStoreHash;

        bool _saveAutomatically;
        /// <summary>
        /// When false, writes change only the in-memory documents until Save or SaveAs is called.
        /// </summary>
        public bool SaveAutomatically
        {
            get { return _saveAutomatically; }
            set
            {
                _saveAutomatically = value;
            }
        }

        /// <summary>
        /// The stream is loaded from its current position, and later saves rewrite it from the
        /// start.
        /// </summary>
        public XmlHandler(Stream xmlDataStoreStream, bool saveAutomatically)
        {
            _saveAutomatically = saveAutomatically;
            if (xmlDataStoreStream == null) throw new ArgumentNullException("xmlDataStoreStream");

            Reload(xmlDataStoreStream);
        }

        /// <summary>
        /// A file that does not exist yet is not an error, because Reload builds an empty
        /// Configuration document in memory.
        /// </summary>
        public XmlHandler(string xmlDataStoreName, bool saveAutomatically)
        {
            _saveAutomatically = saveAutomatically;
            if (xmlDataStoreName == null) throw new ArgumentNullException("xmlDataStoreName");

            Reload(xmlDataStoreName);
        }

        /// <summary>
        /// Writes back to whichever target was last loaded or saved, either the stream or the file
        /// name. The stream's content is replaced, not appended to.
        /// </summary>
        public void Save()
        {
            if (_usingStreams)
            {
                // Position and length are reset, so the stream must support seeking and SetLength,
                // or these lines throw NotSupportedException.
                _xmlDataStoreStream.Position = 0;
                _xmlDataStoreStream.SetLength(0);
                SaveAs(_xmlDataStoreStream);
            }
            else SaveAs(_xmlDataStoreName);
        }

        public void SaveAs(Stream xmlDataStoreStream)
        {
            // Clearing the name makes later Save calls write to this stream; only the main
            // document goes to it, and external sections are not written.
            _xmlDataStoreName = "";
            _xmlDataStoreStream = xmlDataStoreStream;
            _usingStreams = true;

            _xmlDataStore.Save(_xmlDataStoreStream);
        }

        /// <summary>
        /// Any current stream is closed here, so once the handler moves to a file the stream it was
        /// given cannot be used again. Each section loaded from an external file is written back to
        /// that file, resolved beside the new file name as loading resolves it.
        /// </summary>
        public void SaveAs(string xmlDataStoreFilename)
        {
            _usingStreams = false;
            _xmlDataStoreName = xmlDataStoreFilename;
            if (_xmlDataStoreStream != null)
            {
                _xmlDataStoreStream.Close();
                _xmlDataStoreStream = null;
            }

            _xmlDataStore.Save(_xmlDataStoreName);
            // The target name is the LoadFromFile value on the first root child with the section's
            // name; for example, saving to cfg/app.xml writes a Plugins section marked
            // LoadFromFile='plugins.xml' to cfg/plugins.xml.
            foreach (KeyValuePair<string, XmlDocument> external in _xmlExternalStoreHash)
                external.Value.Save(Path.Combine(Path.GetDirectoryName(_xmlDataStoreName), _xmlDataStore.DocumentElement[external.Key].GetAttribute("LoadFromFile")));
        }

        public void Reload(string xmlDataStoreName)
        {
            _usingStreams = false;
            _xmlDataStoreName = xmlDataStoreName;
            if (_xmlDataStoreStream != null)
            {
                _xmlDataStoreStream.Close();
                _xmlDataStoreStream = null;
            }

            _xmlDataStore = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as DTDs that the file
            // refers to.
            _xmlDataStore.XmlResolver = null;
            _xmlExternalStoreHash = new Dictionary<string, XmlDocument>();
            if (File.Exists(_xmlDataStoreName))
            {
                _xmlDataStore.Load(_xmlDataStoreName);
            }
            else
            {

                XmlDeclaration xmlDecl = _xmlDataStore.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement root = _xmlDataStore.CreateElement("Configuration");

                // DocumentElement is still null here, so InsertBefore appends the declaration and
                // the root added next follows it; this root gets no Version attribute.
                _xmlDataStore.InsertBefore(xmlDecl, _xmlDataStore.DocumentElement);
                _xmlDataStore.AppendChild(root);
            }

            // A bare file name has an empty directory part, so external files then resolve against
            // the current directory: app.xml with LoadFromFile='ext.xml' loads ext.xml.
            LoadExternalReferences(xmlDataStoreName);
        }

        public void Reload(Stream xmlDataStream)
        {
            _xmlDataStoreName = "";
            _xmlDataStoreStream = xmlDataStream;
            _usingStreams = true;

            _xmlDataStore = new XmlDocument();
            _xmlDataStore.XmlResolver = null;
            _xmlExternalStoreHash = new Dictionary<string, XmlDocument>();
            // Load reads from the stream's current position and throws if the content is not a
            // complete XML document.
            _xmlDataStore.Load(_xmlDataStoreStream);
            // The empty name is never combined into a path, because in stream mode any
            // LoadFromFile section throws NotSupportedException first.
            LoadExternalReferences("");
        }

        public void DeleteElement(string xPath)
        {
            // The lookup runs before the lock; a missing path does nothing and saves nothing.
            XmlNode element = FindSetting(xPath, false);
            if (element == null) return;

            lock (this)
            {
                XmlNode parent = element.ParentNode;
                XmlNode child = element;
                // Removes the element, then walks upward removing each ancestor left with no
                // children and no attributes: deleting A/B/C where B held only C also removes B,
                // and A if it is now empty. The walk ends when the parent is the document, so an
                // emptied root element stays.
                do
                {
                    parent.RemoveChild(child);

                    if (parent.HasChildNodes || parent.Attributes.Count > 0)
                    {
                        break;
                    }
                    else
                    {
                        child = parent;
                        parent = parent.ParentNode;
                    }
                } while (parent is XmlElement);

                if (_saveAutomatically) Save();
            }
        }

        public void WriteClass<T>(string xPath, T value)
            where T : class
        {
            Type type = typeof(T);

            if (_xmlDataStore == null) return;
            // A null or empty path addresses the root element itself.
            if (String.IsNullOrEmpty(xPath)) xPath = "";
            lock (this)
            {
                XmlNode settingNode = FindSetting(xPath, true);
                // Appending an attribute whose name is already present replaces the old one, so
                // repeated writes leave one ObjectType; ReadClass does not consult it and
                // deserializes as its own T.
                settingNode.Attributes.Append(settingNode.OwnerDocument.CreateAttribute("ObjectType")).InnerText = type.ToString();
                // Replacing InnerXml discards everything previously under this element, including
                // nested settings stored beneath the same path.
                settingNode.InnerXml = XmlHandler.SerializeObjectToString(value, type);

                if (_saveAutomatically) Save();
            }
        }

        public void WriteValue<T>(string xPath, string valueAttributeName, T value)
            where T : IConvertible
        {
            if (_xmlDataStore == null) return;
            if (String.IsNullOrEmpty(xPath)) xPath = "";
            lock (this)
            {
                XmlAttribute attribute;
                XmlNode settingNode = FindSetting(xPath, true);
                if (settingNode == null) throw new XmlException("Unable to create setting path [" + xPath + "]");

                attribute = settingNode.Attributes[valueAttributeName];
                if (attribute == null)
                {
                    // Default is special: unless the element already has a Default attribute, the
                    // value becomes the element's text, which replaces its children;
                    // WriteValue("A/B", "Default", 5) leaves B with text 5.
                    if (valueAttributeName == "Default")
                    {
                        settingNode.InnerText = value.ToString();
                    }
                    else
                        attribute = settingNode.OwnerDocument.CreateAttribute(valueAttributeName);
                }
                // ToString formats with the current culture, and ReadValue converts back with the
                // current culture as well.
                if (attribute != null)
                    settingNode.Attributes.Append(attribute).Value = value.ToString();

                if (_saveAutomatically) Save();
            }
        }

        public void WriteValueArray<T>(string xPath, string valueElementName, T[] values)
            where T : IConvertible
        {
            if (_xmlDataStore == null) return;
            if (String.IsNullOrEmpty(xPath)) xPath = "";
            lock (this)
            {
                XmlNode settingNode = FindSetting(xPath, true);
                if (settingNode == null) throw new XmlException("Unable to create setting path [" + xPath + "]");

                // The list is read whole by Count before the first removal, which would otherwise end
                // its lazy walk early.
                XmlNodeList nodes = settingNode.SelectNodes(valueElementName);
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    settingNode.RemoveChild(nodes[i]);
                }

                // Each value becomes a new element after the element's other children: values 1
                // and 2 named Item give two Item elements with texts 1 and 2. valueElementName
                // serves both as an XPath and as an element name, so it must be a plain name.
                foreach (T value in values)
                {
                    settingNode.AppendChild(settingNode.OwnerDocument.CreateElement(valueElementName)).InnerText = value.ToString();
                }

                if (_saveAutomatically) Save();
            }
        }

        public T ReadClass<T>(string xPath)
            where T : class
        {
            lock (this)
            {
                XmlNode settingNode = FindSetting(xPath, false);
                // A missing path gives null rather than an exception.
                if (settingNode == null) return null;

                // InnerXml holds the serialized element written by WriteClass; content that does
                // not match T makes XmlSerializer throw, and nothing here catches that.
                return XmlHandler.DeserializeObjectFromString(settingNode.InnerXml, typeof(T)) as T;
            }
        }

        public T ReadValue<T>(string xPath, string valueAttributeName, T defaultValue)
            where T : IConvertible
        {
            lock (this)
            {
                XmlNode settingNode = FindSetting(xPath, false);
                if (settingNode == null) return defaultValue;

                XmlAttribute attribute = settingNode.Attributes[valueAttributeName];
                string value = null;
                // The lookup order mirrors WriteValue: the named attribute first, and only for
                // Default the element's text when no such attribute exists.
                if (attribute == null)
                {
                    if (valueAttributeName == "Default")
                    {
                        value = settingNode.InnerText;
                    }
                }
                else value = attribute.Value;

                // An empty attribute or empty text counts as missing.
                if (String.IsNullOrEmpty(value)) return defaultValue;

                object result;
                try
                {
                    // Text that does not convert, such as abc for an int, gives defaultValue
                    // instead of an exception.
                    result = Convert.ChangeType(value, typeof(T));
                }
                catch
                {
                    return defaultValue;
                }

                if (result == null) return defaultValue;

                return (T)result;
            }
        }

        public T[] ReadValueArray<T>(string xPath, string valueElementName)
            where T : IConvertible
        {
            lock (this)
            {
                XmlNode settingNode = FindSetting(xPath, false);
                if (settingNode == null) return new T[0];

                // Only direct children with that name match, and they come back in document order.
                XmlNodeList nodes = settingNode.SelectNodes(valueElementName);
                T[] result = new T[nodes.Count];

                for (int i = 0; i < nodes.Count; i++)
                {
                    // Unlike ReadValue there is no catch here, so one element that does not
                    // convert makes the whole call throw.
                    object converted = Convert.ChangeType(nodes[i].InnerText, typeof(T));
                    if (converted != null) result[i] = (T)converted;
                }

                return result;
            }
        }

        /// <summary>
        /// Splits off the last segment as the element name; for example "Dalledex/Core/References"
        /// searches under "Dalledex/Core" for References elements that carry the key attribute.
        /// </summary>
        public string[] GetPaths(string xPath, string keyAttributeName)
        {
            string[] paths = xPath.Split('/');
            StringBuilder parentPath = new StringBuilder();
            // Joins all but the last segment; a single-segment path leaves the parent empty, which
            // FindSetting maps to the root.
            for (int i = 0; i < paths.Length - 1; i++)
            {
                parentPath.Append(paths[i]);
                if (i != paths.Length - 2) parentPath.Append('/');
            }

            XmlNode settingNode = FindSetting(parentPath.ToString(), false);
            if (settingNode == null) return new string[0];

            // The predicate keeps only elements that carry the key attribute; the others are
            // skipped.
            XmlNodeList nodeSet = settingNode.SelectNodes(paths[paths.Length - 1] + "[@" + keyAttributeName + "]");

            string[] pathSet = new string[nodeSet.Count];
            for (int i = 0; i < nodeSet.Count; i++)
            {
                XmlAttribute nodeAttribute = nodeSet[i].Attributes[keyAttributeName];
                // Each path selects by attribute value, as in
                // Dalledex/Core/References[@Path='lib']; two elements with the same value give the
                // same path, which later resolves to the first of them.
                if (nodeAttribute != null)
                    pathSet[i] = xPath + "[@" + keyAttributeName + "='" + nodeAttribute.Value + "']";
            }

            return pathSet;
        }

        static string SerializeObjectToString(object value, Type type)
        {
            try
            {
                StringBuilder xmlStringBuilder = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = false;
                settings.CloseOutput = true;
                settings.Indent = true;
                settings.IndentChars = "\t";
                settings.Encoding = Encoding.UTF8;
                settings.ConformanceLevel = ConformanceLevel.Fragment;

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", null);

                using (XmlWriter xmlWriter = XmlWriter.Create(xmlStringBuilder, settings))
                {
                    xmlWriter.WriteRaw("");

                    XmlSerializer ser = new XmlSerializer(type);
                    ser.Serialize(xmlWriter, value, ns);
                }

                // The result is the tab-indented serialized element, which WriteClass stores as a
                // setting's InnerXml.
                return xmlStringBuilder.ToString();
            }
            catch (Exception e)
            {
                // Any serialization failure is rethrown as XmlException carrying the type name,
                // with the original exception inside.
                throw new XmlException("Serialization of the type " + type.ToString() + " failed", e);
            }
        }

        static object DeserializeObjectFromString(string serializedContent, Type type)
        {
            StringReader sr = new StringReader(serializedContent);
            XmlSerializer ser = new XmlSerializer(type);
            return ser.Deserialize(sr);
        }

        void LoadExternalReferences(string filename)
        {
            // Only direct children of the root are checked for LoadFromFile; deeper elements with
            // that attribute are ordinary settings.
            XmlNodeList children = _xmlDataStore.DocumentElement.ChildNodes;
            foreach (XmlNode child in children)
            {
                // Text, comment and whitespace nodes have no attribute collection, so they are
                // skipped before the lookup.
                if (child.NodeType != XmlNodeType.Element) continue;

                XmlAttribute fileAttribute = child.Attributes["LoadFromFile"];
                if (fileAttribute != null)
                {
                    if (_usingStreams) throw new NotSupportedException("External Configuration Files not supported when using streams");
                    XmlDocument xmlExtFile = new XmlDocument();
                    xmlExtFile.XmlResolver = null;
                    // A missing or malformed external file makes the calling Reload throw.
                    xmlExtFile.Load(Path.Combine(Path.GetDirectoryName(filename), fileAttribute.Value));
                    // A second root child with the same name and a LoadFromFile attribute makes
                    // Add throw ArgumentException.
                    _xmlExternalStoreHash.Add(child.Name, xmlExtFile);
                }
            }
        }

        XmlNode FindSetting(string path, bool create)
        {
            string[] settingPath = path.Split('/');
            // With no root element, a read returns null and a write creates a Configuration root
            // that carries the Version attribute.
            if (_xmlDataStore.DocumentElement == null)
            {
                if (!create) return null;

                else
                {
                    _xmlDataStore.AppendChild(_xmlDataStore.CreateElement("Configuration"));
                    XmlAttribute xmlVersion = _xmlDataStore.CreateAttribute("Version");
                    xmlVersion.InnerText = _VERSION;
                    _xmlDataStore.DocumentElement.Attributes.Append(xmlVersion);
                }
            }

            XmlNode currentNode = _xmlDataStore.DocumentElement;
            // An empty path addresses the root itself.
            if (settingPath.Length == 1 && String.IsNullOrEmpty(settingPath[0])) return currentNode;

            for (int i = 0; i < settingPath.Length; i++)
            {
                string segment = settingPath[i];
                string keyName = "KeyName";
                string keyValue = "";

                bool parseSyntax = segment.Contains("[") && segment.Contains("]");

                // Only a plain first segment can redirect the walk into an external section's
                // document; nodes created below it then belong to that document.
                if (i == 0 && !parseSyntax)
                {
                    XmlDocument externalDocument;
                    if (_xmlExternalStoreHash.TryGetValue(segment, out externalDocument))
                    {
                        // The first segment is then looked up as a child of the external
                        // document's root, and a write creates it there when it is missing.
                        currentNode = externalDocument.DocumentElement;
                    }
                }

                // Each segment is evaluated as XPath relative to the current node and the first
                // match wins, so reads accept any expression that SelectSingleNode accepts.
                XmlNode node = currentNode.SelectSingleNode(segment);
                if (node == null && create)
                {
                    // Creation understands only the [@Key='Value'] form, and any other predicate
                    // throws XmlException, but only when no element matches.
                    if (parseSyntax)
                    {
                        int index = segment.IndexOf('[');

                        // For Plugins[@Stage='2'], index is 7 and the bracket contents are
                        // @Stage='2'; the steps below drop the at sign, split at the equals sign
                        // into Stage and '2', and strip the quotes, creating a Plugins element
                        // with Stage 2. An unquoted value is kept as written.
                        string keyExpression = segment.Substring(index + 1, segment.Length - index - 2);
                        segment = segment.Substring(0, index);
                        if (keyExpression[0] != '@') throw new XmlException("XPath creation is only supported with [@Key='Value'] syntax");
                        keyExpression = keyExpression.Substring(1);
                        index = keyExpression.IndexOf('=');
                        if (index == -1) throw new XmlException("XPath creation is only supported with [@Key='Value'] syntax");
                        keyName = keyExpression.Substring(0, index);
                        keyValue = keyExpression.Substring(index + 1);
                        if (keyValue[0] == '\'' || keyValue[0] == '"') keyValue = keyValue.Substring(1, keyValue.Length - 2);

                        // Creating through currentNode's OwnerDocument keeps new nodes in the
                        // external document once the walk has moved there, because a node from
                        // another document cannot be appended.
                        node = currentNode.AppendChild(currentNode.OwnerDocument.CreateElement(segment));
                        node.Attributes.Append(currentNode.OwnerDocument.CreateAttribute(keyName)).Value = keyValue;
                    }
                    else
                    {
                        node = currentNode.AppendChild(currentNode.OwnerDocument.CreateElement(segment));
                    }
                }
                else if (node == null) return null;
                currentNode = node;
            }
            // A missing segment without create has already returned null, which callers turn into
            // defaults, empty arrays or no-ops; otherwise this is the last segment's element.
            return currentNode;
        }
    }
}
