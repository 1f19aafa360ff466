-- SQL Server stand-in: the ERP tables this program reads and writes, in SQLite, with a little
-- master data so that every screen can be tried. Run by stubs/SqlClient on a database file that
-- has no tables yet. Times are kept as text (yyyy-MM-dd HH:mm:ss).

create table Gy_Employee (HItemID integer primary key, HNumber varchar(50), HName varchar(50));
create table Gy_Material (HItemID integer primary key, HNumber varchar(50), HName varchar(100));
create table Gy_BarCodeBill (HItemID integer primary key, HBarCode varchar(100), HBatchNo varchar(50), HMaterID integer);
create table Gy_Source (HItemID integer primary key, HNumber varchar(50), HName varchar(50));
create table Gy_QCCheckItem (HItemID integer primary key, HNumber varchar(50), HName varchar(50));
create table Gy_InspectInstruMent (HItemID integer primary key, HNumber varchar(50), HName varchar(50));
create table Gy_QCCheckProjectMain (HInterID integer primary key, HMaterID integer, HProcID integer);
create table Gy_QCCheckProjectSub (HInterID integer, HEntryID integer, HQCCheckItemID integer, HInspectInstruMentID integer,
    HAnalysisMethod varchar(10), HTargetVal decimal(18,4), HUpLimit decimal(18,4), HDownLimit decimal(18,4));

-- Bill numbering (DBHelper.CreateBillCode) and interior ids (h_p_Xt_GetMaxBillID).
create table Gy_BillNumber (BillCode varchar(20), BillCodeMode integer, Profix varchar(20), Glida integer, CodeLen integer);
create table Gy_MaxNum (BillCode varchar(20), KjYear varchar(10), Period varchar(10), whcode varchar(10), NowNumber integer);
create table Xt_BillMaxID (HBillType varchar(20) primary key, HMaxID integer);

create table QC_StockCheckBillMain (HBillType varchar(10), HBillSubType varchar(10), HInterID integer, HBillNo varchar(50),
    HBillStatus integer, HDate varchar(30), HMaker varchar(50), HMakeDate varchar(30), HYear integer, HPeriod integer,
    HRemark varchar(200), HSourceID integer, HICMOInterID integer, HICMOBillNo varchar(50), HICMOQty decimal(18,4),
    HProcExchInterID integer, HProcExchEntryID integer, HProcExchBillNo varchar(50), HProcExchQty decimal(18,4),
    HMaterID integer, HFirstCheckEmp varchar(50), HLastResult integer, HMainSourceInterID integer, HMainSourceEntryID integer,
    HMainSourceBillNo varchar(50), HMainSourceBillType varchar(10), HICMOEntryID integer, HQCSchemeID integer,
    HShiftsID integer, HErrTreatment varchar(50), HProcID integer, HBatchNo varchar(50), HInSpectQty decimal(18,4),
    HRightQty decimal(18,4), HUnRightQty decimal(18,4), HUnKnowQty decimal(18,4));
create table QC_StockCheckBillSub (HInterID integer, HBillNo_bak varchar(50), HEntryID integer, HCloseMan varchar(50),
    HEntryCloseDate varchar(30), HCloseType integer, HRemark varchar(200), HSourceInterID integer, HSourceEntryID integer,
    HSourceBillNo varchar(50), HSourceBillType varchar(10), HRelationQty decimal(18,4), HRelationMoney decimal(18,4),
    HQCCheckItemID integer, HQCStd varchar(50), HUnit varchar(50), HQCNote varchar(200), HResult varchar(10),
    HMax varchar(50), HMin varchar(50), HAvg varchar(50), HSampleSchemeID integer, HSampleQty decimal(18,4),
    HSampleDamageQty decimal(18,4), HAcceptQty decimal(18,4), HRejectQty decimal(18,4), HSampleUnRightQty decimal(18,4),
    HStatus varchar(10), HUnitID integer, HInspectVal varchar(50), HTargetVal varchar(50), HUpLimit varchar(50),
    HDownLimit varchar(50), HUpOffSet varchar(50), HDownOffSet varchar(50), HKeyInspect integer, HAnalysisMethod varchar(10),
    HInspectInstruMentID integer, HInspectResult varchar(10));
create table QC_StockCheckBillSub_ValueGrid (HInterID integer, HEntryID integer, HSEQ integer, HInSpectResult integer,
    HInSpectValue decimal(18,4), HInSpectValueB decimal(18,4), HInSpectValueT decimal(18,4));

create table Sb_EquipMentCollectionTechParam_Temp (HItemID integer primary key autoincrement, HDate varchar(30),
    HSourceCode varchar(50), HTechParamID integer, HTechParamName varchar(50), HCount decimal(18,4),
    HCreateTime varchar(30), HResult varchar(200), HProcNumber varchar(50), HFlag integer);

-- Equipment files tie a monitored device number to a production source.
create table Gy_EquipFileBillMain (HInterID integer primary key, HEquipFileNo varchar(50), HSourceID integer);
-- Work orders on a source. HICMOStatus '1' is running. HTimeReportDate is the time from which the
-- order's output is not yet reported; HEndDate is set for an order with a fixed span.
create table Sc_ICMOBillStatus_Tmp (HInterID integer primary key, HSourceID integer, HMaterID integer,
    HICMOStatus varchar(10), HTimeReportDate varchar(30), HEndDate varchar(30));
-- Timed production reports (h_p_Sc_AddTimeICMORepor).
create table Sc_TimeICMOReport (HInterID integer primary key autoincrement, HICMOInterID integer, HQty decimal(18,4),
    HEndDate varchar(30), HCreateTime varchar(30));

insert into Gy_Employee values (1, '0001', '张三');
insert into Gy_Material values (1, 'LM-M6', '螺母M6');
insert into Gy_BarCodeBill values (1, 'LM20261201', 'B20261201', 1);
insert into Gy_Source values (1, '1030', '螺母全检'), (2, '1029', '螺母压装'), (3, '1007', '注塑机#07');
insert into Gy_QCCheckItem values (1, 'DKZJ', '底孔直径'), (2, 'LYJCSJ', '有无螺牙检测数据'), (3, 'LYJCJG', '有无螺牙检测结果');
insert into Gy_InspectInstruMent values (1, 'LMJC', '螺母检测');
insert into Gy_QCCheckProjectMain values (1, 1, 1);
insert into Gy_QCCheckProjectSub values (1, 1, 1, 1, '2', 6.0, 0.2, -0.2), (1, 2, 2, 1, '1', 0, 0, 0), (1, 3, 3, 1, '1', 0, 0, 0);
insert into Gy_BillNumber values ('7519', 0, 'QC', 2, 4);
insert into Gy_EquipFileBillMain values (1, 'CMR-QC-SE-001', 1), (2, 'CMR-ZZ-SE-001', 2), (3, 'CMR-ZS-SE-ZSJ07', 3);
insert into Sc_ICMOBillStatus_Tmp values (1, 3, 1, '1', datetime('now', 'localtime', '-1 hours'), null);
