/*
 * Shows the signed-in user's key and lets them log out. Page_Load sends visitors without
 * Session["CurrentUser"] back to Login.aspx; otherwise it prints the key's fields. The logout
 * button passes that same session key to MyLogin.Logout.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CheckCenter;
namespace WebLogin
{
    public partial class order : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            if (Session["CurrentUser"] == null)
            {
                Response.Redirect("Login.aspx");
            }
            else
            {
                CKey key = (CKey)System.Web.HttpContext.Current.Session["CurrentUser"];
                Response.Write("成功进入");
                // HtmlEncode stops values that reached the key from the query string from being
                // written out as markup.
                Response.Write(string.Format("</br>时间:{0} </br>令牌:{1} </br>用户名:{2}", HttpUtility.HtmlEncode(key.client_key), HttpUtility.HtmlEncode(key.token), HttpUtility.HtmlEncode(key.user)));
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            MyLogin login = new MyLogin();
            CKey key = (CKey)System.Web.HttpContext.Current.Session["CurrentUser"];
            if(login.Logout(key))
            {
                Response.Clear();            
                Response.Write("<script language=javascript>alert('成功退出');</script>");
                // Once the session is cleared, the next load of this page redirects to Login.aspx.
                Session.Clear();
                Button1.Visible = false;


            }
                
        }
    }
}
