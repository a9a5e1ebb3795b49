using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using HtmlAgilityPack;
using Galnodex.Colorado.W3CWidgetConfig;

namespace Galnodex.Colorado
{
    /// <summary>
    /// Helpers shared by the converters: loading and saving that report failure as false, XML
    /// edits, and plain-text scanning of JavaScript. The search helpers return text.Length when
    /// nothing is found.
    /// </summary>
    class Converter
    {
        // Constant for unified error message on the image download failure
        internal const string downloadErrorText = "The Converter can´t download the file at the following uri. Please check that the uri is valid. ";

        // workdir for widget files
        internal string myWorkDir { get; set; }
        // whether are not to show message boxes to the user
        internal bool silentmode { get; set; }

        // load source html file
        internal bool loadHTML(string pathToFile, ref HtmlDocument doc)
        {
            try
            {
                //use of W3C widgets, the img-Tag must not be exited from
                doc.OptionWriteEmptyNodes = true;
                doc.Load(pathToFile);
            }
            catch
            {
                return false;
            }

            return true;
        }

        // load source xml file
        internal bool loadXML(string pathToFile, ref XmlDocument doc)
        {
            try
            {
                doc.Load(pathToFile);
            }
            catch
            {
                return false;
            }

            return true;
        }

        // save the given html to as a file to path
        internal bool saveHTML(string pathToFile, HtmlDocument doc)
        {
            try
            {
                doc.Save(pathToFile);
            }
            catch
            {
                return false;
            }

            return true;
        }

