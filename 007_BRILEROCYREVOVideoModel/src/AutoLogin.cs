/*
 * Base class for site-specific automatic logins. A subclass receives the stored LogOnSite entries,
 * overrides CompleteLogin to sign in, and may set _mediaUrl. The base class has no site logic of
 * its own and always reports NoLoginAvailable.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using BRILERO.Preferences;

namespace BRILERO.CYREVOVideoModel
{
    public class AutoLogin
    {
        public enum AutoLoginResult
        {
            NoLoginAvailable,
            LogInSucceeded,
            LoginFailed
        }

        protected string _mediaUrl;
        public virtual string MediaUrl
        {
            get { return _mediaUrl;}
        }

        protected List<LogOnSite> _logOnSites;


        public AutoLogin()
        {
        }

        public AutoLogin(List<LogOnSite> logOnSites)
        {
            this._logOnSites = logOnSites;
        }

        public virtual AutoLoginResult CompleteLogin()
        {
            return AutoLoginResult.NoLoginAvailable;
        }

    }
}
