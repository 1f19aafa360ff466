/*
 * Drives the main screen through its private handlers and public methods, and checks what it shows
 * in its controls and message boxes and what it writes to the database. Each test opens a fresh
 * form, types into controls found by name, and raises key, click and timer handlers. Background
 * work is awaited by polling until a message or row appears. Confirmed and Collecting build the
 * two starting states most tests share: a maker and barcode confirmed, or a device chosen with its
 * minute timer running. Csv and CsvRow write the nut-inspection files that the reading and saving
 * tests feed to the screen.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace EquipmentCollectionForm.Tests
{
    /// <summary>The main screen, EquipmentCollectionForm, started with no argument.</summary>
    public class MainScreenTests : ScreenTest
    {
        public MainScreenTests(MonitorFixture monitor) : base(monitor)
        {
        }

        /// <summary>A gb2312 nut-inspection CSV: two diameters, two test data, two results, date, time.</summary>
        private static string Csv(params string[] rows)
        {
            // A GUID file name keeps each call's file apart from every other in the shared temp
            // folder.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            // The header row is put before the given rows, and the whole file is written in
            // gb2312, as the summary says.
            File.WriteAllLines(file, new[] { "底孔直径1,底孔直径2,检测数据1,检测数据2,检测结果1,检测结果2,日期,时间" }.Concat(rows), Encoding.GetEncoding("gb2312"));
            return file;
        }

        private static string CsvRow(DateTime time, string readings)
        {
            // The date and time are appended as the last two fields. For example, readings
            // "6.01,6.02,11,12,21,22" become those six fields followed by yyyy-MM-dd and HH:mm:ss,
            // which gives eight fields to match the header.
            return readings + "," + time.ToString("yyyy-MM-dd") + "," + time.ToString("HH:mm:ss");
        }

        /// <summary>Maker 0001 and barcode LM20261201 of the seed, typed and confirmed with Enter.</summary>
        private EquipmentCollectionForm Confirmed()
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            Ctl(form, "txtHMaker").Text = "0001";
            // The maker box reacts to KeyDown with Enter, while the barcode box below reacts to
            // KeyUp, so each is raised with the event it handles.
            Raise(form, "txtHMaker_KeyDown", new KeyEventArgs(Keys.Return));
            Ctl(form, "txtHBathNo").Text = "LM20261201";
            // The barcode is confirmed only after the maker, because without a maker the screen
            // refuses it, as the batch test shows.
            Raise(form, "txtHBathNo_KeyUp", new KeyEventArgs(Keys.Return));
            return form;
        }

        [Fact]
        public void MakerLookupFillsNameNumberAndIdAndRefusesAnUnknownCode()
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            // SelectHMaker accepts the seed maker's name here and a code below, and the three
            // boxes then hold the name, the number 0001 and the id 1.
            form.SelectHMaker("张三");
            Assert.Equal(new[] { "张三", "0001", "1" }, new[] { "txtHMaker", "txtHMakerNumber", "labHMakerID" }.Select(n => Ctl(form, n).Text));

            // The unknown code 9999 gives exactly one message, shown by Single, and leaves the
            // maker number empty.
            EquipmentCollectionForm other = Open<EquipmentCollectionForm>();
            other.SelectHMaker("9999");
            Assert.Contains("查无数据", Messages.Single());
            Assert.Equal("", Ctl(other, "txtHMakerNumber").Text);
        }

        [Fact]
        public void BatchConfirmFillsBatchAndMaterialAndIsRefusedWithoutMakerOrForUnknownBarcode()
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            Ctl(form, "txtHBathNo").Text = "LM20261201";
            // Without a maker, the barcode is refused before any lookup, so the material box stays
            // empty.
            Raise(form, "txtHBathNo_KeyUp", new KeyEventArgs(Keys.Return));
            Assert.Equal("请输入制单人信息!", Messages.Single());
            Assert.Equal("", Ctl(form, "txtHMaterNumber").Text);

            form = Confirmed();
            // A confirmed barcode LM20261201 is replaced in its box by its batch B20261201, and
            // the box becomes read-only until Reset.
            Assert.Equal(new[] { "B20261201", "LM-M6", "1" }, new[] { "txtHBathNo", "txtHMaterNumber", "HMaterID" }.Select(n => Ctl(form, n).Text));
            Assert.True(((TextBox)Ctl(form, "txtHBathNo")).ReadOnly);

            form = Open<EquipmentCollectionForm>();
            form.SelectHMaker("0001");
            Ctl(form, "txtHBathNo").Text = "NO-SUCH-CODE";
            Raise(form, "txtHBathNo_KeyUp", new KeyEventArgs(Keys.Return));
            // Last is used because Messages still holds the refusal from the first form.
            Assert.Equal("条码查无数据!", Messages.Last());
            Assert.Equal("", Ctl(form, "txtHMaterNumber").Text);
        }

        [Fact]
        public void BeginAndEndStampTheWindowInOrderAndResetClearsIt()
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            ((Button)Ctl(form, "btnEnd")).PerformClick();
            ((Button)Ctl(form, "btnBegin")).PerformClick();
            // End before Begin is refused first, then Begin before a confirmed batch; neither
            // click stamps a time.
            Assert.Equal(new[] { "请点击开始按钮进行开始确认!", "请输入批次号进行确认!" }, Messages);
            Assert.Equal("", Ctl(form, "txtBegin").Text + Ctl(form, "txtEnd").Text);

            form = Confirmed();
            ((Button)Ctl(form, "btnBegin")).PerformClick();
            ((Button)Ctl(form, "btnEnd")).PerformClick();
            DateTime begin = DateTime.Parse(Ctl(form, "txtBegin").Text);
            // End is stamped no earlier than Begin, and the five seconds allow for the time
            // between the two clicks.
            Assert.InRange(DateTime.Parse(Ctl(form, "txtEnd").Text), begin, begin.AddSeconds(5));

            ((Button)Ctl(form, "btnRest")).PerformClick();
            // Reset empties the batch, material and window boxes, sets the material id back to 0,
            // unlocks the barcode box and enables both buttons again.
            Assert.Equal(new[] { "", "", "", "", "0" }, new[] { "txtHBathNo", "txtHMaterNumber", "txtBegin", "txtEnd", "HMaterID" }.Select(n => Ctl(form, n).Text));
            Assert.False(((TextBox)Ctl(form, "txtHBathNo")).ReadOnly);
            Assert.True(Ctl(form, "btnBegin").Enabled && Ctl(form, "btnEnd").Enabled);
        }

        [Fact]
        public void BillIdsCountUpAndBillCodesFollowTheNumberingModeMovingOnlyWhenAdded()
        {
            // The expected codes below show A0 giving SN with a five-digit serial, and A1 giving
            // YM with the year and month and a three-digit serial.
            Run("insert into Gy_BillNumber values ('A0', 0, 'SN', 0, 5), ('A1', 0, 'YM', 1, 3)");
            DBHelper db = new DBHelper();
            string sReturn = "";
            // Each call moves the id for the same bill type, so two calls give 1 and then 2.
            Assert.Equal(new long[] { 1, 2 }, new[] { db.CreateBillID_Prod("7519", ref sReturn), db.CreateBillID_Prod("7519", ref sReturn) });

            string day = "QC" + DateTime.Today.ToString("yyyyMMdd");
            // The third argument decides whether the number is taken. The first false call only
            // shows 0001, the true call takes 0001, and the next false call then shows 0002.
            Assert.Equal(new[] { day + "0001", day + "0001", day + "0002" },
                new[] { db.CreateBillCode("7519", ref sReturn, false), db.CreateBillCode("7519", ref sReturn, true), db.CreateBillCode("7519", ref sReturn, false) });
            // For A0, the true call takes SN00001, and the false call after it shows SN00002
            // without taking it.
            Assert.Equal(new[] { "SN00001", "SN00002" }, new[] { db.CreateBillCode("A0", ref sReturn, true), db.CreateBillCode("A0", ref sReturn, false) });
            Assert.Equal("YM" + DateTime.Today.ToString("yyMM") + "001", db.CreateBillCode("A1", ref sReturn, false));

            // Two makers drawing numbers at the same time never get the same one.
            string[][] drawn = new[] { "A0", "A0" }.AsParallel().Select(code =>
            {
                // Each parallel branch has its own DBHelper, so the two take numbers side by side
                // and not one after the other.
                DBHelper maker = new DBHelper();
                string sErr = "";
                return Enumerable.Range(0, 20).Select(i => maker.CreateBillCode(code, ref sErr, true)).ToArray();
            }).ToArray();
            // Two branches of 20 takes each give 40 codes. All 40 being distinct shows that no
            // code was handed out twice.
            Assert.Equal(40, drawn.SelectMany(codes => codes).Distinct().Count());
        }

        [Fact]
        public void CsvReadingGivesTwoReadingsPerRowInsideTheWindow()
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            // The window covers the ten minutes before Minute. The first row lies one minute
            // inside it and the second one minute before it, so only the first row is read.
            DateTime begin = Minute.AddMinutes(-10);
            Ctl(form, "txtBegin").Text = Text(begin);
            Ctl(form, "txtEnd").Text = Text(begin.AddMinutes(10));
            string file = Csv(CsvRow(begin.AddMinutes(1), "6.01,6.02,11,12,21,22"), CsvRow(begin.AddMinutes(-1), "7.01,7.02,31,32,41,42"));

            json result = form.Xt_CSVReadText(new[] { file }, 1);

            Assert.Equal("1", result.code);
            // Each CSV row becomes two result rows, one per side. For example,
            // "6.01,6.02,11,12,21,22" gives 6.01,11,21 and 6.02,12,22.
            Assert.Equal(new[] { "6.01,11,21", "6.02,12,22" }, result.dataTable.Select().Select(r => r[0] + "," + r[1] + "," + r[2]));
            // Both result rows keep their source row's date and time as HDate.
            Assert.All(result.dataTable.Select(), r => Assert.Equal(Text(begin.AddMinutes(1)), r["HDate"]));
        }

        [Fact]
        public void FullNutInspectionSaveWritesTheQcBillFromTheCountsAndTheReadings()
        {
            EquipmentCollectionForm form = Confirmed();
            DateTime begin = Minute.AddMinutes(-10);
            Ctl(form, "txtBegin").Text = Text(begin);
            Ctl(form, "txtEnd").Text = Text(begin.AddMinutes(10));
            // Diameters against 6.0 +0.2/-0.2; thread data and results are pass (1) or fail (0) flags.
            string file = Csv(CsvRow(begin.AddMinutes(1), "6.05,6.10,1,1,1,1"), CsvRow(begin.AddMinutes(2), "6.30,5.95,1,0,1,1"));
            json read = form.Xt_CSVReadText(new[] { file }, 1);
            // The readings are set into the form's private dt field, so that the save works on
            // exactly these rows.
            typeof(EquipmentCollectionForm).GetField("dt", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, read.dataTable);

            // The save reports its outcome in a message later, so the test waits for a message
            // before reading any rows.
            string token = Wait(form.FindAccessToken(Url)).data.token;
            form.SaveFullInspectionOfNuts(token, Url);
            Until(() => Messages.Count > 0);

            Assert.Equal("保存成功!", Messages.Single());
            DataRow main = Rows("select * from QC_StockCheckBillMain").Single();
            // Ten minutes of samples: 469 gives 4, 470 gives 1 and 606 gives 2 a minute.
            Assert.Equal(new[] { 70m, 40m, 10m, 20m }, new[] { "HInSpectQty", "HRightQty", "HUnRightQty", "HUnKnowQty" }.Select(c => Convert.ToDecimal(main[c])));
            // The bill number is today's first QC code, taken by this save.
            Assert.Equal("QC" + DateTime.Today.ToString("yyyyMMdd") + "0001", main["HBillNo"]);
            // HLastResult is 0 because entries 1 and 2 fail.
            Assert.Equal(new object[] { 1L, 1L, "B20261201", "张三", 0L }, new[] { "HInterID", "HMaterID", "HBatchNo", "HMaker", "HLastResult" }.Select(c => main[c]));
            // An entry fails when any of its four readings fails. Entry 1 fails on the 6.30
            // diameter, entry 2 fails on a thread-data flag of 0, and entry 3 passes.
            Assert.Equal(new[] { "1:0", "2:0", "3:1" }, Rows("select HEntryID, HResult from QC_StockCheckBillSub order by HEntryID").Select(r => r[0] + ":" + r[1]));
            // Entry i + 1 is the scheme's check item, HSEQ k + 1 the reading: 6.30 is over 6.2 and the
            // second reading's thread data is 0.
            Assert.Equal(new[] { "1:1:1", "1:2:1", "1:3:0", "1:4:1", "2:1:1", "2:2:1", "2:3:1", "2:4:0", "3:1:1", "3:2:1", "3:3:1", "3:4:1" },
                Rows("select HEntryID, HSEQ, HInSpectResult from QC_StockCheckBillSub_ValueGrid order by HEntryID, HSEQ").Select(r => r[0] + ":" + r[1] + ":" + r[2]));
        }

        [Fact]
        public void FullNutInspectionSaveIsRefusedWithoutQcSchemeAndRolledBackOnABadReading()
        {
            EquipmentCollectionForm form = Confirmed();
            // A material code with no QC scheme makes the save stop before it writes anything.
            Ctl(form, "txtHMaterNumber").Text = "NO-SCHEME";
            Ctl(form, "txtBegin").Text = Text(Minute.AddMinutes(-2));
            Ctl(form, "txtEnd").Text = Text(Minute);

            form.SaveFullInspectionOfNuts(Wait(form.FindAccessToken(Url)).data.token, Url);
            Until(() => Messages.Count > 0);

            Assert.Equal("当前物料没有对应的检验方案!", Messages.Single());
            // Save stays enabled after the refusal, so the user can press it again.
            Assert.True(Ctl(form, "btnSave").Enabled);
            Assert.Empty(Rows("select * from QC_StockCheckBillMain"));

            // A thread-data flag of 1.5 fails the save after its first rows are written.
            form = Confirmed();
            Ctl(form, "txtBegin").Text = Text(Minute.AddMinutes(-2));
            Ctl(form, "txtEnd").Text = Text(Minute);
            json read = form.Xt_CSVReadText(new[] { Csv(CsvRow(Minute.AddMinutes(-1), "6.05,6.10,1.5,1,1,1")) }, 1);
            typeof(EquipmentCollectionForm).GetField("dt", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, read.dataTable);
            form.SaveFullInspectionOfNuts(Wait(form.FindAccessToken(Url)).data.token, Url);
            // The wait is for a second message, because the refusal from the first part is still
            // in Messages.
            Until(() => Messages.Count > 1);

            Assert.StartsWith("保存失败!", Messages.Last());
            // Nothing of it stays, and the database is free for the next writer.
            Run("insert into Gy_Employee values (2, '0002', '李四')");
            // An empty value grid shows that the rows written before the failure were rolled back.
            Assert.Empty(Rows("select * from QC_StockCheckBillSub_ValueGrid"));
        }

        /// <summary>Chooses a device entry, confirms the collection, and dates its begin minutes back.</summary>
        private EquipmentCollectionForm Collecting(int device, int minutesBack)
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            ((ComboBox)Ctl(form, "cmbEquipFile")).SelectedIndex = device;
            Until(() => Messages.Count > 0);
            Assert.Equal("是否确认开始采集?", Messages.Single());
            Assert.True(((System.Windows.Forms.Timer)Field(form, "timer")).Enabled);
            // Begin is dated back so that the first tick has that many whole minutes to collect.
            Ctl(form, "txtBegin").Text = Text(Minute.AddMinutes(-minutesBack));
            return form;
        }

        [Fact]
        public void NutPressFitTickWritesOkNgCycleAndCountRows()
        {
            // Entry 1 is the press-fit device CMR-ZZ-SE-001, whose rows are read below, with Begin
            // set four minutes back.
            EquipmentCollectionForm form = Collecting(1, 4);
            DateTime begin = DateTime.Parse(Ctl(form, "txtBegin").Text);

            Raise(form, "timer_Tick");
            // The rows are read only after ListData gets its first item.
            Until(() => ((ListBox)Ctl(form, "ListData")).Items.Count > 0);

            int minutes = Collected("CMR-ZZ-SE-001", "生产周期").Length;
            // The range of 4 or 5 allows for a minute boundary passed while the test runs.
            Assert.InRange(minutes, 4, 5);
            DataRow[] flags = Collected("CMR-ZZ-SE-001", "螺母是否凸出");
            Assert.Equal(minutes, flags.Length);
            Assert.Contains(flags, r => (string)r["HResult"] == "OK");
            Assert.Contains(flags, r => (string)r["HResult"] == "NG");
            // Counts are summed into one row each. Three good and one NG a minute over 5 minutes
            // give 15 and 5.
            Assert.Equal(new[] { 3m * minutes }, Collected("CMR-ZZ-SE-001", "良品数").Select(r => Convert.ToDecimal(r["HCount"])));
            Assert.Equal(new[] { 1m * minutes }, Collected("CMR-ZZ-SE-001", "NG数量").Select(r => Convert.ToDecimal(r["HCount"])));
            // The first cycle row is stamped at Begin.
            Assert.Equal(Text(begin), Collected("CMR-ZZ-SE-001", "生产周期")[0]["HCreateTime"]);
            // TimeDate moves to Begin plus the minutes collected, which is where the next tick
            // starts.
            Assert.Equal(begin.AddMinutes(minutes), DateTime.Parse(form.TimeDate));
            // The timer goes on for the next minute.
            Assert.True(((System.Windows.Forms.Timer)Field(form, "timer")).Enabled);
        }

        [Fact]
        public void InjectionMouldingTickWritesParameterOutputStatusDurationAndMaterialRows()
        {
            EquipmentCollectionForm form = Collecting(2, 3);

            Raise(form, "timer_Tick");
            Until(() => ((ListBox)Ctl(form, "ListData")).Items.Count > 0);

            DataRow[] moulding = Collected("CMR-ZS-SE-ZSJ07", "托模时间");
            Assert.InRange(moulding.Length, 3, 4);
            // Every moulding-time row is 1.5, and the output is one a minute, summed into a single
            // row.
            Assert.All(moulding, r => Assert.Equal("1.5", r["HResult"]));
            Assert.Equal(new[] { 1m * moulding.Length }, Collected("CMR-ZS-SE-ZSJ07", "生产数量").Select(r => Convert.ToDecimal(r["HCount"])));
            // The running status, the stop duration and the material are written once per tick.
            // The same tick also writes rows for KBCY01 and for the press-fit device, and none for
            // KB01ZD01's on-time.
            Assert.Equal("正常运行", Collected("CMR-ZS-SE-ZSJ07", "开关机状态").Single()["HResult"]);
            Assert.Equal("离线", Collected("KBCY01", "开关机状态").Single()["HResult"]);
            Assert.Equal("0.00", Collected("CMR-ZS-SE-ZSJ07", "停机时长").Single()["HResult"]);
            Assert.Empty(Collected("KB01ZD01", "开机时长"));
            Assert.Equal("LM-M6", Collected("CMR-ZS-SE-ZSJ07", "物料代码").Single()["HResult"]);
            Assert.NotEmpty(Collected("CMR-ZZ-SE-001", "生产周期"));
        }

        /// <summary>Raises both ticks and 保存 (which asks first), each until its last message box.</summary>
        private void TicksAndSave(EquipmentCollectionForm form)
        {
            RaiseUntilMessage(form, "timer_Tick");
            RaiseUntilMessage(form, "Time_CLHB_Tick");
            // Save is raised until its second message box: its question, then its outcome.
            RaiseUntilMessage(form, "btnSave_Click", 2);
        }

        [Fact]
        public void TicksAndSaveShowAFailedLoginAndCollectNothing()
        {
            EquipmentCollectionForm form = Collecting(1, 2);
            ((System.Windows.Forms.Timer)Field(form, "timer")).Enabled = false;
            // First nothing listens at the service's address, then the service answers 500.
            Configure("http://127.0.0.1:" + MonitorFixture.FreePort());
            // Nothing listens at this address, so each of the three calls ends in a request error.
            TicksAndSave(form);
            Failing("findAccessToken");
            TicksAndSave(form);
            Pump(500);

            // Skip(1) drops the start-collecting question from Collecting, and the save question
            // is filtered out. That leaves three request errors followed by three status errors.
            string[] failures = Messages.Skip(1).Where(m => m != "确认保存?").ToArray();
            Assert.All(failures.Take(3), m => Assert.StartsWith("请求报错:", m));
            Assert.Equal(Enumerable.Repeat("请求失败，状态码：InternalServerError", 3), failures.Skip(3));
            // After a failed login, TimeDate stays empty and no collection rows are written.
            Assert.Equal("", form.TimeDate);
            Assert.Empty(Rows("select * from Sb_EquipMentCollectionTechParam_Temp"));
        }

        [Fact]
        public void ProductionReportStoresReportsAndMovesEachOrdersTime()
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            // A second order on the press-fit device, with a fixed 20-minute span.
            DateTime spanEnd = Minute.AddMinutes(-10);
            // Order 2 gets a report span that ends ten minutes ago and starts twenty minutes
            // before that.
            Run("insert into Sc_ICMOBillStatus_Tmp values (2, 2, 1, '2', '" + Text(spanEnd.AddMinutes(-20)) + "', '" + Text(spanEnd) + "')");

            Raise(form, "Time_CLHB_Tick");
            Until(() => Rows("select * from Sc_TimeICMOReport").Length == 2);

            DataRow running = Rows("select * from Sc_TimeICMOReport where HICMOInterID = 1").Single();
            // The running order reports about 60, and its HTimeReportDate moves to the report's
            // end date.
            Assert.InRange(Convert.ToDecimal(running["HQty"]), 59.9m, 61m);
            Assert.Equal(running["HEndDate"], Rows("select HTimeReportDate from Sc_ICMOBillStatus_Tmp where HInterID = 1").Single()[0]);
            DataRow span = Rows("select * from Sc_TimeICMOReport where HICMOInterID = 2").Single();
            // The fixed 20-minute span reports 40.
            Assert.Equal(40m, Convert.ToDecimal(span["HQty"]));
            // Order 2's report date ends up at the span's end.
            Assert.Equal(Text(spanEnd), Rows("select HTimeReportDate from Sc_ICMOBillStatus_Tmp where HInterID = 2").Single()[0]);
        }

        [Fact]
        public void ClosingAsksAndStaysOpenOnNo()
        {
            EquipmentCollectionForm form = Open<EquipmentCollectionForm>();
            // Answering No to the close question cancels the closing, so the form is not disposed;
            // answering Yes lets it close.
            Answer = DialogResult.No;
            form.Close();
            Assert.Equal("确定要关闭吗？", Messages.Single());
            Assert.False(form.IsDisposed);

            Answer = DialogResult.Yes;
            form.Close();
            Assert.True(form.IsDisposed);
        }
    }
}
