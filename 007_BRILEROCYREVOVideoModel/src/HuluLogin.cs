/*
 * Signs in to a video site with stored credentials and hands the session cookies to WinINet.
 * CompleteLogin first deletes cached player .swf files from the user's Internet cache, then runs
 * Login for each valid log-on entry with the site key. Login sends a GET to the secure
 * authenticate URL carrying the encoded credentials as cookies. It treats a marker in the
 * lower-cased body as success and stores each returned name=value cookie under the base URL.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace BRILERO.CYREVOVideoModel
{
    /// <summary>
    /// Class to logon to Hulu
    /// </summary>

    public class HuluLogin : AutoLogin
    {
        /// <summary>
        /// Base URL: it is sent as the Referer, and the returned cookies are stored under it.
        /// </summary>
        static string _hululogin = "http://www.hulu.com";
        static string _huluLoginInSecure = "https://secure.hulu.com/account/authenticate";
        static string _userAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0)";
        /// <summary>
        /// Compared against the lower-cased response body, so this marker must itself stay lower
        /// case.
        /// </summary>
        static string _logonResponse = "login.oncomplete";

        /// <summary>
        /// WinINet import that stores a cookie for a URL; Login does not check its boolean result.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);

        /// <summary>
        /// Create login object with parameter that are not use by Hulu (arg _finalUrl)
        /// </summary>
        public HuluLogin(string _finalUrl, List<BRILERO.Preferences.LogOnSite> logOnSites) : base(logOnSites) 
        {
            _mediaUrl = _finalUrl;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HuluLogin() { }


        /// <summary>
        /// Login to hulu using user id and password from XML options
        /// </summary>
        public override AutoLoginResult CompleteLogin()
        {
            // Stays NoLoginAvailable when no entry is both valid and carries the matching key.
            // When several entries match, each one is tried and the last result is returned.
            AutoLoginResult autoLoginResult = AutoLoginResult.NoLoginAvailable;


            DeleteInternetCache();


            foreach (var logOnSite in _logOnSites)
            {
                if (logOnSite.IsValid() && logOnSite.SiteKey == "hulukey")
                {
                    autoLoginResult = Login(logOnSite.UserId, logOnSite.Password) ? AutoLoginResult.LogInSucceeded : AutoLoginResult.LoginFailed;
                    
                }
            }
            return autoLoginResult;
        }

        /// <summary>
        /// Resolves the current user's Internet cache folder and walks it; the success flag
        /// returned by the walk is not used here.
        /// </summary>
        private void DeleteInternetCache()
        {

            var IE_Cache_Folder = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            DirectoryInfo directory = new DirectoryInfo(IE_Cache_Folder);

            // iterate through all files
            EmptyIETemporaryInternetFiles(directory);
        }
        /// <summary>
        /// Recursively deletes .swf files, comparing the extension case-insensitively, whose names
        /// start with "playerwrapper[". Any exception, such as a locked file or a denied folder,
        /// stops the whole walk and returns false. Files deleted before that point stay deleted.
        /// </summary>
        public bool EmptyIETemporaryInternetFiles(DirectoryInfo directory)
        {
            try
            {
                // iterate through all files
                foreach (FileInfo file in directory.GetFiles())
                {
                    string extension = file.Extension.ToLower();
                    if (extension == ".swf" && file.Name.StartsWith("playerwrapper["))
                    {
                         file.Delete();
                    }

                }

                // iterate through all sub directories
                foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                {
                    // do recursion for every sub directory
                    EmptyIETemporaryInternetFiles(subDirectory);
                }

                  return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Login(string email, string password)
        {
             bool loginSuccessful = false;

             Uri uri = new Uri(_huluLoginInSecure);

             var request = WebRequest.Create(uri) as HttpWebRequest;

             request.UserAgent = _userAgent;
             request.Method = "GET";
             request.Referer = _hululogin;
             request.Accept = "*/*";

             string encodedEmail = HttpUtility.UrlEncode(email);
             string encodedPassword = HttpUtility.UrlEncode(password);


             // Both values are URL-encoded so characters such as ';' or '=' cannot break the
             // cookie syntax: a user "a;b" is sent as "a%3bb".
             var headerStr = string.Format("login={0}; password={1}", encodedEmail, encodedPassword);

             request.Headers.Add(HttpRequestHeader.Cookie, headerStr);

             try
             {
                 // GetResponse throws a WebException for error statuses and network failures. The
                 // catch below rethrows, so such failures reach the caller as exceptions, not as a
                 // false result.
                 using (var response = request.GetResponse() as HttpWebResponse)
                 {
                     var streamReader = new StreamReader(response.GetResponseStream());
                     string responseText = streamReader.ReadToEnd().ToLower();

                     if (responseText.Contains(_logonResponse))
                     {
                         loginSuccessful = true;
                     }
                     // The Set-Cookie value holds all cookies joined by commas. A piece is copied
                     // when it has a ';' and its first field holds name=value: "a=1; path=/, b=2;
                     // path=/" stores a=1 and b=2. Pieces cut off by a comma inside an attribute
                     // are skipped unless their first field holds '='.
                     string cookieCollection = response.Headers["Set-Cookie"];

                     if (!string.IsNullOrEmpty(cookieCollection))
                     {
                         string[] cookieSet = cookieCollection.Split(',');
                         foreach (string cookie in cookieSet)
                         {
                             string[] fields = cookie.Split(';');
                             if (fields.Length > 1)
                             {
                                 string[] newCookie = fields[0].Split('=');
                                 if (newCookie.Length > 1)
                                 {
                                     InternetSetCookie(_hululogin, newCookie[0], newCookie[1]);
                                 }
                             }
                         }
                     }

                     responseText = streamReader.ReadToEnd();

                 }
             }
             catch (Exception)
             {
                 throw;
             }

            return loginSuccessful;
        }
    }
}
