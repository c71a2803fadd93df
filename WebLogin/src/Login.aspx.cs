/*
 * Signs a user in, either from a key passed in the query string or from the username and password
 * form. Both paths fill a CKey and ask MyLogin to verify or issue it. On success they store the
 * key in Session["CurrentUser"], which order.aspx reads, and hand over to forms authentication.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using CheckCenter;
namespace WebLogin
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            CKey key = new CKey();
            key.Clear();
            // With no client_key the page just shows the login form; token and user are read only
            // when client_key is present and may then be null.
            if (Request.QueryString["client_key"] == "" || Request.QueryString["client_key"] == null) { }
            else
            {
                key.client_key = Request.QueryString["client_key"];
                key.token = Request.QueryString["token"];
                key.user = Request.QueryString["user"];
                MyLogin check = new MyLogin();
                if (check.UserCheck(key))
                {
                    Session["CurrentUser"] = key;
                    // Passing false makes the forms authentication cookie last only for the
                    // browser session.
                    FormsAuthentication.RedirectFromLoginPage(key.user, false);
                }
                else
                {
                    // Reloading Login.aspx without a query string shows the form instead of
                    // retrying the same rejected key.
                    Response.Redirect("Login.aspx"); //打开登录界面

                }
            }

        }

        protected void blogin_Click(object sender, EventArgs e)
        {
            CKey key = new CKey();
            CUser user = new CUser();
            user.Clear();
            key.Clear();
            if (username.Text == "" || pwd.Text == "")
            {
                Response.Write("<script language=javascript>alert('请输入完整');</script>");
            }
            else
            {



                user.user = username.Text;
                user.pwd = pwd.Text;
                MyLogin login = new MyLogin();
                key = login.UserLogin(user);
                // UserLogin signals wrong credentials with an empty token.
                if (key.token == "")
                {
                    Response.Write("<script language=javascript>alert('用户名或密码错误，请重新输入！');</script>");
                }
                else
                {
                    Session["CurrentUser"] = key;
                    FormsAuthentication.RedirectFromLoginPage(key.user, false);
                }
            }
        }
    }
}
