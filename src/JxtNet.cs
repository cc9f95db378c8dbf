/*
 * Opens web pages through the shell, checks a remote XML feed for a newer release, launches a
 * download link and queries a licensing web service. Update hands back a download URL that
 * DownloadJuxtapposeFREE then checks and opens, so those two are meant to run in that order.
 * CheckKey sends key details as URL path segments and reads status and relocation values from the
 * XML reply. No method keeps state between calls.
 */
using System;
using System.Net;
using System.Xml;
using System.Diagnostics;

namespace JuxtapposeFREE
{
    internal class JxtNet : IDisposable
    {

        private const string wsURL = "https://licensing.example/JxtValidaLic.svc/VaLic/";
        private const string homePage = "www.product.example/pricing";
        private const string DriverPage = "www.product.example/drivers";

        #region " IDisposable Support "

        void IDisposable.Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Any failure to start the page is swallowed, so the caller gets no signal.
        /// </summary>
        public void VisitDriverPage()
        {
            try
            {
                Process.Start(DriverPage);
            }
            catch
            {
                // do nothing
            }
        }

        public bool Update(ref string errorMessage, ref string downloadURL)
        {
            errorMessage = "";
            downloadURL = "";
            Version onlineVersion = null;
            string xmlURL = "https://updates.example/JxtStable.xml";

            XmlTextReader xmlReader = null;
            try
            {
                // Prohibiting DTDs makes a feed with a DOCTYPE throw, which lands in the catch and
                // returns false with its message.
                xmlReader = new XmlTextReader(xmlURL);
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlReader.MoveToContent();
                string elementName = "";

                //loop through xml
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    // elementName keeps the last start tag seen, so each text node is credited to
                    // its nearest preceding element, and a repeated version or url element
                    // overwrites the earlier value.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            elementName = xmlReader.Name;
                        }
                        else
                        {
                            if (xmlReader.NodeType == XmlNodeType.Text && xmlReader.HasValue)
                            {
                                switch (elementName)
                                {
                                    case "version":
                                        // Malformed version text makes the constructor throw,
                                        // ending the whole check with false.
                                        onlineVersion = new Version(xmlReader.Value);
                                        break;
                                    case "url":
                                        downloadURL = xmlReader.Value;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }

            if (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.CompareTo(onlineVersion) < 0)
            {
                // there is a new version so download
                return true;
            }
            else
            {
                return false;
            }

        }

        public bool DownloadJuxtapposeFREE(string downloadURL)
        {
            try
            {
                Uri downloadUri;
                // Only absolute http or https addresses are launched; a relative path or a file
                // URI returns false without starting anything.
                if (!Uri.TryCreate(downloadURL, UriKind.Absolute, out downloadUri)
                    || (downloadUri.Scheme != Uri.UriSchemeHttp && downloadUri.Scheme != Uri.UriSchemeHttps))
                {
                    return false;
                }
                Process.Start(downloadURL);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool CheckKey(string JxtActivationKey, string JxtLocation, string JxtAdjunto, string JxtIntento, ref string ReqKeyStatus, ref string ReqRelocation)
        {
            XmlDocument documentoXml = new XmlDocument();
            // These defaults are set first so every false return leaves status D and relocation
            // -1.
            ReqKeyStatus = "D";
            ReqRelocation = "-1";

            try
            {
                HttpWebRequest request = default(HttpWebRequest);
                HttpWebResponse response = default(HttpWebResponse);
                // The four values are appended as path segments without escaping, so a value
                // containing a slash adds an extra segment.
                request = (HttpWebRequest)WebRequest.Create(wsURL + JxtActivationKey + "/" + JxtLocation + "/" + JxtAdjunto + "/" + JxtIntento);
                request.Method = "Get";
                request.Accept = "text/xml";
                request.Headers.Add("Authorization", "Basic");
                // GetResponse throws on error statuses, which the catch turns into false; the
                // status check covers any other non-200 reply.
                using (response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return false;
                    }
                    documentoXml.Load(response.GetResponseStream());
                    // LastChild is the final top-level node, normally the root element, and its
                    // name is compared case-insensitively through ToUpper.
                    if (documentoXml.LastChild.Name.ToUpper() == "JXTLICENCIA")
                    {
                        foreach (XmlNode child in documentoXml.LastChild.ChildNodes)
                        {
                            if (child.Name.ToString().ToUpper() == "ESTADOLICENCIA")
                            {
                                ReqKeyStatus = child.InnerText;
                            }
                            if (child.Name.ToString().ToUpper() == "RELOCACION")
                            {
                                ReqRelocation = child.InnerText;
                            }

                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }

            // True means a JXTLICENCIA reply arrived, even if neither child was present and the
            // defaults remain.
            return true;
        }

        public void VisitJuxtAppose()
        {
            try
            {
                Process.Start(homePage);
            }
            catch
            {
                // do nothing
            }
        }
    }
}
