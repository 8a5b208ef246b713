/*
 * Applies an XSL stylesheet to an XML data file and writes the result as an HTML report; depending
 * on flags, it then rewrites the report as UTF-8 and XOR-encodes it into a .enc file that a viewer
 * program opens. The constructor stores paths and flags in static fields, setControls supplies the
 * form, label and button, and doOperation runs the whole job, reporting progress or failure on
 * that label. Large inputs go through a cached XslCompiledTransform, smaller ones through MSXML's
 * DOM transform. Errors are appended to a daily log in a folder whose access rules CreateDirectory
 * adjusts, and the AutoScrutiny setting decides whether a failure closes the form.
 */
using System;
using System.IO;
using MSXML2;
using System.Xml.Xsl;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Drawing;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System.Security.AccessControl;

namespace XMLTransformer
{
    class clsTransformer
    {
        /// <summary>
        /// These are static fields, so constructing a second instance overwrites the paths and
        /// flags of the first; GetAndCacheTransform reads XSL and Output directly from them.
        /// </summary>
        static string XSL;
        static string DCR;
        static string Output;
        static string ReportName;
        /// <summary>
        /// When 1, the encode step is skipped and errors show the log path; when 0, errors show a
        /// contact message and the OK button.
        /// </summary>
        static int Developer;
        /// <summary>
        /// When 0, doOperation performs the UTF-8 rewrite and the encode step; any other value
        /// stops after the first write of the output.
        /// </summary>
        static int FromAutoDCR;
        System.Windows.Forms.Label lblMsg;
        Form1 frmMain;
        System.Windows.Forms.Button btnOk;
        public bool bIsOperationRunning = false;
        private int iNodeCnt;
        static XslCompiledTransform xsltDoc = new XslCompiledTransform(false);
        /// <summary>
        /// Keyed by the output path with ".html" replaced by ".xsl"; entries stay for the life of
        /// the process.
        /// </summary>
        static Dictionary<string, XslCompiledTransform> cachedTransforms = new Dictionary<string, XslCompiledTransform>(); // cached transforms
        string logPath;
        private DOMDocument60 itemDoc;
        /// <summary>
        /// Starts true, so the finally block in doOperation closes the form unless a catch block or
        /// EncryptReport has set it to false.
        /// </summary>
        private bool bSuceess = true;

        /// <summary>
        /// Only stores its arguments. setControls must be called before doOperation or RefineFile,
        /// because both use the form and the label.
        /// </summary>
        public clsTransformer(string sXsl, string sDCR, string sOutput, string sReportName, int bDeveloper,int bFromAutoDCR)
        {
            try
            {
                XSL = sXsl;
                DCR = sDCR;
                Output = sOutput;
                ReportName = sReportName;
                Developer = bDeveloper;
                FromAutoDCR = bFromAutoDCR;
            }
            catch (Exception ex)
            {
                ErrorLog("Error in clsTransformer() \n" + ex);
            }
        }

        public void setControls(Label lbl, Button btnOk, Form1 Frm)
        {
            lblMsg = lbl;
            this.frmMain = Frm;
            this.btnOk = btnOk;
        }

