/*
 * Checks the three plant screens, JiuLing, KB and HZ. Each screen's timers are held and its minute
 * tick and report tick are raised by hand. The tests then read what each screen writes to the
 * database, what it shows when service calls fail, and how it asks on closing. MinuteTick sets
 * TimeDate three minutes back, so one tick collects about three minutes. ReportTick and
 * AssertReportedRunningOrder check the report of order 1. The HZ tests instead seed
 * LastCollectTime.json, from which that screen's batches start and to which it writes after a run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using Xunit;

namespace EquipmentCollectionForm.Tests
{
    /// <summary>The plant screens, started with the argument JiuLing, KB or HZ.</summary>
    public class PlantScreenTests : ScreenTest
    {
        /// <summary>
        /// The HZ tests write this file before opening the screen and read it back afterwards.
        /// </summary>
        private static readonly string LastCollectTimeFile = Path.Combine(Base, "Config", "LastCollectTime.json");

        public PlantScreenTests(MonitorFixture monitor) : base(monitor)
        {
        }

        /// <summary>Opens a plant screen with its own timers held, so that the test raises each tick.</summary>
        private T Plant<T>(bool show = false) where T : Form, new()
        {
            T form = Open<T>(show);
            ((Timer)Field(form, "timer")).Enabled = false;
            ((Timer)Field(form, "Time_CLHB")).Enabled = false;
            return form;
        }

        /// <summary>
        /// Runs a plant screen's minute tick over the three minutes after its TimeDate; with two
        /// ticks, the second comes while the first still waits on the service.
        /// </summary>
        private void MinuteTick<T>(int ticks = 1) where T : Form, new()
        {
            T form = Plant<T>();
            // TimeDate is a public field reached by reflection, because T is only known to be a
            // Form.
            FieldInfo timeDate = typeof(T).GetField("TimeDate");
            string begin = Text(Minute.AddMinutes(-3));
            timeDate.SetValue(form, begin);
            for (int i = 0; i < ticks; i++)
                Raise(form, "timer_Tick");
            // The tick counts as done once TimeDate has moved past begin.
            Until(() => (string)timeDate.GetValue(form) != begin);
            // With two ticks, a second of pumping lets the skipped tick run out before the rows
            // are checked.
            Pump(ticks > 1 ? 1000 : 0);
        }

        /// <summary>Raises both ticks of each screen, each until the message box it ends with.</summary>
        private void BothTicks(params Form[] forms)
        {
            foreach (Form form in forms)
            {
                RaiseUntilMessage(form, "timer_Tick");
                RaiseUntilMessage(form, "Time_CLHB_Tick");
            }
        }

        private void ReportTick<T>() where T : Form, new()
        {
            Raise(Plant<T>(), "Time_CLHB_Tick");
            Until(() => Rows("select * from Sc_TimeICMOReport").Length > 0);
            AssertReportedRunningOrder();
        }

        private static void AssertReportedRunningOrder()
        {
            DataRow report = Rows("select * from Sc_TimeICMOReport").Single();
            // The single report belongs to order 1, with about 60 reported.
            Assert.Equal(1L, report["HICMOInterID"]);
            Assert.InRange(Convert.ToDecimal(report["HQty"]), 59.9m, 61m);
            // The order's report date moves to the report's end date.
            Assert.Equal(report["HEndDate"], Rows("select HTimeReportDate from Sc_ICMOBillStatus_Tmp where HInterID = 1").Single()[0]);
        }

        private static void AssertDayDurations(string device, bool online)
        {
            Assert.Equal("0.00", Collected(device, "停机时长").Single()["HResult"]);
            // An online device gets zero stop and off durations for the day, and an offline one
            // gets zero stop and on durations.
            Assert.Equal("0.00", Collected(device, online ? "关机时长" : "开机时长").Single()["HResult"]);
        }

        [Fact]
        public void JiuLingMinuteTickWritesParameterOutputStatusDurationAndMaterialRows()
        {
            MinuteTick<EquipmentCollectionForm_JiuLing>();

            DataRow[] moulding = Collected("JS_ZS_9", "托模时间");
            // The range allows three minutes, or four over a minute boundary.
            Assert.InRange(moulding.Length, 3, 4);
            // Moulding time is 2.5, and the output is two a minute, summed into one row.
            Assert.All(moulding, r => Assert.Equal("2.5", r["HResult"]));
            Assert.Equal(new[] { 2m * moulding.Length }, Collected("JS_ZS_9", "生产数量").Select(r => Convert.ToDecimal(r["HCount"])));
            // JiuLing writes standby for JL_605 and offline for KBCY01, writes no on-time for
            // KB01ZD01, and still writes the material row for CMR-ZS-SE-ZSJ07.
            Assert.Equal("待机", Collected("JL_605", "开关机状态").Single()["HResult"]);
            Assert.Equal("离线", Collected("KBCY01", "开关机状态").Single()["HResult"]);
            AssertDayDurations("JS_ZS_9", true);
            Assert.Single(Collected("JL_605", "运行时长"));
            Assert.Empty(Collected("KB01ZD01", "开机时长"));
            Assert.Equal("LM-M6", Collected("CMR-ZS-SE-ZSJ07", "物料代码").Single()["HResult"]);
        }

        [Fact]
        public void JiuLingReportTickReportsTheRunningOrder()
        {
            ReportTick<EquipmentCollectionForm_JiuLing>();
        }

        [Fact]
        public void KBMinuteTickWritesParameterOutputStatusDurationAndMaterialRows()
        {
            // A tick that comes while the run before it is still going is skipped.
            MinuteTick<EquipmentCollectionForm_KB>(2);

            DataRow[] moulding = Collected("KB01ZD01", "托模时间");
            Assert.InRange(moulding.Length, 3, 4);
            // KB01ZD01 makes three a minute while KBCY01 makes 0. The count still matches a single
            // run's minutes although two ticks were raised.
            Assert.Equal(new[] { 3m * moulding.Length }, Collected("KB01ZD01", "生产数量").Select(r => Convert.ToDecimal(r["HCount"])));
            Assert.Equal(new[] { 0m }, Collected("KBCY01", "生产数量").Select(r => Convert.ToDecimal(r["HCount"])));
            Assert.Equal("正常运行", Collected("KB01ZD01", "开关机状态").Single()["HResult"]);
            AssertDayDurations("KB01ZD01", true);
            AssertDayDurations("KBCY01", false);
            Assert.Empty(Collected("JS_ZS_9", "开机时长"));
            Assert.Equal("LM-M6", Collected("CMR-ZS-SE-ZSJ07", "物料代码").Single()["HResult"]);
        }

        [Fact]
        public void KBReportTickReportsTheRunningOrder()
        {
            ReportTick<EquipmentCollectionForm_KB>();
        }

        [Fact]
        public void JiuLingAndKBTicksShowAFailedLoginAndCollectNothing()
        {
            EquipmentCollectionForm_JiuLing jiuLing = Plant<EquipmentCollectionForm_JiuLing>();
            EquipmentCollectionForm_KB kb = Plant<EquipmentCollectionForm_KB>();
            // First nothing listens at the service's address, then the service answers 500.
            Configure("http://127.0.0.1:" + MonitorFixture.FreePort());
            // With no listener at the address, all four ticks fail with request errors.
            BothTicks(jiuLing, kb);
            Assert.All(Messages, m => Assert.StartsWith("请求报错:", m));
            Failing("findAccessToken");
            BothTicks(jiuLing, kb);
            Pump(500);

            // After the first four messages, the next four are status errors from the 500 answers.
            Assert.Equal(Enumerable.Repeat("请求失败，状态码：InternalServerError", 4), Messages.Skip(4));
            // Neither screen moves its TimeDate when the login fails.
            Assert.Equal("", jiuLing.TimeDate + kb.TimeDate);
            Assert.Empty(Rows("select * from Sb_EquipMentCollectionTechParam_Temp"));
        }

        [Fact]
        public void JiuLingAndKBSaveTheRestWhenOutputAndDurationRequestsFail()
        {
            // Only the output and duration requests fail, so each screen still writes its
            // parameters and its statuses.
            Failing("findProdByNosAndTime", "findDeviceStatusTimeByNo");
            MinuteTick<EquipmentCollectionForm_JiuLing>();
            MinuteTick<EquipmentCollectionForm_KB>();
            // Each screen saves the parameters and the status of every device.
            Assert.InRange(Collected("JS_ZS_9", "托模时间").Length, 6, 8);
            Assert.Equal(new object[] { "离线", "离线" }, Collected("KBCY01", "开关机状态").Select(r => r["HResult"]));
            Assert.Empty(Rows("select * from Sb_EquipMentCollectionTechParam_Temp where HTechParamName in ('生产数量', '开机时长')"));

            // The production reports of the running order find no output and report nothing.
            RaiseUntilMessage(Plant<EquipmentCollectionForm_JiuLing>(), "Time_CLHB_Tick");
            RaiseUntilMessage(Plant<EquipmentCollectionForm_KB>(), "Time_CLHB_Tick");
            Pump(500);
            // Without output, the running order gets no report.
            Assert.Empty(Rows("select * from Sc_TimeICMOReport"));
        }

        [Fact]
        public void HZTickCollectsALongSpanInTenMinuteBatchesAndMovesTheSavedTime()
        {
            // A gap of 65 minutes gives seven batches, ending at 10, 20, 30, 40, 50 and 60 minutes
            // after last, and the seventh at the tick.
            DateTime last = DateTime.Now.AddMinutes(-65);
            File.WriteAllText(LastCollectTimeFile, JsonConvert.SerializeObject(new LastCollectTimeData { LastCollectTime = last, LastUpdateTime = last }));
            EquipmentCollectionForm_HZ form = Plant<EquipmentCollectionForm_HZ>();
            DateTime tick = DateTime.Now;

            Raise(form, "timer_Tick");
            Until(() => !(bool)Field(form, "_isCollecting"));
            // The material codes of each batch are saved without being waited for.
            Until(() => Collected("CMR-ZS-SE-ZSJ07", "物料代码").Length == 7);

            // The saved collection time moves to the tick's time.
            Assert.InRange(JsonConvert.DeserializeObject<LastCollectTimeData>(File.ReadAllText(LastCollectTimeFile)).LastCollectTime, tick, DateTime.Now);
            DateTime[] batchEnds = Collected("ZS_01", "生产数量").Select(r => DateTime.Parse((string)r["HCreateTime"])).OrderBy(t => t).ToArray();
            Assert.Equal(7, batchEnds.Length);
            // The first batch ends ten minutes after the saved collection time.
            Assert.Equal(last.AddMinutes(10).ToString("HH:mm:ss"), batchEnds[0].ToString("HH:mm:ss"));
            // About 130 in all is two a minute over the 65 minutes.
            Assert.InRange(Collected("ZS_01", "生产数量").Sum(r => Convert.ToDecimal(r["HCount"])), 129.5m, 131m);
            // The moulding rows come to about one a minute over the whole span.
            Assert.InRange(Collected("ZS_01", "托模时间").Length, 64, 66);
            Assert.Equal(7, Collected("ZS_01", "开关机状态").Length);
            Assert.Equal(7, Collected("JS_ZS_9", "运行时长").Length);
            Assert.Empty(Collected("KB01ZD01", "运行时长"));
        }

        [Fact]
        public void HZTickKeepsItsWindowWhenTheDeviceListFails()
        {
            DateTime last = DateTime.Now.AddMinutes(-5);
            File.WriteAllText(LastCollectTimeFile, JsonConvert.SerializeObject(new LastCollectTimeData { LastCollectTime = last, LastUpdateTime = last }));
            Failing("findDeviceList");
            EquipmentCollectionForm_HZ form = Plant<EquipmentCollectionForm_HZ>();

            Raise(form, "timer_Tick");
            Until(() => !(bool)Field(form, "_isCollecting"));

            // When the device list fails, the saved time stays where it was and no rows are
            // written.
            Assert.Equal(last, JsonConvert.DeserializeObject<LastCollectTimeData>(File.ReadAllText(LastCollectTimeFile)).LastCollectTime);
            Assert.Empty(Rows("select * from Sb_EquipMentCollectionTechParam_Temp"));
        }

        [Fact]
        public void HZDurationsOfAnEarlierDayCountFromThatDaysMidnight()
        {
            EquipmentCollectionForm_HZ form = Plant<EquipmentCollectionForm_HZ>();
            // GetTokenAsync and GetEquipmentTimesAsync are private, so they are called by
            // reflection.
            string token = Wait(Call<Task<string>>(form, "GetTokenAsync", Url));
            List<CollectDataItem> rows = new List<CollectDataItem>();

            Task times = Call<Task>(form, "GetEquipmentTimesAsync", Url, token, "ZS_01", Text(DateTime.Today.AddDays(-1).AddHours(12)), rows);
            Until(() => times.IsCompleted);

            // With noon of yesterday as the time, the running duration is 12.00 hours.
            Assert.Equal("12.00", rows.Single(r => r.ParameterName == "运行时长").Result);
        }

        [Fact]
        public void HZReportTickIsSkippedWhileCollectingAndReportsAfterwards()
        {
            EquipmentCollectionForm_HZ form = Plant<EquipmentCollectionForm_HZ>();
            Raise(form, "timer_Tick");
            // _isCollecting is already true right after the tick is raised, so the report tick
            // that follows during collection is skipped.
            Assert.True((bool)Field(form, "_isCollecting"));
            Raise(form, "Time_CLHB_Tick");
            Until(() => !(bool)Field(form, "_isCollecting"));
            // Two seconds of pumping give the skipped tick time to show that it wrote nothing.
            Pump(2000);
            Assert.Empty(Rows("select * from Sc_TimeICMOReport"));

            // Once collecting has ended, the report tick does report the running order.
            Raise(form, "Time_CLHB_Tick");
            Until(() => Rows("select * from Sc_TimeICMOReport").Length > 0);
            AssertReportedRunningOrder();
        }

        [Fact]
        public void PlantNoticeAndClosing()
        {
            EquipmentCollectionForm_JiuLing form = Plant<EquipmentCollectionForm_JiuLing>(true);
            ((Button)Ctl(form, "btnWB")).PerformClick();
            Answer = DialogResult.No;
            form.Close();
            Assert.Equal(new[] { "数据读取中...", "确定要关闭吗？" }, Messages);
            Assert.False(form.IsDisposed);

            // HZ asks only while collecting, and keeps its last collection time on closing.
            EquipmentCollectionForm_HZ hz = Plant<EquipmentCollectionForm_HZ>(true);
            // Deleting the file first shows that closing the HZ screen writes it again.
            File.Delete(LastCollectTimeFile);
            hz.Close();
            // The count stays at two, so HZ closed without asking.
            Assert.Equal(2, Messages.Count);
            Assert.True(hz.IsDisposed && File.Exists(LastCollectTimeFile));
            // Closing disposed the screens' shared HttpClient: the next HZ screen makes a new one.
            typeof(EquipmentCollectionForm_HZ).GetField("_httpClient", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
    }
}
