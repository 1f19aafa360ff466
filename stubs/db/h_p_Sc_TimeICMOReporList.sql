-- @HEquipFileNos
-- SQL Server stand-in for the procedure h_p_Sc_TimeICMOReporList. @HEquipFileNos is the list of
-- quoted device codes, such as 'A','B'. First result: running orders on those devices, with the
-- time from which their output is not yet reported. Second: orders with a fixed span not yet
-- reported to its end.
select eq.HEquipFileNo "设备编码", a.HInterID, a.HTimeReportDate "日期"
from Sc_ICMOBillStatus_Tmp a inner join Gy_EquipFileBillMain eq on a.HSourceID = eq.HSourceID
where a.HICMOStatus = '1' and a.HEndDate is null and instr(@HEquipFileNos, '''' || eq.HEquipFileNo || '''') > 0;
select eq.HEquipFileNo "设备编码", a.HInterID, a.HTimeReportDate "开始日期", a.HEndDate "结束日期"
from Sc_ICMOBillStatus_Tmp a inner join Gy_EquipFileBillMain eq on a.HSourceID = eq.HSourceID
where a.HEndDate is not null and a.HTimeReportDate < a.HEndDate and instr(@HEquipFileNos, '''' || eq.HEquipFileNo || '''') > 0;
