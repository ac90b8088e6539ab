/*
 * Runs a configured report query and streams the result to the browser as an HTML table sent as an
 * Excel download. On the first request that carries formid, Page_Load takes one of two paths. The
 * main-form path builds SQL from the bscDataBill definition and its field metadata. The child path
 * (isChild "1") gets JSON data through tableExplain and keeps only configured or dynamic columns.
 * Both paths rename columns to display titles and pass the table to ExportErrorDataTable, which
 * writes AddExcelHead, ExportTable and AddExcelbottom in that order and then ends the response.
 * Failures register a client-side alert script instead of sending a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Configuration;

using System.Data;
using System.Data.SqlClient;

using sysBaseExplain;
using sysBaseDAL.common;
using sysBaseRequestResult;
using System.Text.RegularExpressions;

public partial class ExcelExport : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Only a non-postback request triggers an export; postbacks render the page normally.
        if (!IsPostBack)
        {
            // Without formid there is no definition to look up, so the page renders with no
            // export.
            if (Request["formid"] == null)
            {
                return;
            }
            try
            {
                String iFormID = Request["formid"].ToString();
                // A missing isChild becomes "", which selects the main-table path; any value other
                // than "" or "1" matches neither branch and exports nothing.
                String isChild = Request["isChild"] == null ? "" : Request["isChild"].ToString();
                // ConnectionStrings["SysBase"] is null when the entry is absent, so reading
                // ConnectionString throws and the outer catch turns that into an alert.
                String conn = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;
                if (isChild == "")//这种格式的表格为主表格
                {
                    //先判断报表的类型
                    SqlQueryObject BillType = new SqlQueryObject("bscDataBill", "sShowSql,sBillType,iQuery,iStore,sStoreParms", true);
                    // Column 0 of the definition row (sShowSql) is the SQL template used below;
                    // iQuery and iStore choose between the three query modes.
                    BillType.Filters.Add(new SqlFilter("iFormID", "=", iFormID));
                    // Only the first result table is used, and only its first row is read
                    // afterwards.
                    DataTable dt = BillType.SqlQueryExec(conn)[0];
                    if (dt.Rows.Count > 0)
                    {
                        //表单基本信息
                        SqlQueryObject q = new SqlQueryObject();
                        q.TableName = "View_Yww_bscDataQueryD";
                        q.Fields = "sFieldsName,sFieldsdisplayName,isChild,iHide,sExpression,sFieldsType,iShowOrder";
                        q.SelectAll = true;
                        SqlFilter f1 = new SqlFilter("iFormID", "=", iFormID, "and");
                        q.Filters.Add(f1);
                        // Hidden fields are excluded unless the bill is both iQuery=1 and
                        // iStore=1; in that stored-procedure mode every field is loaded, so
                        // headers line up with the procedure's output columns by position.
                        if (dt.Rows[0]["iQuery"].ToString() != "1" || dt.Rows[0]["iStore"].ToString() != "1")
                        {
                            SqlFilter f2 = new SqlFilter("isnull(iHide,0)", "=", "0");
                            q.Filters.Add(f2);
                        }
                        else
                        {
                            // The "and" link on f1 is cleared only in the branch where no second
                            // filter is added after it.
                            f1.LinkOprt = "";
                        }
                        DataTable dt2 = q.SqlQueryExec(conn)[0];
                        //先筛选出字段
                        DataRow[] FR = dt2.Select("isnull(isChild,0)=0", "iShowOrder asc");
                        string cols = "";
                        string HeaderText = "";
                        for (int i = 0; i < FR.Length; i++)
                        {
                            // Skipping these types before either string is appended keeps each
                            // header at the same position as its select expression.
                            if (FR[i]["sFieldsType"].ToString() == "imageUrl" || FR[i]["sFieldsType"].ToString() == "imageData" || FR[i]["sFieldsType"].ToString() == "附件")
                                continue;//图片和附件不导出，也不占表头
                            string colheader = FR[i]["sFieldsdisplayName"].ToString();
                            // A display name containing "SQL:" is run as a scalar select after
                            // dropping the first four characters, e.g. "SQL:'Total'" becomes
                            // "select 'Total'" and the first cell of the result becomes the
                            // header.
                            if (FR[i]["sFieldsdisplayName"].ToString().IndexOf("SQL:") > -1)
                            {
                                String sCmd = FR[i]["sFieldsdisplayName"].ToString().Substring(4, FR[i]["sFieldsdisplayName"].ToString().Length - 4);
                                sCmd = "select " + sCmd;
                                SqlQueryExec qh = new SqlQueryExec(sCmd);
                                colheader = qh.SqlQueryComm(conn).Rows[0][0].ToString();
                            }
                            // An empty display name gets a placeholder header, so no column ends
                            // up with an empty name.
                            if (colheader.Length == 0)
                            {
                                colheader = "无名";
                            }
                            // Every header is followed by ";", so Split(';') returns one extra
                            // empty item: with three fields, "A;B;C;" splits into 4 items.
                            HeaderText += colheader + ";";
                            // Date fields are turned into text in SQL: style 23 in varchar(10)
                            // gives yyyy-mm-dd, and style 20 in varchar(20) gives yyyy-mm-dd
                            // hh:mi:ss. The alias=expression form gives the output column the
                            // expression text as its name.
                            if (FR[i]["sFieldsType"].ToString() == "date")
                                cols = cols + FR[i]["sExpression"].ToString() + "=convert(varchar(10)," + FR[i]["sExpression"].ToString() + ",23),";
                            else if (FR[i]["sFieldsType"].ToString() == "datetime")
                                cols = cols + FR[i]["sExpression"].ToString() + "=convert(varchar(20)," + FR[i]["sExpression"].ToString() + ",20),";
                            else
                                cols = cols + FR[i]["sExpression"].ToString() + ",";
                        }
                        // Removes the trailing comma; if every field was skipped, cols is empty,
                        // Remove(-1, 1) throws, and the outer catch reports it.
                        cols = cols.Remove(cols.Length - 1, 1);
                        DataTable dtError = new DataTable();
                        // filterstr is required here: a missing parameter throws into the outer
                        // catch. It is a WHERE expression in mode 0, the {condition} text in mode
                        // 1, and "$"-separated name=value pairs for stored procedures.
                        string filterStr = Server.UrlDecode(Request["filterstr"].ToString());
                        // Mode 0 or unset: the template becomes a derived table with {condition}
                        // set to 1=1, and only cols are selected, filtered by filterStr outside
                        // it.
                        if (dt.Rows[0]["iQuery"].ToString() == "0" || dt.Rows[0]["iQuery"].ToString() == "")
                        {
                            SqlQueryExec QE = new SqlQueryExec("select " + cols + " from (" + dt.Rows[0][0].ToString().Replace("{userid}", HttpContext.Current.User.Identity.Name).Replace("{condition}", "1=1") + ") as A where " + filterStr);
                            dtError = QE.SqlQueryComm(conn);
                        }
                        else if (dt.Rows[0]["iQuery"].ToString() == "1")
                        {
                            if (dt.Rows[0]["iStore"].ToString() != "1")
                            {
                                // Mode 1 without a stored procedure: the template itself holds the
                                // {condition} and {fields} placeholders, and {userid} becomes the
                                // signed-in user name.
                                SqlQueryExec QE = new SqlQueryExec(dt.Rows[0][0].ToString().Replace("{userid}", HttpContext.Current.User.Identity.Name).Replace("{condition}", filterStr).Replace("{fields}", cols));//查询 
                                dtError = QE.SqlQueryComm(conn);
                            }
                            else
                            {
                                // Stored-procedure mode: sShowSql holds the procedure call with
                                // {name} placeholders, which are filled in before it is run with
                                // exec.
                                string cmd = dt.Rows[0]["sShowSql"].ToString();
                                if (filterStr.Length > 0)//从查询语句中的参数去替换作为存储过程的参数
                                {
                                    // For example, "a=1$b=x" gives the pairs a=1 and b=x; request
                                    // pairs are searched first and sStoreParms defaults second.
                                    string[] filterParams = filterStr.Split('$');
                                    // Each pass takes the first {...} in cmd and replaces every
                                    // occurrence of that name, so the loop moves on to the next
                                    // placeholder.
                                    while (cmd.IndexOf("{") > 0)
                                    {
                                        int IsContain = 0;
                                        int begin, end;
                                        begin = cmd.IndexOf("{");
                                        end = cmd.IndexOf("}");
                                        // The name is the text between the first "{" and the first
                                        // "}" in the command.
                                        string paramName = cmd.Substring(begin + 1, end - begin - 1);//从查询语句中取得要替换的值
                                        for (int i = 0; i < filterParams.Length; i++)
                                        {
                                            // Names match exactly and case-sensitively; the value
                                            // is the text between the first and second "=" of the
                                            // pair.
                                            if (filterParams[i].Split('=')[0] == paramName)//有替换的值
                                            {
                                                cmd = cmd.Replace("{" + paramName + "}", filterParams[i].Split('=')[1]);
                                                IsContain = 1;
                                                break;
                                            }
                                        }
                                        if (IsContain == 0)
                                        {
                                            //从存储过程中的参数去查找替换
                                            string[] param = dt.Rows[0]["sStoreParms"].ToString().Replace("{userid}", HttpContext.Current.User.Identity.Name).Split('$');
                                            for (int i = 0; i < param.Length; i++)
                                            {
                                                if (param[i].Split('=')[0] == paramName)//有替换的值
                                                {
                                                    cmd = cmd.Replace("{" + paramName + "}", param[i].Split('=')[1]);
                                                    IsContain = 1;
                                                    break;
                                                }
                                            }
                                            // A placeholder found in neither source stops the
                                            // export; only the alert is sent and no file is
                                            // written.
                                            if (IsContain == 0)
                                            {
                                                ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert('查询的参数不存在！')</script>");

                                                return;
                                            }
                                        }
                                    }
                                }
                                else
                                {

                                    // With no filter, placeholders can be filled only from the
                                    // sStoreParms defaults.
                                    string[] param = dt.Rows[0]["sStoreParms"].ToString().Replace("{userid}", HttpContext.Current.User.Identity.Name).Split('$');
                                    // Starts at 1 so that a command with no placeholders passes
                                    // the check after the loop.
                                    int IsContain = 1;//没有参数时无需替换
                                    while (cmd.IndexOf("{") > 0)
                                    {
                                        IsContain = 0;
                                        int begin, end;
                                        begin = cmd.IndexOf("{");
                                        end = cmd.IndexOf("}");
                                        string paramName = cmd.Substring(begin + 1, end - begin - 1);
                                        for (int i = 0; i < param.Length; i++)
                                        {
                                            if (param[i].Split('=')[0] == paramName)//有替换的值
                                            {
                                                cmd = cmd.Replace("{" + paramName + "}", param[i].Split('=')[1]);
                                                IsContain = 1;
                                                break;
                                            }
                                        }
                                        if (IsContain == 0)
                                        {
                                            // Stops at the first name with no default; the check
                                            // below then aborts the export.
                                            break;
                                        }

                                    }
                                    if (IsContain == 0)
                                    {
                                        ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert('查询的参数不存在！')</script>");

                                        return;
                                    }
                                }
                                SqlQueryExec QE = new SqlQueryExec("exec " + cmd);
                                dtError = QE.SqlQueryComm(conn);

                            }

                        }
                        if (dt.Rows[0]["iStore"].ToString() == "1")
                        {
                            // Only as many columns as there are headers are renamed (the split
                            // length minus the trailing empty item); any extra procedure columns
                            // keep their own names.
                            for (int i = 0; i < HeaderText.Split(';').Length - 1; i++)//按字段数，日期字段的convert中也有逗号
                            {
                                dtError.Columns[i].ColumnName = HeaderText.Split(';')[i];
                            }
                        }
                        else
                        {
                            // Result columns here come from cols, so their count and order match
                            // HeaderText and each one is renamed by position.
                            for (int i = 0; i < dtError.Columns.Count; i++)
                            {
                                dtError.Columns[i].ColumnName = HeaderText.Split(';')[i];
                            }
                        }


                        // false selects gb2312 output encoding in ExportErrorDataTable.
                        ExportErrorDataTable(dtError, false);
                    }
                    else
                    {
                        ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert('对不起，此表单未定义！')</script>");
                    }
                }
                else if (isChild == "1")
                {
                    tableExplain tableInstance = new tableExplain(conn);

                    try
                    {
                        // tableName and dynCndnValue are required request parameters; a missing
                        // one throws and is reported by the catch of this block.
                        requestTablesResult ret = tableInstance.GetDynColumns(iFormID, Request.Params["tableName"].ToString(), Request.Params["dynCndnValue"].ToString(), HttpContext.Current.User.Identity.Name);
                        StringBuilder sqlcmd = new StringBuilder();
                        // One batch with two statements: the first returns visible configured
                        // columns with their titles in iSerial order, the second returns the
                        // dynamic column index. Single quotes in the embedded values are doubled.
                        sqlcmd.Append("select sFieldName,sTitle from bscChildTablesDColumns where iMainRecNo=(select top 1 iRecNo from bscChildTables where iFormID='" + iFormID.Replace("'", "''") + "' and sTableName='" + Request.Params["tableName"].ToString().Replace("'", "''") + "') and isnull(iHidden,0)<>1 order by iSerial asc ");
                        sqlcmd.Append("select iColumnIndex from bscChildDynColumn where iMainRecNo=(select top 1 iRecNo from bscChildTables where iFormID='" + iFormID.Replace("'", "''") + "' and sTableName='" + Request.Params["tableName"].ToString().Replace("'", "''") + "') ");
                        try
                        {
                            sqlHelper db = new sqlHelper(conn);

                            // The DataSet holds one table per statement, in batch order: index 0
                            // for the column settings and index 1 for the dynamic index.
                            DataSet dtds = db.getTablesData(sqlcmd.ToString());
                            DataTable SoftSetTable = dtds.Tables[0];
                            DataTable dyntab = dtds.Tables[1];
                            DataTable datatab = new DataTable();
                            // GetData builds its result from the current request; the JSON it
                            // returns is turned into a DataTable with Json.NET.
                            String returnStr = tableInstance.GetData(HttpContext.Current);
                            DataTable dtError = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(returnStr);
                            // An empty deserialized table sends no file, and no alert is shown.
                            if (dtError.Columns.Count > 0)
                            {
                                if (ret.tables.Count > 0)
                                {
                                    // The first column of this table holds the dynamic column
                                    // names that are matched below.
                                    datatab = ret.tables[0];
                                }
                                else
                                {
                                    datatab = null;
                                }
                                if (ret.success)
                                {
                                    int orignalIndex = 1000;
                                    if (dyntab.Rows.Count > 0 && dyntab.Rows[0]["iColumnIndex"].ToString() != "")
                                    {
                                        orignalIndex = Convert.ToInt32(dyntab.Rows[0]["iColumnIndex"].ToString());
                                    }
                                    // Each column is given its configured title, kept under its
                                    // own name if it matches a dynamic column name
                                    // (case-insensitive), or removed. After RemoveAt, j-- looks at
                                    // the same index again, because later columns have shifted
                                    // left.
                                    for (int j = 0; j < dtError.Columns.Count; j++)
                                    {
                                        bool iscontain = false;
                                        for (int i = 0; i < SoftSetTable.Rows.Count; i++)
                                        {
                                            if (SoftSetTable.Rows[i]["sFieldName"].ToString().ToLower() == dtError.Columns[j].ColumnName.ToLower())
                                            {
                                                iscontain = true;
                                                dtError.Columns[j].ColumnName = SoftSetTable.Rows[i]["sTitle"].ToString();
                                                break;
                                            }
                                        }
                                        if (!iscontain)
                                        {
                                            for (int k = 0; k < datatab.Rows.Count; k++)
                                            {
                                                if (datatab.Rows[k][0].ToString().ToLower() == dtError.Columns[j].ColumnName.ToLower())
                                                {
                                                    iscontain = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (!iscontain)
                                        {
                                            dtError.Columns.RemoveAt(j);
                                            j--;
                                        }
                                    }
                                }
                                else
                                {
                                    // Without dynamic-column data, only columns listed in
                                    // bscChildTablesDColumns survive, and each is given its
                                    // sTitle.
                                    for (int j = 0; j < dtError.Columns.Count; j++)
                                    {
                                        bool iscontain = false;
                                        for (int i = 0; i < SoftSetTable.Rows.Count; i++)
                                        {
                                            if (SoftSetTable.Rows[i]["sFieldName"].ToString().ToLower() == dtError.Columns[j].ColumnName.ToLower())
                                            {
                                                iscontain = true;
                                                dtError.Columns[j].ColumnName = SoftSetTable.Rows[i]["sTitle"].ToString();
                                                break;
                                            }
                                        }
                                        if (!iscontain)
                                        {
                                            dtError.Columns.RemoveAt(j);
                                            j--;
                                        }
                                    }
                                }
                                // UTF-8 output is used when dynamic columns exist, and gb2312 when
                                // they don't.
                                if (datatab != null && datatab.Rows.Count > 0)
                                {
                                    ExportErrorDataTable(dtError, true);
                                }
                                else
                                {
                                    ExportErrorDataTable(dtError, false);
                                }

                            }
                        }
                        catch (Exception ex)
                        {

                            string emsg = ex.Message;
                            // Line breaks are flattened so the message fits inside the one-line
                            // script string passed to alert.
                            emsg = emsg.Replace("\r\n", " ").Replace("\n", " ");
                            ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"" + emsg + "\")</script>");
                        }
                    }
                    catch (Exception ex)
                    {
                        string emsg = ex.Message;
                        emsg = emsg.Replace("\r\n", " ").Replace("\n", " ");
                        ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"" + emsg + "\")</script>");
                    }
                }
                
            }
            catch (Exception ex)
            {
                string emsg = ex.Message;
                emsg = emsg.Replace("\r\n", " ").Replace("\n", " ");
                ClientScript.RegisterStartupScript(this.GetType(), "", "<script>alert(\"" + emsg + "\")</script>");
            }
        }
    }

    /// <summary>
    /// Strips script and style blocks with their contents, then tags, line breaks and tabs. It
    /// turns &amp;nbsp; into a space, ASCII apostrophes into a typographic quote, and every run of
    /// spaces into exactly two spaces. Example: "&lt;p&gt;a&amp;nbsp;b&lt;/p&gt;" becomes "a b"
    /// after the entity and tag steps, then "a  b".
    /// </summary>
    public static string StripHTML(string strHtml)
    {
        string regEx_script = "(?is)<script[^>]*>.*?</script>"; //定义script的正则表达式(用singleline,即可匹配所有字符，包括换行符)
        strHtml = System.Text.RegularExpressions.Regex.Replace(strHtml, regEx_script, "");

        string regEx_style = "(?is)<style[^>]*>.*?</style>"; //定义style的正则表达式(用singleline,即可匹配所有字符，包括换行符)
        strHtml = System.Text.RegularExpressions.Regex.Replace(strHtml, regEx_style, "");

        string regEx_nbsp = "(?i)&nbsp;"; //定义空白符的正则表达式
        strHtml = System.Text.RegularExpressions.Regex.Replace(strHtml, regEx_nbsp, " ");

        // A pattern that can match empty text still works with Replace, because empty matches are
        // replaced by nothing.
        string pattern_rn = @"[\r\n]*"; //定义换行的正则表达式
        strHtml = Regex.Replace(strHtml, pattern_rn, "", RegexOptions.IgnoreCase);

        string regEx_tag = "<[^<>]*>"; //定义HTML标签的正则表达式
        strHtml = System.Text.RegularExpressions.Regex.Replace(strHtml, regEx_tag, "");

        string pattern_n = @"\n*"; //定义n的正则表达式
        strHtml = Regex.Replace(strHtml, pattern_n, "", RegexOptions.IgnoreCase);

        string pattern_t = "\t*"; //定义t的正则表达式
        strHtml = Regex.Replace(strHtml, pattern_t, "", RegexOptions.IgnoreCase);

        string pattern_psq = @"'"; //定义'的正则表达式
        strHtml = Regex.Replace(strHtml, pattern_psq, "’", RegexOptions.IgnoreCase);

        // Even a single space matches " +", so all spacing ends up as two spaces.
        string pattern_k = @" +"; //定义多个空格的正则表达式
        strHtml = Regex.Replace(strHtml, pattern_k, "  ", RegexOptions.IgnoreCase);

        // A second, lazy tag pass runs; any leftover angle brackets and literal &nbsp; are then
        // removed one by one.
        Regex regEx = new Regex("<.+?>", RegexOptions.IgnoreCase);
        string strOutput = regEx.Replace(strHtml, "");
        strOutput = strOutput.Replace("<", "");
        strOutput = strOutput.Replace(">", "");
        strOutput = strOutput.Replace("&nbsp;", "");

        return strOutput;
    }

    /// <summary>
    /// Writes the document head, the table and the closing tags straight into the response as an
    /// .xls attachment, then flushes and ends the response, so nothing else of the page is
    /// rendered.
    /// </summary>
    private void ExportErrorDataTable(DataTable dtError,bool hasDyn)
    {
        // The name is a 16-digit timestamp down to hundredths of a second plus ".xls", so two
        // requests in the same hundredth get the same name.
        string fileName = DateTime.Now.ToString("yyyyMMddHHmmssff") + ".xls";
        HttpContext curContext = HttpContext.Current;
        // 设置编码和附件格式 
        curContext.Response.ContentType = "application/vnd.ms-excel";
        // gb2312 with a matching charset is used for plain exports; UTF-8 is used when dynamic
        // columns are present.
        if (!hasDyn)
        {
            curContext.Response.ContentEncoding = Encoding.GetEncoding("gb2312");
            curContext.Response.Charset = "gb2312";
        }
        else
        {
            curContext.Response.ContentEncoding = Encoding.UTF8;
        }
        // UrlEncode keeps the header value plain ASCII; the timestamp name has only digits and a
        // dot, so it passes through unchanged.
        curContext.Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8));
        curContext.Response.Write(AddExcelHead());
        curContext.Response.Write(ExportTable(dtError));
        curContext.Response.Write(AddExcelbottom());
        curContext.Response.Flush();
        curContext.Response.End();
    }
    /// <summary> 
    /// 将数据表转换为html表格字符串
    /// </summary> 
    /// <param name="tb">要导出的数据表</param> 
    public static string ExportTable(DataTable tb)
    {
        // The markup is built by string concatenation, one cell at a time, with a header row taken
        // from the column names.
        string allstr = "";
        allstr += "<table cellspacing=\"0\" cellpadding=\"5\" rules=\"all\" border=\"0\">";
        allstr += "<tr style=\"font-weight: bold; white-space: nowrap;\">";
        foreach (DataColumn dc in tb.Columns)
        {
            allstr += "<td>" + HttpUtility.HtmlEncode(dc.ColumnName) + "</td>";
        }

        allstr += "</tr>";
        foreach (DataRow dr in tb.Rows)
        {
            allstr += "<tr>";
            foreach (DataColumn dc in tb.Columns)
            {
                // String columns get the text number format, so Excel keeps leading zeros and long
                // digit strings as typed. Every value is HTML-encoded so markup in the data shows
                // as text.
                if (dc.DataType == typeof(string))
                {
                    allstr += "<td style=\"vnd.ms-excel.numberformat:@\">" + HttpUtility.HtmlEncode(dr[dc].ToString()) + "</td>";
                }
                else
                {
                    allstr += "<td>" + HttpUtility.HtmlEncode(dr[dc].ToString()) + "</td>";
                }
            }

            allstr += "</tr>";
        }
        allstr += "</table>";
        return allstr;
    }
    #region 添加Excel头
    /// <summary>
    /// Opens html, head and body, and adds a conditional-comment XML block with worksheet settings
    /// that Excel reads when it opens HTML; AddExcelbottom must be written afterwards to close body
    /// and html.
    /// </summary>
    public static string AddExcelHead()
    {
        StringBuilder strExcelHead = new StringBuilder();
        strExcelHead.Append("<html xmlns:x=\"urn:schemas-microsoft-com:office:excel\">");
        strExcelHead.Append(" <head>");
        strExcelHead.Append(" <!--[if gte mso 9]><xml>");
        strExcelHead.Append("<x:ExcelWorkbook>");
        strExcelHead.Append("<x:ExcelWorksheets>");
        strExcelHead.Append("<x:ExcelWorksheet>");
        strExcelHead.Append("<x:Name></x:Name>");
        strExcelHead.Append("<x:WorksheetOptions>");
        strExcelHead.Append("<x:Print>");
        strExcelHead.Append("<x:ValidPrinterInfo />");
        strExcelHead.Append(" </x:Print>");
        strExcelHead.Append("</x:WorksheetOptions>");
        strExcelHead.Append("</x:ExcelWorksheet>");
        strExcelHead.Append("</x:ExcelWorksheets>");
        strExcelHead.Append("</x:ExcelWorkbook>");
        strExcelHead.Append("</xml>");
        strExcelHead.Append("<![endif]-->");
        strExcelHead.Append(" </head>");
        strExcelHead.Append("<body>");
        return strExcelHead.ToString();
    }
    #endregion
    #region 添加Excel底
    /// <summary>
    /// Closes the body and html elements that AddExcelHead opened.
    /// </summary>
    public static string AddExcelbottom()
    {
        StringBuilder strExcelbottom = new StringBuilder();
        strExcelbottom.Append("</body>");
        strExcelbottom.Append("</html>");
        return strExcelbottom.ToString();
    }
    #endregion
}
