/*
 * Hands out SQL Server connections built from one fixed connection string, either newly created on
 * each call or shared through a single static instance.
 */
using System.Data.SqlClient;

namespace CheckCenter
{
    //连接数据库
    public class Connecter
    {
        private static string connectString = "Data Source=.\\sql;Initial Catalog=test;User ID=sa;Password=<password>;";
        /// <summary>
        /// Created on the first GetConnection call and then returned to every later caller of that
        /// method.
        /// </summary>
        private static SqlConnection conn = null;

        //返回数据库连接
        public static SqlConnection GetConnection()
        {
            if (conn == null)
            {
                conn = new SqlConnection(connectString);
            }
            return conn;
        }
        //创建一个新的连接
        public static SqlConnection CreateConnection()
        {
            // Returns a new, unopened connection each time. Callers open and dispose it, as Exec
            // and CreateDs do.
            return new SqlConnection(connectString);
        }
        //创建一个新的连接
        public static SqlConnection CreateConnection(string mConnectString)
        {
            return new SqlConnection(mConnectString);
        }
       //返回连接字符串
        public static string GetConnectString()
        {
            return connectString;
        }


    }
}
