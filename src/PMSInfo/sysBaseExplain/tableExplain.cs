/*
 * Looks up child-table definitions in bscChildTables and bscChildDynColumn and runs the SQL kept
 * there. GetDynColumns fetches the dynamic-column SQL for a form's child table, fills in the group
 * value and user id, and returns its first result set in a requestTablesResult. GetData wraps the
 * child table's own SQL in an outer select filtered by the request's filterstr and serializes the
 * rows to JSON. Both match the definition row through ChildTable.
 */
using System;
using System.Data;
using System.Web;
using sysBaseDAL.common;
using sysBaseRequestResult;

namespace sysBaseExplain
{
    /// <summary>
    /// 子表解析：动态列和子表数据
    /// </summary>
    public class tableExplain
    {
        private string conn;

        public tableExplain(string conn)
        {
            this.conn = conn;
        }

        /// <summary>
        /// 动态列：第一列为字段名
        /// </summary>
        public requestTablesResult GetDynColumns(string formId, string tableName, string dynCndnValue, string userId)
        {
            requestTablesResult ret = new requestTablesResult();
            SqlQueryExec q = new SqlQueryExec("select top 1 sShowSql from bscChildDynColumn where iMainRecNo=(select top 1 iRecNo from bscChildTables where " + ChildTable(formId, tableName) + ")");
            DataTable dt = q.SqlQueryComm(conn);
            if (dt.Rows.Count > 0)
            {
                // Quotes in dynCndnValue are doubled, while userId is inserted as given; with no
                // definition row the result keeps success false and an empty table list.
                string sql = dt.Rows[0]["sShowSql"].ToString().Replace("{dynCndnValue}", dynCndnValue.Replace("'", "''")).Replace("{userid}", userId);
                ret.tables.Add(new SqlQueryExec(sql).SqlQueryComm(conn));
                ret.success = true;
            }
            return ret;
        }

        /// <summary>
        /// 子表数据（JSON数组），条件取自请求的filterstr
        /// </summary>
        public string GetData(HttpContext context)
        {
            HttpRequest request = context.Request;
            SqlQueryExec q = new SqlQueryExec("select top 1 sShowSql from bscChildTables where " + ChildTable(request["formid"], request["tableName"]));
            DataTable dt = q.SqlQueryComm(conn);
            if (dt.Rows.Count == 0)
            {
                throw new Exception("子表未定义：" + request["tableName"]);
            }
            string filterStr = request["filterstr"] == null ? "" : context.Server.UrlDecode(request["filterstr"]);
            // Example: filterstr sCode='A01' gives select * from (stored SQL) as A where
            // sCode='A01'; an absent or empty filterstr becomes where 1=1.
            string sql = "select * from (" + dt.Rows[0]["sShowSql"].ToString().Replace("{userid}", context.User.Identity.Name) + ") as A where " + (filterStr.Length > 0 ? filterStr : "1=1");
            return Newtonsoft.Json.JsonConvert.SerializeObject(new SqlQueryExec(sql).SqlQueryComm(conn));
        }

        //子表的条件
        private static string ChildTable(string formId, string tableName)
        {
            return "iFormID='" + formId.Replace("'", "''") + "' and sTableName='" + tableName.Replace("'", "''") + "'";
        }
    }
}
