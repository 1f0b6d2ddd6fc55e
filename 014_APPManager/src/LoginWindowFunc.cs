/*
 * Opens the password-recovery or registration web page over a caller-supplied owner window,
 * reading each page's URL from app global permanent data under a fixed key.
 */
using I4Framework;
using System;
using System.Windows;

namespace APPManager
{
    public static class LoginWindowFunc
    {
        public static void ForgetPwd(Window owner)
        {
            MainContent.self.ShowWebPage(owner, Func.GetAppGlobalPermanentData("ForgetPwdUrl", "", false), false, false);
        }
        public static void Register(Window owner)
        {
            MainContent.self.ShowWebPage(owner, Func.GetAppGlobalPermanentData("RegisterUrl", "", false), false, false);
        }
    
    }
}
