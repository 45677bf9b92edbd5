/*
 * Signs in to the Netflix web site with stored credentials and hands the resulting session to the
 * WinINet cookie store used by Internet Explorer. CompleteLogin picks the valid stored entries
 * whose key is netflixkey and calls LogIn for each. LogIn shares one CookieContainer across three
 * requests: a logout to start a fresh session, a GET of the login page to read its hidden authURL
 * and nextpage fields, and a form POST of those fields with the email and password. On a
 * recognised success response, every cookie collected in the container is copied out through
 * InternetSetCookie.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.IO;
using BRILERO.Preferences;
using System.Text.RegularExpressions;
using System.Reflection;

namespace BRILERO.CYREVOVideoModel
{
    public class NetflixLogin : AutoLogin
    {
        /// <summary>
        /// P/Invoke into wininet.dll. It writes a cookie for the given URL into the WinINet store,
        /// so browser components that use that store share the session.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);

        static string _netflixLogout = "http://www.netflix.com/Logout?lnkctr=ml";
        static string _netflixLoginInSecurePost = "https://signup.netflix.com/Login";
        static string _netflixLoginInSecure1 = "https://www.netflix.com/Login";
        /// <summary>
        /// Sent as the User-Agent on every request, so the site sees an Internet Explorer 9 client.
        /// </summary>
        static string _userAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";

        public NetflixLogin(string _finalUrl, List<LogOnSite> logOnSites) : base(logOnSites)
        {
            this._mediaUrl = _finalUrl;
        }

        public NetflixLogin()
        {
        }

        /// <summary>
        /// The result reflects the last matching entry; with no valid netflixkey entry it stays
        /// NoLoginAvailable. The list must have been supplied through the constructor taking
        /// logOnSites: the parameterless constructor leaves it null, and the foreach would then
        /// throw.
        /// </summary>
        public override AutoLoginResult CompleteLogin()
        {
            AutoLoginResult theLoginStatus = AutoLoginResult.NoLoginAvailable;
            foreach (LogOnSite logOnSite in _logOnSites)
            {
                if (logOnSite.IsValid() && logOnSite.SiteKey == "netflixkey")
                {
                    if (LogIn(logOnSite.UserId, logOnSite.Password))
                    {
                        theLoginStatus = AutoLoginResult.LogInSucceeded;
                    }
                    else
                    {
                        theLoginStatus = AutoLoginResult.LoginFailed;
                    }
                }
            }
            return theLoginStatus;
        }

        public bool LogIn(string email, string password)
        {
            bool didlogin = false;

            string authURL, nextPage;

            // One container carries the cookies set by each response into the next request. It is
            // also the source of the cookies exported on success.
            CookieContainer cc = new CookieContainer();

            Uri resolvedUriLogout = new Uri(_netflixLogout);
            // The logout request ends any existing session before signing in. Its body is read to
            // completion and then replaced by the next response. The Accept-Encoding header is
            // added to this request only.
            HttpWebRequest wrNetflixLoginPage = WebRequest.Create(resolvedUriLogout) as HttpWebRequest;
            wrNetflixLoginPage.CookieContainer = cc;
            wrNetflixLoginPage.UserAgent = _userAgent;
            wrNetflixLoginPage.Method = "GET";
            wrNetflixLoginPage.KeepAlive = false;
            wrNetflixLoginPage.Headers.Add("Accept-Encoding: gzip, deflate");

            try
            {
                string responseText;
                using (HttpWebResponse webResponse = wrNetflixLoginPage.GetResponse() as HttpWebResponse)
                {
                    // get response
                    StreamReader strmReader = new StreamReader(webResponse.GetResponseStream());
                    responseText = strmReader.ReadToEnd().ToLower();
                }

                // get the login page - to log into new
                resolvedUriLogout = new Uri(_netflixLoginInSecure1);
                wrNetflixLoginPage = WebRequest.Create(resolvedUriLogout) as HttpWebRequest;
                wrNetflixLoginPage.CookieContainer = cc;
                wrNetflixLoginPage.UserAgent = _userAgent;
                wrNetflixLoginPage.Method = "GET";
                wrNetflixLoginPage.KeepAlive = false;

                using (HttpWebResponse webResponse = wrNetflixLoginPage.GetResponse() as HttpWebResponse)
                {
                    // get response
                    StreamReader strmReader = new StreamReader(webResponse.GetResponseStream());
                    responseText = strmReader.ReadToEnd();
                    // authURL and nextpage are taken from hidden inputs on the login page. The
                    // SubmitButton and country lookups return values that are discarded, because
                    // the POST sends fixed values for those fields.
                    authURL = FindInput(responseText, "\"authURL\" value=\"");
                    nextPage = FindInput(responseText, "\"nextpage\" value=\"");
                    FindInput(responseText, "\"SubmitButton\" value=\"");
                    FindInput(responseText, "\"country\" value=\"");
                }

                // Without an authURL the form is not posted and LogIn returns false.
                if (!String.IsNullOrEmpty(authURL))
                {
                    // Post the login information and test for logged in message response
                    Uri resolvedUriLogin = new Uri(_netflixLoginInSecurePost);
                    wrNetflixLoginPage = WebRequest.Create(resolvedUriLogin) as HttpWebRequest;
                    wrNetflixLoginPage.CookieContainer = cc;
                    wrNetflixLoginPage.UserAgent = _userAgent;
                    wrNetflixLoginPage.Method = "POST";
                    wrNetflixLoginPage.ContentType = "application/x-www-form-urlencoded";

                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    postData["authURL"] = authURL;
                    postData["nextpage"] = nextPage;
                    postData["SubmitButton"] = "Continue";
                    postData["country"] = "1";
                    postData["email"] = email;
                    postData["password"] = password;
                    postData["RememberMe"] = "True";

                    string encodedPost = EncodeDictionary(postData, true);

                    // ASCII is enough because the URL-encoded body contains only ASCII characters.
                    // ContentLength must be set before the request stream is opened.
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    byte[] data = encoding.GetBytes(encodedPost);

                    wrNetflixLoginPage.ContentLength = data.Length;
                    wrNetflixLoginPage.Headers.Add("Cache-Control: no-cache");

                    using (Stream newStream = wrNetflixLoginPage.GetRequestStream())
                    {
                        newStream.Write(data, 0, data.Length);
                        newStream.Close();
                    }

                    using (HttpWebResponse webResponse = wrNetflixLoginPage.GetResponse() as HttpWebResponse)
                    {
                        // get response
                        StreamReader strmReader = new StreamReader(webResponse.GetResponseStream());
                        responseText = strmReader.ReadToEnd();
                        // Success is recognised either by the forwarding text in the body or by a
                        // final address whose path contains WiHome. Address reflects the URI after
                        // any redirects the request followed.
                        if (responseText.Contains("If you are not forwarded automatically") || wrNetflixLoginPage.Address.AbsolutePath.Contains("WiHome"))
                        {
                            didlogin = true;
                            // set the cookies in Internet explorer
                            List<Cookie> viewingCookies = GetContainerCookies(cc);
                            foreach (Cookie cookie in viewingCookies)
                            {
                                // Each cookie is written against the bare site URL, whatever
                                // domain and path it was stored under.
                                InternetSetCookie("http://netflix.com", cookie.Name, cookie.Value);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Errors from any request reach the caller unchanged; a failed login that throws
                // no exception returns false instead.
                throw;
            }
            return didlogin;
        }

        private void ShowCookies(string instance, HttpWebResponse response)
        {
            foreach (object rc in response.Cookies)
            {
                Cookie c = (Cookie)rc;
            }
        }

        /// <summary>
        /// Uses the same reflection-based enumeration as GetContainerCookies.
        /// </summary>
        private List<Cookie> GetAllCookies(CookieContainer cc, string instance)
        {
            List<Cookie> lstCookies = new List<Cookie>();

            Hashtable table = (Hashtable)cc.GetType().InvokeMember("m_domainTable", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, cc, new object[] { });

            foreach (object pathList in table.Values)
            {
                SortedList lstCookieCol = (SortedList)pathList.GetType().InvokeMember("m_list", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, pathList, new object[] { });
                foreach (CookieCollection colCookies in lstCookieCol.Values)
                    foreach (Cookie c in colCookies)
                    {
                        lstCookies.Add(c);
                    }
            }

            return lstCookies;
        }

        /// <summary>
        /// Lists every cookie in the container by using reflection to read two private fields:
        /// CookieContainer's m_domainTable, a Hashtable of per-domain lists, and each list's
        /// m_list, a SortedList of CookieCollections. The public GetCookies needs a URI per domain,
        /// which this avoids. InvokeMember throws if the runtime's CookieContainer lacks these
        /// fields.
        /// </summary>
        private List<Cookie> GetContainerCookies(CookieContainer cc)
        {
            List<Cookie> lstCookies = new List<Cookie>();

            Hashtable table = (Hashtable)cc.GetType().InvokeMember("m_domainTable", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, cc, new object[] { });

            foreach (object pathList in table.Values)
            {
                SortedList lstCookieCol = (SortedList)pathList.GetType().InvokeMember("m_list", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, pathList, new object[] { });
                foreach (CookieCollection colCookies in lstCookieCol.Values)
                    foreach (Cookie c in colCookies)
                    {
                        lstCookies.Add(c);
                    }
            }

            return lstCookies;
        }
        // Parsing code that looks for the input using the substring approach.
        // We extract the value of the attribute and return that back to the caller.
        private string FindInput(string responseText, string input)
        {
            string theKeyValue = null;
            // Example: with input "authURL" value=" and page text containing "authURL"
            // value="abc", the match runs up to the next quote and the prefix is cut off, giving
            // abc. The input goes into the regex unescaped, so it must contain no regex
            // metacharacters. The search is case-sensitive, and no match returns null.
            string pattern = string.Format("{0}[^\"]*", input);
            Regex regEx = new Regex(pattern);
            Match match = regEx.Match(responseText);
            if (match.Success)
            {
                theKeyValue = match.Groups[0].Value.Substring(input.Length);
            }
            return theKeyValue;
        }

        // Encode the key value pairs - makes dictionary data out of http request
        private static string EncodeDictionary(Dictionary<string, string> dict, bool urlEncode)
        {
            // Pairs are joined in the dictionary's enumeration order, with spaces encoded as plus
            // signs. Example: email "a b" and RememberMe "True" give email=a+b&RememberMe=True.
            StringBuilder dictData = new StringBuilder();
            foreach (KeyValuePair<string, string> keyValuePair in dict)
            {
                dictData.Append(urlEncode ? HttpUtility.UrlEncode(keyValuePair.Key) : keyValuePair.Key);
                dictData.Append("=");
                dictData.Append(urlEncode ? HttpUtility.UrlEncode(keyValuePair.Value) : keyValuePair.Value);
                dictData.Append("&");
            }
            // Expects at least one pair. With an empty dictionary the builder is empty, so Remove
            // gets a start index of -1 and throws.
            dictData.Remove(dictData.Length - 1, 1); // remove the last '&'
            return dictData.ToString();
        }

    }
}
