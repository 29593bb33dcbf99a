/*
 * Reads help strings keyed by tag from an XML file checked against a schema, then hands them out
 * by tag. Both files come from a "data" folder located by FindDataFileName. LoadHelpFile adds each
 * HelpTag/HelpText pair to the shared dictionary, and GetHelpString reads it. Any exception during
 * a load empties the dictionary and makes LoadHelpFile return false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace Valvidor.Controls
{
	public class HelpTextManager
	{
        #region Private Members

        /// <summary>
        /// Keys are HelpTag contents and values are the trimmed HelpText that follows them; only
        /// LoadHelpFile fills it.
        /// </summary>
        IDictionary<string, string> m_help_text;

        #endregion

        public HelpTextManager()
		{
            m_help_text = new Dictionary<string, string>();
        }


        public string GetHelpString(string tag)
        {
            // A tag that was never loaded gives an empty string rather than null.
            string s = "";
            if (m_help_text.ContainsKey(tag))
                s = m_help_text[tag];
            return (s);
        }

        /// <summary>
        /// A successful load adds to entries from earlier loads rather than replacing them.
        /// </summary>
        public Boolean LoadHelpFile(string filename)
        {
            Boolean result = true;
            try
            {
                // find the correct path
                string pathname;

                // load in the schema file
                pathname = FindDataFileName("HelpFileSchema.xsd");
                XmlSchemaSet schemaSet = new XmlSchemaSet();

                using (Stream s1 = new FileStream(pathname, FileMode.Open, FileAccess.Read))
                {
                    XmlSchema schema = XmlSchema.Read(s1, MyValidate);
                    schemaSet.Add(schema);
                    // The set is compiled before the reader settings take it, so it is ready to
                    // validate the help file.
                    schemaSet.Compile();
                }

                // load in the xml file to parse
                pathname = FindDataFileName(filename);
                using (Stream s2 = new FileStream(pathname, FileMode.Open, FileAccess.Read))            
                {
                    // hook up and parse using a schema verify
                    string tag = "";
                    string value = "";

                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.ValidationType = ValidationType.Schema;
                    settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
                    settings.Schemas = schemaSet;
                    // With a handler attached, XmlReader passes validation errors and warnings to
                    // MyXmlValidate instead of throwing them.
                    settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(MyXmlValidate);

                    XmlReader r = XmlReader.Create(s2, settings);
                    while (r.Read())
                    {
                        // only look as elements that aren't blank spaces
                        while(r.NodeType == XmlNodeType.Element && (r.LocalName == "HelpTag" || r.LocalName == "HelpText"))
                        {
                            if (r.LocalName == "HelpTag")
                            {
                                // ReadElementString leaves the reader on the node after the element,
                                // which the while above looks at before the next Read.
                                tag = r.ReadElementString();
                            }
                            else if (r.LocalName == "HelpText")
                            {
                                value = r.ReadElementString();
                                // A HelpText is stored under the most recent HelpTag, so a
                                // repeated tag overwrites the earlier text.
                                m_help_text[tag] = CleanText(value);
                            }
                        }
                    }
                } 
            }
            catch (Exception)
            {
                // failure happened
                result = false;
                // Entries from earlier successful loads are cleared as well.
                m_help_text.Clear();
            }
            return (result);
        }

        static void MyValidate(object sender, ValidationEventArgs args)
        {
        }

        static void MyXmlValidate(object sender, ValidationEventArgs args)
        {
        }

        private String CleanText(string s)
        {
            // remove leadinging and trailing spaces
            s = s.Trim();
            return (s);
        }

        /// <summary>
        /// The path goes up one folder from the assembly's own folder, so an assembly in
        /// app/bin/Release gives app/bin/data/name.
        /// </summary>
        private string FindDataFileName(string name)
        {
            Assembly ourAssembly = this.GetType().Assembly;
            string path = Path.GetDirectoryName(ourAssembly.Location);
            path = Path.GetDirectoryName(path); // get rid of debug or release
            path = Path.Combine(path, "data");  // our data sub dir
            return (Path.Combine(path, name));  // return correct full filename
        }
    }
}