        /// <summary>
        /// Strips every LF and NUL character from the file in place, so "a\r\nb\0" becomes "a\rb".
        /// Any failure, such as a missing file, is ignored and the file is left as it was.
        /// </summary>
        private void RefineFile(string sFileName)
        {
            try
            {
                lblMsg.MaximumSize = new System.Drawing.Size(frmMain.Width - lblMsg.Left - 22, 0);
                lblMsg.AutoSize = true;

                lblMsg.Text = "Please Wait...\nRefining Files ";
                lblMsg.ForeColor = Color.Green;
                string s = File.ReadAllText(sFileName).Replace("\n", "").Replace("\0", "");
                File.WriteAllText(sFileName, s);
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Deletes the old output and cleans both input files. It then loads the XML with MSXML to
        /// count the descendant elements of the first matching root, uses that count to choose a
        /// transform route, post-processes the text, and writes the output file.
        /// </summary>
        public void doOperation()
        {
            string strOut = string.Empty;

            FileInfo FI;
            IXMLDOMNode iNode;
            StringWriter sw;
            XslCompiledTransform xslDOM;
            DOMDocument60 loXSLDom = null;
            StreamReader objReader;
            try
            {
                try
                {
                    File.Delete(Output);
                    RefineFile(XSL);
                    RefineFile(DCR);
                    frmMain.timer1.Interval = 1000;



                    bIsOperationRunning = true;


                    lblMsg.MaximumSize = new System.Drawing.Size(frmMain.Width - lblMsg.Left - 22, 0);
                    lblMsg.AutoSize = true;


                    lblMsg.Text = "Please Wait...\nGenerating " + ReportName + " Report will take few minutes.";
                    lblMsg.ForeColor = Color.Green;

                    FI = new FileInfo(DCR);
                    long size = FI.Length / 1024;

                    itemDoc = new DOMDocument60Class();
                    itemDoc.async = false;
                    //Load the xml data
                    itemDoc.load(DCR);

                    // nextNode yields the first element with this tag name; if there is none, the
                    // selectNodes call on the next line throws, and the outer catch handles it.
                    iNode = itemDoc.getElementsByTagName("RALNETEC_DOCUMENT").nextNode();

                    int TotalNodes = iNode.selectNodes("descendant::*").length;
                    iNodeCnt = TotalNodes;
                    // Above 105000 descendants, the file is reread as text and passed to the
                    // compiled .NET transform; at or below that count, MSXML's transformNode is
                    // used. For example, 105000 goes to MSXML and 105001 goes to
                    // XslCompiledTransform.
                    if (TotalNodes > 105000)
                    {
                        sw = new StringWriter();
                        xslDOM = GetAndCacheTransform(XSL);
                        string data = File.ReadAllText(DCR);

                        using (XmlReader xmlReader = XmlReader.Create(new StringReader(data)))
                        {
                            xslDOM.Transform(xmlReader, null, sw);
                        }
                        strOut = sw.ToString();
                    }
                    else
                    {
                        try
                        {
                            loXSLDom = new DOMDocument60Class();
                            itemDoc.async = false;
                            // MSXML's load does not throw on bad XML but records the problem in
                            // parseError, so a nonzero code is turned into an exception here.
                            if (itemDoc.parseError.errorCode != 0)
                            {
                                throw new Exception("You have error " + itemDoc.parseError.reason);
                            }
                            else
                            {
                                loXSLDom.async = false;
                                loXSLDom.load(XSL);
                                if (loXSLDom.parseError.errorCode != 0)
                                {
                                    throw new Exception("You have error " + loXSLDom.parseError.reason);
                                }
                                else
                                {
                                    strOut = itemDoc.transformNode(loXSLDom);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog("Error In doOperation() else condition: " + ex);
                            throw;
                        }
                    }

                    // Removes only these two exact meta charset tags, with their case as written,
                    // and then collapses any run of two or more CR/LF characters into a single
                    // newline, so "\r\n\r\n" becomes "\n".
                    strOut = strOut.Replace("<META http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-16\">", "");
                    strOut = strOut.Replace("<META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">", "");

                    strOut = Regex.Replace(strOut, @"[\r\n]{2,}", "\n");

                    File.WriteAllText(Output, strOut);

                    bSuceess = true;

                    // Rereads the file and writes it back with a trailing newline, then cleans it
                    // again and saves it as UTF-8; EncryptReport reads this UTF-8 text.
                    if (FromAutoDCR == 0)
                    {
                        objReader = new StreamReader(Output);
                        strOut = objReader.ReadToEnd();
                        objReader.Close();
                        using (FileStream fs = new FileStream(Output, FileMode.Create, FileAccess.Write))
                        {
                            using (StreamWriter w = new StreamWriter(fs))
                            {
                                w.WriteLine(strOut);
                                w.Flush();
                                w.Close();
                            }
                        }

                        objReader = new StreamReader(Output);
                        strOut = objReader.ReadToEnd();
                        objReader.Close();
                        strOut = strOut.Replace("<META http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-16\">", "");
                        strOut = strOut.Replace("<META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">", "");

                        strOut = Regex.Replace(strOut, @"[\r\n]{2,}", "\n");


                        using (FileStream fs = new FileStream(Output, FileMode.Create, FileAccess.Write))
                        {
                            using (StreamWriter w = new StreamWriter(fs, System.Text.Encoding.UTF8))
                            {
                                w.WriteLine(strOut);
                                w.Flush();
                                w.Close();
                            }
                        }

                        try
                        {
                            // Encoding failures are logged here as well, although EncryptReport
                            // catches and logs its own errors.
                            if (Developer != 1)
                            {
                                EncryptReport(Output);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog("Error In EncryptReport():" + ex);
                        }
                    }

                    
                    frmMain.timer1.Stop();
                }

                catch (OutOfMemoryException ex)
                {
                    // Both catch blocks do the same work: stop the timer, log the error, show a
                    // message chosen by Developer and the ProjectWithLocalPractice setting, mark
                    // the run as failed, and in auto mode wait three seconds before closing the
                    // form.
                    frmMain.timer1.Stop();


                    string sProjWithLocal = clsConfigReader.GetConfigValue("ProjectWithLocalPractice");

                    ErrorLog("Error in doOperation() \n" + ex);
                    if (Developer == 1 || sProjWithLocal == "1")
                    {
                        lblMsg.Text = "There is an Error.\nPlease open Errorlog ( " + logPath + " ) and check it.";
                        lblMsg.MaximumSize = new System.Drawing.Size(frmMain.Width - lblMsg.Left - 22, 0);
                        lblMsg.AutoSize = true;
                        lblMsg.ForeColor = Color.Red;
                    }
                    if (Developer == 0)
                    {
                        // Moves the label up 10 pixels to make room for the OK button, which
                        // becomes visible just below.
                        lblMsg.Location = new System.Drawing.Point(lblMsg.Location.X, lblMsg.Location.Y - 10);
                        lblMsg.Text = "Scrutiny can not be perform due to Technical problem.\nContact to PrilaNo team to resolve.";
                        btnOk.Visible = true;
                    }


                    bIsOperationRunning = false;

                    this.bSuceess = false;
                    if (CheckSingleRunEnable())
                    {
                        System.Threading.Thread.Sleep(3000);
                        frmMain.Close();
                        frmMain.Dispose();
                    }
                    return;
                }
                catch (Exception ex)
                {
                    frmMain.timer1.Stop();


                    string sProjWithLocal = clsConfigReader.GetConfigValue("ProjectWithLocalPractice");

                    ErrorLog("Error in doOperation() \n" + ex);
                    if (Developer == 1 || sProjWithLocal == "1")
                    {
                        lblMsg.Text = "There is an Error.\nPlease open Errorlog ( " + logPath + " ) and check it.";
                        lblMsg.MaximumSize = new System.Drawing.Size(frmMain.Width - lblMsg.Left - 22, 0);
                        lblMsg.AutoSize = true;
                        lblMsg.ForeColor = Color.Red;
                    }
                    if (Developer == 0)
                    {
                        lblMsg.Location = new System.Drawing.Point(lblMsg.Location.X, lblMsg.Location.Y - 10);
                        lblMsg.Text = "Scrutiny can not be perform due to Technical problem.\nContact to PrilaNo team to resolve.";
                        btnOk.Visible = true;
                    }


                    bIsOperationRunning = false;

                    this.bSuceess = false;
                    if (CheckSingleRunEnable())
                    {
                        System.Threading.Thread.Sleep(3000);
                        frmMain.Close();
                        frmMain.Dispose();
                    }
                    return;
                }
            }
            finally
            {
                // Runs after the returns in the catch blocks too. The form closes here only on
                // success, so a failed run keeps its error message on screen unless auto mode has
                // already closed the form.
                bIsOperationRunning = false;
                if (this.bSuceess)
                {
                    frmMain.Close();
                    frmMain.Dispose();
                }

            }
        }

        /// <summary>
        /// Loads the stylesheet named by the static XSL field, not by the parameter. The compiled
        /// transform is stored in the cache on first use and returned from the cache after that.
        /// </summary>
        private static XslCompiledTransform GetAndCacheTransform(string xslt)
        {
            XslCompiledTransform xslDoc = new XslCompiledTransform();
            try
            {
                string s = Output;
                s = s.Replace(".html", ".xsl");
                // TryGetValue sets xslDoc to null on a miss, which is why a fresh transform is
                // created just below.
                if (!cachedTransforms.TryGetValue(s, out xslDoc))              // check if already cached
                {
                    if (xslDoc == null)
                    {
                        xslDoc = new XslCompiledTransform(); // create transform object
                    }
                    // XsltSettings(false, true) turns off the document() function and turns on
                    // embedded script blocks; the XmlUrlResolver resolves xsl:include and
                    // xsl:import.
                    XsltSettings oSettings = new XsltSettings(false, true);       // set (unsafe) settings
                    using (XmlReader reader = XmlReader.Create(XSL))      // Create xml reader for the xslt file
                    {
                        try
                        {
                            xslDoc.Load(reader, oSettings, new XmlUrlResolver());     // load the xsltDoc from the reader
                        }
                        catch (Exception ex)
                        {
                            throw new XsltException("Couldn't load xslt file: " + XSL, ex);
                        }

                    }
                    cachedTransforms.Add(s, xslDoc);
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return xslDoc; // return the loaded xsltDoc
        }

        /// <summary>
        /// Adds one to iNodeCnt for each child and each grandchild and recurses into the
        /// grandchildren. Once the count passes 100000, it clears the last child of the current
        /// child node instead of recursing. The returned total includes whatever iNodeCnt held
        /// before the call.
        /// </summary>
        int GetNodeCount(XmlNode Node)
        {
            foreach (XmlNode High_Node in Node.ChildNodes)
            {
                this.iNodeCnt++;

                foreach (XmlNode nodeLoop in High_Node.ChildNodes)
                {
                    this.iNodeCnt++;

                    if (iNodeCnt > 100000)
                    {
                        High_Node.LastChild.RemoveAll();
                    }
                    else
                    {
                        GetNodeCount(nodeLoop);
                    }

                }
                if (iNodeCnt > 100000)
                {
                    High_Node.LastChild.RemoveAll();
                }


            }
            return iNodeCnt;
        }

        /// <summary>
        /// Prefixes "&lt;img src=\"" and "background-image:url(" occurrences with the report's
        /// folder, XORs each character with the repeating key, and writes the low byte of each
        /// result to the .enc file.
        /// </summary>
        private void EncryptReport(string OutPut)
        {
            FileInfo Fd = new FileInfo(OutPut);
            string sDirName = Fd.DirectoryName;
            try
            {
                string sFile;
                sFile = OutPut;
                sFile = sFile.Replace(".html", ".enc");
                char ch;
                string Text;
                Text = File.ReadAllText(OutPut);
                string newString = "<img src=\"" + sDirName + "\\";
                Text = Text.Replace("<img src=\"", newString);
                newString = "background-image:url(" + sDirName;

                Text = Text.Replace("background-image:url(", newString);

                long size = Text.Length;
                char[] key = { 'K', 'E', 'Y', '_', 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
                int len = key.Length;

                int j = 0;


                using (FileStream wr = new FileStream(sFile, FileMode.Create, FileAccess.Write, FileShare.None))          // Using This Statament to Dispose the Stream Automatically So that File Will Generate  correctly
                {
                    byte[] buff = new byte[size];

                    for (int i = 0; i < size; i++)
                    {
                        ch = Text[i];
                        ch = (char)(ch ^ key[j]);
                        // The byte cast keeps only the low 8 bits, so a character above 255 loses
                        // its high byte.
                        buff[i] = (byte)ch;
                        j = j + 1;
                        // The key index wraps after reaching the key length, so with a
                        // 15-character key the 16th character uses key[0] again.
                        if (j >= len)
                        {
                            j = 0;
                        }
                        wr.WriteByte(buff[i]);
                    }

                }

                // Starts the viewer from the application's folder with the .enc path, then deletes
                // the plain HTML report.
                string s = Path.GetDirectoryName(Application.ExecutablePath) + "\\ENC_Viewer.exe";
                System.Diagnostics.Process.Start(s, sFile);
                File.Delete(OutPut);
            }
            catch (Exception ex)
            {
                ErrorLog("Error in EncryptReport() \n" + ex);
                if (Developer == 0)
                {
                    lblMsg.Location = new System.Drawing.Point(lblMsg.Location.X, lblMsg.Location.Y - 10);
                    lblMsg.Text = "Scrutiny can not be perform due to Technical problem.\nContact to PrilaNo team to resolve.";
                    btnOk.Visible = true;
                }
                // Clearing the flag makes doOperation's finally block leave the form open, so this
                // error message stays on screen outside auto mode.
                this.bSuceess = false;
                if (CheckSingleRunEnable())
                {
                    System.Threading.Thread.Sleep(3000);
                    frmMain.Close();
                    frmMain.Dispose();
                }
            }
        }

        /// <summary>
        /// Applies the same image-path replacement to the encoded text, then XORs each character
        /// with the same key and writes the result to the path with ".enc" replaced by ".html".
        /// </summary>
        private void DecryptReport(string OutPut)
        {
            FileInfo Fd = new FileInfo(OutPut);

            string sDirName = Fd.DirectoryName;
            try
            {

                string sFile;
                sFile = OutPut;
                sFile = sFile.Replace(".enc", ".html");

                char ch;
                string Text;
                Text = File.ReadAllText(OutPut);
                string newString = "<img src=\"" + sDirName + "\\";
                Text = Text.Replace("<img src=\"", newString);
                newString = "background-image:url(" + sDirName;

                Text = Text.Replace("background-image:url(", newString);

                char[] key = { 'K', 'E', 'Y', '_', 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R' };
                int len = key.Length;

                int j = 0;
                char[] Arr = new char[Text.Length + 1];
                StreamWriter wr = new StreamWriter(sFile);

                for (int i = 0; i < Text.Length; i++)
                {
                    // Wraps the key index before each use, unlike EncryptReport, which wraps
                    // after; both give the same key sequence.
                    if (j == len)
                    {
                        j = 0;
                    }


                    ch = Text[i];
                    ch = (char)(ch ^ key[j]);
                    j = j + 1;
                    Arr[i] = ch;
                    wr.Write(ch);
                }

                wr.Close();


            }
            catch (Exception ex)
            {
                ErrorLog("Error in DecryptReport() \n" + ex);

                if (CheckSingleRunEnable())
                {
                    System.Threading.Thread.Sleep(3000);
                    frmMain.Close();
                    frmMain.Dispose();
                }
                else
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// True only when the AutoScrutiny setting is exactly "1"; any other value, including null,
        /// gives false.
        /// </summary>
        public bool CheckSingleRunEnable()
        {
            string sEnable = clsConfigReader.GetConfigValue("AutoScrutiny");
            if (sEnable == "1")
            {
                return true;
            }
            else
                return false;
            
        }
        /// <summary>
        /// Appends a timestamped entry and a separator line to a log file named with today's date
        /// as dd_MM_yyyy. It also sets logPath, which the error label displays. Any failure while
        /// logging is swallowed.
        /// </summary>
        public void ErrorLog(string LogText)
        {
            FileStream fs = null;
            StreamWriter m_streamWriter = null;
            try
            {
                string sDir = CreateDirectory("ErrorLogs");


                string sLogFormat;

                logPath = sDir + "\\XMLTransformer_Error_LOG_" + DateTime.Today.ToString("dd_MM_yyyy") + ".log";


                fs = new FileStream(logPath, FileMode.OpenOrCreate, FileAccess.Write);
                m_streamWriter = new StreamWriter(fs);
                // OpenOrCreate followed by a seek to the end makes each call append to the file
                // instead of overwriting it.
                m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);

                sLogFormat = DateTime.Now.ToLongTimeString() + " @ " + LogText;
                m_streamWriter.WriteLine(sLogFormat);
                m_streamWriter.WriteLine("*-------------*--------------*--------------*--------------*--------------*");
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (m_streamWriter != null)
                {
                    m_streamWriter.Flush();
                    m_streamWriter.Close();
                }
            }
        }
        /// <summary>
        /// Calls RemoveDirectorySecurity on the configured base folder and then on the subfolder,
        /// creating the subfolder first if it is missing, and returns the subfolder's full path.
        /// </summary>
        public string CreateDirectory(string sDirName)
        {
            string user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            RemoveDirectorySecurity(clsConfigReader.GetAutoDCRPath(), user, FileSystemRights.ReadData, AccessControlType.Allow);

            string sFolder = Path.Combine(clsConfigReader.GetAutoDCRPath(), sDirName);
            if (!Directory.Exists(sFolder))
            {
                Directory.CreateDirectory(sFolder);

            }
            RemoveDirectorySecurity(sFolder, user, FileSystemRights.ReadData, AccessControlType.Allow);
            return sFolder;
        }
        /// <summary>
        /// Removes the given rights from this account's rules of the given access type in the
        /// directory's ACL, then writes the ACL back. A missing directory throws, and the caller
        /// sees that exception.
        /// </summary>
        public static void RemoveDirectorySecurity(string DirectoryName, string Account, FileSystemRights Rights, AccessControlType ControlType)
        {
            var dInfo = new DirectoryInfo(DirectoryName);

            var dSecurity = dInfo.GetAccessControl();
            dSecurity.RemoveAccessRule(new FileSystemAccessRule(Account, Rights, ControlType));
            dInfo.SetAccessControl(dSecurity);
        }
    }
}
