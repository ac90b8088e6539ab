-- The tests' own data: a few orders, their lines and the forms that export them
create table tOrders (sCode nvarchar(20), sName nvarchar(50), dDate datetime, fQty float, iUser int, sPic nvarchar(100))
GO
insert into tOrders values (N'A01', N'螺丝', '2024-03-05 10:20:30', 1.5, 1, 'a.png')
insert into tOrders values (N'A02', N'Bolt''s', '2024-04-06 08:00:00', 2, 2, null)
insert into tOrders values (N'A03', N'垫片', '2024-05-07 09:30:00', 3, 3, null)
GO
create procedure pOrders @sCode nvarchar(20), @iUser int as
select sCode, sName, dDate, iUser from tOrders where sCode >= @sCode and iUser <= @iUser order by sCode
GO
create procedure pAll as
select sCode from tOrders order by sCode
GO
-- 1: plain query; 2: query template; 3, 4, 6: stored procedure (4 names a parameter that has no value, 6 has none); 5: failing query
insert into bscDataBill values (1, N'select * from tOrders', N'list', 0, 0, null)
insert into bscDataBill values (2, N'select {fields} from tOrders where {condition} order by sCode', N'list', 1, 0, null)
insert into bscDataBill values (3, N'pOrders ''{sCode}'', {iUser}', N'list', 1, 1, N'sCode=A01$iUser=2')
insert into bscDataBill values (4, N'pOrders ''{sCode}'', {iNone}', N'list', 1, 1, N'sCode=A01')
insert into bscDataBill values (5, N'select * from tMissing', N'list', 0, 0, null)
insert into bscDataBill values (6, N'pAll', N'list', 1, 1, null)
insert into bscDataQueryD values (1, N'sCode', N'编号', 0, 0, N'sCode', N'string', 1)
insert into bscDataQueryD values (1, N'sName', N'SQL:N''名称''', 0, 0, N'sName', N'string', 2)
insert into bscDataQueryD values (1, N'sPic', N'图片', 0, 0, N'sPic', N'imageUrl', 3)
insert into bscDataQueryD values (1, N'dDate', N'日期', 0, 0, N'dDate', N'date', 4)
insert into bscDataQueryD values (1, N'fQty', N'', 0, 0, N'fQty', N'float', 5)
insert into bscDataQueryD values (1, N'iUser', N'用户', 0, 1, N'iUser', N'int', 6)
insert into bscDataQueryD values (1, N'sLine', N'明细', 1, 0, N'sLine', N'string', 7)
insert into bscDataQueryD values (2, N'sCode', N'编号', 0, 0, N'sCode', N'string', 1)
insert into bscDataQueryD values (2, N'dDate', N'时间', 0, 0, N'dDate', N'datetime', 2)
insert into bscDataQueryD values (3, N'sCode', N'编号', 0, 0, N'sCode', N'string', 1)
insert into bscDataQueryD values (3, N'sName', N'名称', 0, 0, N'sName', N'string', 2)
insert into bscDataQueryD values (3, N'dDate', N'日期', 0, 0, N'dDate', N'date', 3)
insert into bscDataQueryD values (3, N'iUser', N'用户', 0, 1, N'iUser', N'int', 4)
insert into bscDataQueryD values (4, N'sCode', N'编号', 0, 0, N'sCode', N'string', 1)
insert into bscDataQueryD values (5, N'sCode', N'编号', 0, 0, N'sCode', N'string', 1)
insert into bscDataQueryD values (6, N'sCode', N'编号', 0, 0, N'sCode', N'string', 1)
GO
-- child tables of form 1: tLines with sizes as dynamic columns, tNotes without
create table tLines (sCode nvarchar(20), sItem nvarchar(50), fPrice float, sNote nvarchar(50), S int, M int, L int)
create table tSizes (sGroup nvarchar(20), sName nvarchar(20))
GO
insert into tLines values (N'A01', N'钢板', 9.5, N'x', 1, 2, 3)
insert into tLines values (N'A02', N'Nut', 0.25, N'y<10 & >5', 4, 5, 6)
insert into tSizes values (N'small', N'S')
insert into tSizes values (N'small', N'M')
insert into tSizes values (N'large', N'L')
insert into bscChildTables values (10, 1, N'tLines', N'select * from tLines')
insert into bscChildTables values (11, 1, N'tNotes', N'select sCode, sNote from tLines')
insert into bscChildTablesDColumns values (10, N'sItem', N'物料', 0, 1)
insert into bscChildTablesDColumns values (10, N'fPrice', N'单价', 0, 2)
insert into bscChildTablesDColumns values (10, N'sNote', N'备注', 1, 3)
insert into bscChildTablesDColumns values (11, N'sNote', N'备注&说明', 0, 1)
insert into bscChildDynColumn values (10, 3, N'select sName from tSizes where sGroup = ''{dynCndnValue}''')
GO
