/*
 * Runs SQL text on SQL Server through ADO.NET and hands back the result sets as DataSet tables.
 * sqlHelper opens a fresh connection for each call and fills every result set. SqlQueryExec holds
 * one SQL string and returns just its first table. SqlQueryObject builds a one-table select from
 * its field list, table name and SqlFilter conditions, and returns all tables. SqlFilter quotes
 * its value with single quotes doubled, while field, operator and link operator are pasted in as
 * given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace sysBaseDAL.common
{
    /// <summary>
    /// 执行SQL语句，返回所有结果集
    /// </summary>
    public class sqlHelper
    {
        private string conn;

        public sqlHelper(string conn)
        {
            this.conn = conn;
        }

        public DataSet getTablesData(string sql)
        {
            DataSet ds = new DataSet();
            // Fill opens the closed connection itself and closes it again, so no Open call is
            // needed; the using blocks dispose both afterwards.
            using (SqlConnection connection = new SqlConnection(conn))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connection))
            {
                adapter.Fill(ds);
            }
            return ds;
        }
    }

    /// <summary>
    /// 执行SQL语句，返回第一个结果集
    /// </summary>
    public class SqlQueryExec
    {
        private string sql;

        public SqlQueryExec(string sql)
        {
            this.sql = sql;
        }

        public DataTable SqlQueryComm(string conn)
        {
            // Throws when the SQL yields no result set, since Tables is then empty.
            return new sqlHelper(conn).getTablesData(sql).Tables[0];
        }
    }

    /// <summary>
    /// 查询条件：Field Oprt 'Value' LinkOprt
    /// </summary>
    public class SqlFilter
    {
        public string Field { get; set; }
        public string Oprt { get; set; }
        public string Value { get; set; }
        public string LinkOprt { get; set; }

        public SqlFilter(string field, string oprt, string value) : this(field, oprt, value, "")
        {
        }

        public SqlFilter(string field, string oprt, string value, string linkOprt)
        {
            Field = field;
            Oprt = oprt;
            Value = value;
            LinkOprt = linkOprt;
        }

        public override string ToString()
        {
            // Example: ("sName", "=", "Bolt's", "and") gives sName = 'Bolt''s' and; a null Value
            // throws.
            return Field + " " + Oprt + " '" + Value.Replace("'", "''") + "' " + LinkOprt;
        }
    }

    /// <summary>
    /// 单表查询：select Fields from TableName where Filters
    /// </summary>
    public class SqlQueryObject
    {
        public string TableName { get; set; }
        public string Fields { get; set; }
        public bool SelectAll { get; set; } //true：取所有行
        public List<SqlFilter> Filters { get; private set; }

        public SqlQueryObject()
        {
            Filters = new List<SqlFilter>();
        }

        public SqlQueryObject(string tableName, string fields, bool selectAll) : this()
        {
            TableName = tableName;
            Fields = fields;
            SelectAll = selectAll;
        }

        public DataTableCollection SqlQueryExec(string conn)
        {
            string sql = "select " + Fields + " from " + TableName;
            if (Filters.Count > 0)
            {
                // Each filter's LinkOprt ties it to the next one, so the last filter ends the
                // where clause with its own.
                sql += " where " + String.Join(" ", Filters);
            }
            return new sqlHelper(conn).getTablesData(sql).Tables;
        }
    }
}
