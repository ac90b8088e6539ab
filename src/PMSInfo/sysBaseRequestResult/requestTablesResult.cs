/*
 * Carries a success flag and the returned tables; tables starts as an empty list.
 */
using System.Collections.Generic;
using System.Data;

namespace sysBaseRequestResult
{
    /// <summary>
    /// 请求结果：是否成功及返回的表
    /// </summary>
    public class requestTablesResult
    {
        public bool success;
        public List<DataTable> tables = new List<DataTable>();
    }
}