        // save the given xml to as a file to path
        internal bool saveXML(string pathToFile, XmlDocument doc)
        {
            try
            {
                // use of utf8 withoud BOM (UTF8Encoding(false))
                using (XmlTextWriter writer = new XmlTextWriter(pathToFile, new UTF8Encoding(false)))
                {
                    doc.Save(writer);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        // adding an attribute by name to all elements by name in XML doc
        internal void addAttr(ref XmlDocument doc, string node, string attr, string value)
        {
            XmlNodeList elements = doc.GetElementsByTagName(node);
            foreach (XmlNode el in elements)
            {
                XmlAttribute xAttr = doc.CreateAttribute(attr);
                xAttr.Value = value;
                el.Attributes.Append(xAttr);
            }
        }

        // adding an attribute by name and namespace to all elements by name in XML doc
        internal void addAttr(ref XmlDocument doc, string node, string attr, string value, string ns)
        {
            XmlNodeList elements = doc.GetElementsByTagName(node);
            foreach (XmlNode el in elements)
            {
                XmlAttribute xAttr = doc.CreateAttribute(attr, ns);
                xAttr.Value = value;
                el.Attributes.Append(xAttr);
            }
        }

        // adding an attribute by name and namespace to a node
        internal void addAttr(ref XmlDocument doc, XmlNode node, string attr, string value, string ns)
        {
            // A null node is ignored, so a lookup that found nothing can be passed straight in.
            if (node != null)
            {
                XmlAttribute xAttr = doc.CreateAttribute(attr, ns);
                xAttr.Value = value;
                node.Attributes.Append(xAttr);
            }
        }

        // adding an empty element with name and namespace to a node, with attributes by namespace
        internal void addElem(ref XmlDocument doc, XmlNode parentNode, string nodeName, string ns, string prefix, Dictionary<string, string> attrList)
        {
            addElem(ref doc, parentNode, nodeName, ns, prefix, attrList, string.Empty);
        }

        // adding an element with name and namespace to a node, with attributes by namespace
        internal void addElem(ref XmlDocument doc, XmlNode parentNode, string nodeName, string ns, string prefix, Dictionary<string, string> attrList, string value)
        {
            // The element and its attributes share namespace ns, so each attribute is
            // namespace-qualified. An empty value adds no text node, and attrList may be null.
            XmlElement extElem = doc.CreateElement(prefix, nodeName, ns);

            if (value != string.Empty)
            {
                XmlText extElemContent = doc.CreateTextNode(value);
                extElem.AppendChild(extElemContent);
            }

            if (attrList != null)
            {
                foreach (KeyValuePair<string, string> attr in attrList)
                {
                    extElem.SetAttribute(attr.Key, ns, attr.Value);
                }
            }

            parentNode.AppendChild(extElem);
        }

        // retrieve image size from file
        internal bool getImgSize(string path, ref int width, ref int height)
        {
            // Bitmap load failure handling
            System.Drawing.Image img;
            try
            {
                // Any load error becomes an exception naming the path, so callers see which image
                // failed. False is returned only for a null result.
                img = System.Drawing.Image.FromFile(path);
            }
            catch
            {
                throw new Exception("Please check that the path " + path + " contains a valid image.");
            }
            
            // return value of false if FromFile function returns null instead of a bitmap
            if (img == null)
            {
                return false;
            }

            width = img.Width;
            height = img.Height;
            // Disposing releases the file that Image.FromFile keeps open. width and height change
            // only on success.
            img.Dispose();

            return true;
        }

        // search for a string and return the position of the first char
        internal int searchNextPos(string text, string search, int startpos)
        {
            // Not found, an empty search and a start at or past the end all give text.Length, so
            // callers compare against that.
            if (search.Length < 1)
            {
                return text.Length;
            }
            else if (startpos >= text.Length)
            {
                return text.Length;
            }
            // looking for a match
            else
            {
                int pos = 0;
                for (int i = startpos; i < text.Length; i++)
                {
                    if (text[i] == search[pos])
                    {
                        pos++;

                        // whole string is matching
                        if (pos == search.Length)
                        {
                            return i - (search.Length - 1);
                        }
                    }
                    else
                    {
                        if (pos != 0)
                        {
                            // On a broken partial match the scan restarts one char after its
                            // start, because the loop adds 1. For example, "ac" in "abac" fails at
                            // 'b', retries from 1 and returns 2.
                            i -= pos;
                            pos = 0;
                        }
                    }
                }
            }

            return text.Length;
        }

        // search for a string and return the position of the first char
        // in JavaScript with skipping code comments
        internal int searchNextOccurJS(string text, string search, int startpos)
        {
            if (search.Length < 1)
            {
                return text.Length;
            }
            else if (startpos >= text.Length)
            {
                return text.Length;
            }
            else if (search.Length > (text.Length - startpos))
            {
                return text.Length;
            }
            // looking for a match
            else
            {
                int i = startpos;

                // loop to search for a match while skipping comments
                while (i < (text.Length - (search.Length - 1)))
                {
                    bool commentFound = false;

                    // looking for comments
                    if ((text[i] == '/') && (i + 1 < text.Length))
                    {
                        // found a comment
                        if ((text[i + 1] == '/') || (text[i + 1] == '*'))
                        {
                            commentFound = true;
                            i++;

                            // case: singleline comment
                            if (text[i] == '/')
                            {
                                while (i < (text.Length - 2))
                                {
                                    i++;
                                    if (text[i] == '\n')
                                    {
                                        i++;
                                        break;
                                    }
                                }
                            }
                            // case: multiline comment
                            else
                            {
                                while (i < (text.Length - 3))
                                {
                                    i++;
                                    if (text[i] == '*' && text[i + 1] == '/')
                                    {
                                        i += 2;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // if no comment tag was found, search for the string
                    if (commentFound == false)
                    {
                        int pos = 0;

                        if (text[i] == search[pos])
                        {
                            int helppos = i;

                            // This advances i through the matched chars. On a partial match, i is
                            // reset to helppos and then moved on by one.
                            for (; pos < search.Length && text[i] == search[pos]; i++, pos++) ;

                            // whole string is matching
                            if (pos == search.Length)
                            {
                                return helppos;
                            }
                            // skip to begin of current match which is next char in most cases
                            else
                            {
                                i = helppos;
                            }
                        }

                        i++;
                    }
                }
            }

            return text.Length;
        }

        // looks before position startpos for string term
        internal string getBeforeJS(string text, ref int startpos)
        {
            // startpos must be an index into text or negative. The method walks back over
            // whitespace and brackets, then collects the token up to a delimiter. startpos ends on
            // that delimiter, or at -1 at the start of text. For example, "a = b" from 4 gives "b"
            // and startpos 3.
            int i = startpos;

            // skip spaces
            for (; i >= 0 && (text[i] == ' ' || text[i] == '\t' || text[i] == '\n' || text[i] == '\r' || text[i] == '(' || text[i] == ')'); i--) ;

            string result = string.Empty;
            // save string part
            for (; i >= 0 && text[i] != ' ' && text[i] != '=' && text[i] != '\t' && text[i] != '\n' && text[i] != '\r' && text[i] != '(' && text[i] != ')' && text[i] != ',' && text[i] != ';'; i--)
            {
                result = text[i] + result;
            }

            startpos = i;

            return result;
        }

        // looks behind name in a end of function call
        internal int getJSEndOfFunction(string text, int pos, string functionname, string filename)
        {
            // Returns the index of the ')' that closes the call. For example, "f (a(b))" with pos
            // 0 returns 7. Unbalanced brackets throw, naming filename in the message.
            int countFunctionBrackets = 0;

            // pos is where functionname starts in text.
            int helppos = (pos + functionname.Length);

            // ignoring spaces and newlines until first call param
            for (; helppos < text.Length && (text[helppos] == '\n' || text[helppos] == ' ' || text[helppos] == '\t' || text[helppos] == '\r'); helppos++) ;

            // if no call param distinction, return length of function name
            if (helppos >= text.Length || text[helppos] != '(')
            {
                // Without a '(' this is the index just before the next token: the end of the name
                // or of the whitespace after it.
                return (helppos - 1);
            }

            // increasing position for handling call params
            helppos += 1;

            // init number of bracked to handle nested calls
            countFunctionBrackets++;

            // searching for end
            while (countFunctionBrackets > 0)
            {
                if (helppos >= text.Length)
                {
                    throw new Exception("Invalid Javascript in " + filename + ". Please check the round brackets.");
                }
                // new calling bracket
                else if (text[helppos] == '(')
                {
                    countFunctionBrackets++;
                    helppos += 1;
                }
                // ending bracket found
                else if (text[helppos] == ')')
                {
                    // nested call
                    if (countFunctionBrackets > 1)
                    {
                        countFunctionBrackets--;
                        helppos += 1;
                    }
                    // end of call found
                    else
                    {
                        countFunctionBrackets--;
                        break;
                    }
                }
                // just run through call params
                else
                {
                    helppos += 1;
                }
            }

            return helppos;
        }

        // looks behind name in a end of function call
        internal List<string> getJSParams(string text, int pos, string functionname, string filename)
        {
            // Splits the call's arguments at commas outside nested brackets and returns them
            // untrimmed. For example, "f(a, g(b,c))" gives "a" and " g(b,c)". Both "f()" and "f(
            // )" give an empty list, and "f(a,)" throws.
            int countFunctionBrackets = 0;

            int helppos = (pos + functionname.Length);

            // ignoring spaces and newlines until first call param
            for (; helppos < text.Length && (text[helppos] == '\n' || text[helppos] == ' ' || text[helppos] == '\t' || text[helppos] == '\r'); helppos++) ;

            List<string> paramList = new List<string>();

            // if no call param distinction, return empty list
            if (helppos >= text.Length || text[helppos] != '(')
            {
                return paramList;
            }

            // increasing position for handling call params
            helppos += 1;

            // init number of bracked to handle nested calls
            countFunctionBrackets++;

            // init start of call params
            int startIndex = helppos;

            // searching for end
            while (countFunctionBrackets > 0)
            {
                if (helppos >= text.Length)
                {
                    throw new Exception("Invalid Javascript in " + filename + ". Please check the round brackets.");
                }
                // new calling bracket
                else if (text[helppos] == '(')
                {
                    countFunctionBrackets++;
                    helppos += 1;
                }
                // ending bracket found
                else if (text[helppos] == ')')
                {
                    // nested call
                    if (countFunctionBrackets > 1)
                    {
                        countFunctionBrackets--;
                        helppos += 1;
                    }
                    // end of call found
                    else
                    {
                        countFunctionBrackets--;

                        if (startIndex < helppos)
                        {
                            string helpstring = text.Substring(startIndex, (helppos - startIndex));
                            // Trimming is only used to test for emptiness; the raw text is what
                            // gets added.
                            helpstring = helpstring.Trim(new[] { ' ', '\t', '\n', '\r', '(', ')' });

                            if (helpstring == string.Empty)
                            {
                                if (text[(startIndex - 1)] == ',')
                                {
                                    throw new Exception("Invalid Javascript in " + filename + ". Please check the function calls.");
                                }

                                break;
                            }

                            paramList.Add(text.Substring(startIndex, (helppos - startIndex)));
                            break;
                        }
                        else
                        {
                            if (text[(startIndex - 1)] == ',')
                            {
                                throw new Exception("Invalid Javascript in " + filename + ". Please check the function calls.");
                            }

                            break;
                        }
                    }
                }
                // reaching new function call parameter
                else if (text[helppos] == ',' && countFunctionBrackets == 1)
                {
                    paramList.Add(text.Substring(startIndex, (helppos - startIndex)));
                    startIndex = helppos+1;
                    helppos++;
                }
                // just run through call params
                else
                {
                    helppos += 1;
                }
            }

            return paramList;
        }

        // search for a string and return the positions of match starting char
        internal List<int> searchPos(string text, string search)
        {
            // Finds all non-overlapping matches. After a hit the search resumes behind it, so "aa"
            // in "aaa" yields only 0.
            List<int> resultList = new List<int>();

            if (search.Length < 1)
            {
                return resultList;
            }

            int pos = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == search[pos])
                {
                    pos++;
                    
                    // whole string is matching
                    if(pos == search.Length)
                    {
                        resultList.Add(i - (search.Length - 1));
                        pos = 0;
                    }
                }
                else
                {
                    if (pos != 0)
                    {
                        // next search comparision after the start of the partial match
                        i -= pos;

                        // reset check string
                        pos = 0;
                    }
                }
            }

            return resultList;
        }

        // Helperfunction for downloading a file from the specified uri and saving it to the given path
        internal bool downloadFile(string url, string path)
        {
            // An existing file at path is kept and counts as success without a download. Only
            // WebException becomes false; other exceptions reach the caller.
            if (!File.Exists(path))
            {
                try
                {
                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        wc.DownloadFile(url, path);
                    }
                }
                catch (WebException)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
