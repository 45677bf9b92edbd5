/*
 * Hands out a CYREVOAuth built from the user, token and udid strings held in this class's fields,
 * creating a new object on each GetUserAuth call.
 */
using System;
using System.Net;
using System.Web;
using BRILERO.CYREVOServerInterface;

namespace BRILERO.CYREVOVideoPlayer
{
    public class Authorization
    {
        // for debug purposes


        String email = "user@example.com";
        String pwd = "<password>";
 
 

        string user = "<user-id>";
        string token =
            "<access-token>";
        string udid = "1234123412341234123412341234123412341236";

        public CYREVOAuth GetUserAuth()
        {
            return new CYREVOAuth(user, token, udid);
        }

    }
}
