-- Tables that excel/excelexport.aspx reads (T-SQL; GO separates batches)
create table bscDataBill (iFormID int, sShowSql nvarchar(4000), sBillType nvarchar(50), iQuery int, iStore int, sStoreParms nvarchar(1000))
GO
create table bscDataQueryD (iFormID int, sFieldsName nvarchar(100), sFieldsdisplayName nvarchar(500), isChild int, iHide int, sExpression nvarchar(1000), sFieldsType nvarchar(50), iShowOrder int)
GO
create view View_Yww_bscDataQueryD as
select iFormID, sFieldsName, sFieldsdisplayName, isChild, iHide, sExpression, sFieldsType, iShowOrder from bscDataQueryD
GO
create table bscChildTables (iRecNo int, iFormID int, sTableName nvarchar(100), sShowSql nvarchar(4000))
GO
create table bscChildTablesDColumns (iMainRecNo int, sFieldName nvarchar(100), sTitle nvarchar(200), iHidden int, iSerial int)
GO
create table bscChildDynColumn (iMainRecNo int, iColumnIndex int, sShowSql nvarchar(4000))
GO
