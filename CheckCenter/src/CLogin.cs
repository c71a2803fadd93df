/*
 * Checks user credentials and keeps login sessions as rows in a SQL Server token table. UserLogin
 * matches the user name and password against Sys_user and, on a match, deactivates the user's old
 * tokens before storing a new active one. UserCheck and Logout look for an active row matching the
 * client key, token and user name the caller passes back. Every query binds its values through
 * Param and runs on its own connection, through Exec for writes and CreateDs for reads. The
 * session state lives only in the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace CheckCenter
{
    public class MyLogin
    {        
	    
        /// <summary>
        /// Returns false and changes nothing when the key matches no active row. On a match, every
        /// active row for that user name is set to 'N', so sessions from other client keys end as
        /// well as the one given.
        /// </summary>
        public bool Logout(CKey ckey)
        {
            string sql;
            DataSet ds;
		
            sql = "select * from token where act_state='Y' and client_key=@client_key and token=@token and username=@username";
            ds = CreateDs(sql, Param("@client_key", ckey.client_key), Param("@token", ckey.token), Param("@username", ckey.user));

            // CreateDs maps the result to the name Login, so this lookup finds the rows. One
            // matching row or several count the same.
            if (ds.Tables["Login"].Rows.Count != 0)
            {		
                Exec("update [token] set [act_state] ='N' where username =@username ", Param("@username", ckey.user));                
                return true;
            }
            else
                return false;
		
        }
        
        /// <summary>
        /// Runs the same lookup as Logout but only reads, so it is true while the client key, token
        /// and user name all match a row still marked 'Y'.
        /// </summary>
        public bool UserCheck(CKey ckey)
        {
            string sql;
            DataSet ds;

            sql = "select * from token where act_state='Y' and client_key=@client_key and token=@token and username=@username";
            ds = CreateDs(sql, Param("@client_key", ckey.client_key), Param("@token", ckey.token), Param("@username", ckey.user));

            if (ds.Tables["Login"].Rows.Count != 0)
            {                
                return true;
            }
            else
                return false;

        }


        /// <summary>
        /// After a wrong user name or password, the returned key still carries the user name but
        /// keeps an empty client key and token, which callers can test for. The password is never
        /// copied into the key.
        /// </summary>
        public CKey UserLogin(CUser cuser)
        {
            CKey ckey = new CKey();
            ckey.client_key = "";
            ckey.token = "";
            ckey.user = cuser.user;
		    
            DataSet ds = CreateDs("select * from Sys_user where username =@username and pwd =@pwd", Param("@username", cuser.user), Param("@pwd", cuser.pwd));

            if (ds.Tables["Login"].Rows.Count != 0 )
            {
                // The client key is the current local time formatted by the current culture's
                // default format. The GUID token is what tells two logins apart.
                ckey.client_key = System.DateTime.Now.ToString();
                ckey.token = System.Guid.NewGuid().ToString();
                UpdateKey(ckey);
            }

            return ckey;
        }

        /// <summary>
        /// The deactivation must run before the insert, or the update would also switch off the row
        /// just inserted. The method returns true in every case.
        /// </summary>
        private bool UpdateKey(CKey ckey)
        {
            
            Exec("update [token] set [act_state] ='N' where username =@username ", Param("@username", ckey.user));            

            Exec("INSERT INTO  [token]([client_key],[token],[username],[act_state]) VALUES (@client_key,@token,@username,'Y')", Param("@client_key", ckey.client_key), Param("@token", ckey.token), Param("@username", ckey.user));
            return true;
        }
        
        /// <summary>
        /// Null becomes an empty string, so a CUser or CKey with a null field still binds a value.
        /// </summary>
        private static SqlParameter Param(string name, string value)
        {
            return new SqlParameter(name, value ?? "");
        }
        
        /// <summary>
        /// Opens a new connection for each statement and disposes it afterwards. The affected-row
        /// count is discarded.
        /// </summary>
        private void Exec(string sql, params SqlParameter[] parameters)             
        {
            using (SqlConnection conn = Connecter.CreateConnection())
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                cmd.Connection = conn;
                cmd.Parameters.AddRange(parameters);
                conn.Open();

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The connection is not opened here because Fill opens and closes it itself. The
        /// Table-to-Login mapping gives the result the name that the callers index by.
        /// </summary>
        private DataSet CreateDs(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = Connecter.CreateConnection())
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                cmd.Connection = conn;
                cmd.Parameters.AddRange(parameters);

                SqlDataAdapter da = new SqlDataAdapter();
                DataSet ds = new DataSet();
                da.SelectCommand = cmd;
                da.TableMappings.Add("Table", "Login");

                da.Fill(ds);

                return ds;
            }
        }
        
    }


    
    //分别为用户密码和用户标识对象
    public class CUser
    {

        private string p_user;
        private string p_pwd;
	
        /// <summary>
        /// Both fields start as empty strings, the same values Clear restores.
        /// </summary>
        public CUser()
        {
            p_user = "";
            p_pwd = "";
        }
        public string user
        {
            get
            {
                return p_user;
            }
            set
            {
                p_user = value;
            }
        }
        public string pwd
        {
            get
            {
                return p_pwd;
            }
            set
            {
                p_pwd = value;
            }
        }
        public void Clear()
        {
            p_user = "";
            p_pwd = "";
        }
    };
	
	
	
    /// <summary>
    /// Carries the client key, token and user name that UserLogin fills in and that UserCheck and
    /// Logout match against the token table.
    /// </summary>
    public class CKey
    {

        private string p_client_key;
        private string p_token;
        private string p_user;
        public CKey()
        {
            p_client_key = "";
            p_token = "";
            p_user = "";
        }
       
        public string client_key
        {
            get
            {
                return p_client_key;
            }
            set
            {
                p_client_key = value;
            }
        }
        public string token
        {
            get
            {
                return p_token;
            }
            set
            {
                p_token = value;
            }
        }
        
        public string user
        {
            get
            {
                return p_user;
            }
            set
            {
                p_user = value;
            }
        }
        public void Clear()
        {
            p_client_key = "";
            p_token = "";
            p_user = "";
        }

       

    };
}
