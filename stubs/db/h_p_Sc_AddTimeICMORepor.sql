-- @HICMOInterID @HQty @HEndDate
-- SQL Server stand-in for the procedure h_p_Sc_AddTimeICMORepor: stores a timed production report
-- of the order and moves the order's not-yet-reported-from time to the report's end time.
insert into Sc_TimeICMOReport (HICMOInterID, HQty, HEndDate, HCreateTime) values (@HICMOInterID, @HQty, @HEndDate, datetime('now', 'localtime'));
update Sc_ICMOBillStatus_Tmp set HTimeReportDate = @HEndDate where HInterID = @HICMOInterID;
