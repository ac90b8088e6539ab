using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Each test opens the page as a browser does, on the data of tests/data.sql
public class ExportTests
{
    static string Get(string query, out string contentType)
    {
        WebClient client = new WebClient();
        // The site must already be running and loaded with the test data. Nothing in this class
        // starts it.
        byte[] body = client.DownloadData("http://127.0.0.1:8080/excel/excelexport.aspx?" + query);
        contentType = client.ResponseHeaders["Content-Type"];
        // The page is decoded by the charset it declares. The tests expect gb2312 for most pages
        // and utf-8 for a child table with dynamic columns.
        return Encoding.GetEncoding(contentType.Contains("gb2312") ? "gb2312" : "utf-8").GetString(body);
    }

    // the cells of the downloaded table, row by row, as the HTML writes them (Excel reads the entities)
    static string[][] Table(string query, string charset)
    {
        string contentType;
        string body = Get(query, out contentType);
        Assert.StartsWith("application/vnd.ms-excel", contentType);
        Assert.Equal(charset, contentType.Contains("gb2312") ? "gb2312" : "utf-8");
        // Only the first table is read, so anything after it, such as a script, is ignored. A page
        // without "</table>" makes Substring throw.
        string table = body.Substring(0, body.IndexOf("</table>"));
        return Regex.Matches(table, "<tr.*?</tr>").Cast<Match>()
            .Select(r => Regex.Matches(r.Value, "<td[^>]*>(.*?)</td>").Cast<Match>().Select(c => c.Groups[1].Value).ToArray()).ToArray();
    }

    static string Alert(string query)
    {
        string contentType;
        // This gives an empty string when the page has no alert, because a failed match has an
        // empty group value.
        return Regex.Match(Get(query, out contentType), @"<script>alert\((.*?)\)</script>").Groups[1].Value;
    }

    [Fact]
    public void PlainQueryExportsFilteredRowsUnderTheirHeaders()
    {
        // SQL: header computed, empty header named, date cut, image and hidden fields left out
        Assert.Equal(new[] {
            new[] { "编号", "名称", "日期", "无名" },
            new[] { "A01", "螺丝", "2024-03-05", "1.5" },
            new[] { "A02", "Bolt&#39;s", "2024-04-06", "2" } },
            Table("formid=1&filterstr=" + WebUtility.UrlEncode("sCode<>'A03'"), "gb2312"));
    }

    [Fact]
    public void QueryTemplateFillsFieldsAndCondition()
    {
        Assert.Equal(new[] {
            new[] { "编号", "时间" },
            new[] { "A02", "2024-04-06 08:00:00" } },
            Table("formid=2&filterstr=" + WebUtility.UrlEncode("sCode='A02'"), "gb2312"));
    }

    [Fact]
    public void StoredProcedureTakesParametersFromFilterThenDefaults()
    {
        // sCode=A02 from the filter, iUser=2 from sStoreParms; the hidden field is kept, a date field counts once
        Assert.Equal(new[] {
            new[] { "编号", "名称", "日期", "用户" },
            new[] { "A02", "Bolt&#39;s", "2024-04-06 08:00:00", "2" } },
            Table("formid=3&filterstr=sCode%3DA02", "gb2312"));
        // a procedure without parameters needs no filter
        Assert.Equal(new[] { new[] { "编号" }, new[] { "A01" }, new[] { "A02" }, new[] { "A03" } },
            Table("formid=6&filterstr=", "gb2312"));
    }

    [Fact]
    public void StoredProcedureWithoutAParameterValueAlerts()
    {
        Assert.Equal("'查询的参数不存在！'", Alert("formid=4&filterstr="));
    }

    [Fact]
    public void ErrorsShowAnAlertAndNoFormidAnEmptyPage()
    {
        Assert.Equal("'对不起，此表单未定义！'", Alert("formid=99&filterstr="));
        Assert.Equal("'对不起，此表单未定义！'", Alert("formid=1'&filterstr=")); // the quote is doubled, not run
        // The database's own error text is passed through into the alert.
        Assert.Contains("no such table: tMissing", Alert("formid=5&filterstr=1%3D1"));
        string contentType;
        // Without a formid, the page carries neither a table nor an alert.
        string page = Get("", out contentType);
        Assert.DoesNotContain("<table", page);
        Assert.DoesNotContain("alert(", page);
    }

    [Fact]
    public void ChildTableKeepsConfiguredAndDynamicColumns()
    {
        // sNote is hidden, sCode is not configured, L is not a dynamic column of group small
        Assert.Equal(new[] {
            new[] { "物料", "单价", "S", "M" },
            new[] { "钢板", "9.5", "1", "2" } },
            Table("formid=1&isChild=1&tableName=tLines&dynCndnValue=small&filterstr=" + WebUtility.UrlEncode("sCode='A01'"), "utf-8"));
    }

    [Fact]
    public void ChildTableWithoutDynamicColumnsKeepsConfiguredOnes()
    {
        // <, > and & in titles and cells are written as text
        Assert.Equal(new[] { new[] { "备注&amp;说明" }, new[] { "x" }, new[] { "y&lt;10 &amp; &gt;5" } },
            Table("formid=1&isChild=1&tableName=tNotes&dynCndnValue=small", "gb2312"));
    }

    [Fact]
    public void StripHTMLLeavesPlainText()
    {
        // The ' inside the text becomes ’. The line break and the script, content and all, are
        // dropped.
        Assert.Equal("a  b’c", ExcelExport.StripHTML("<p style='x'>a&nbsp;<b>b</b>'c</p>\r\n<script>alert(1)</script>"));
    }
}
