-- @BillCode
-- SQL Server stand-in for the procedure h_p_Xt_GetMaxBillID: one row, HBillNo, the next interior
-- id of the bill type (1, 2, 3 ... per type).
insert or ignore into Xt_BillMaxID (HBillType, HMaxID) values (@BillCode, 0);
update Xt_BillMaxID set HMaxID = HMaxID + 1 where HBillType = @BillCode;
select HMaxID HBillNo from Xt_BillMaxID where HBillType = @BillCode;
