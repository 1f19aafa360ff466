/*
 * A Windows Forms window that gathers machine data from an HTTP API and writes it to SQL Server on
 * two timers. Every 60 seconds timer_Tick logs in for a token, and SaveInjectionMoldingMachine
 * then pulls the device list, process parameters, output counts, status and daily durations for
 * the window from TimeDate to the current minute. It builds them into one JSON string of records,
 * which DataSave parses and inserts row by row into a staging table. Every 300 seconds
 * Time_CLHB_Tick logs in again, asks a stored procedure which work orders need output reports,
 * queries each device's output and posts a report through another procedure. The request helpers
 * show a message box on failure and return a default object instead of throwing, and
 * CustomWriteLog appends every step to a daily text file under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace EquipmentCollectionForm
{
    /// <summary>
    /// The form holds the state shared between ticks: the API window start in TimeDate, the busy
    /// flag for the 60-second run and the database helper used by both timers.
    /// </summary>
    public class EquipmentCollectionForm_KB : Form
    {
        private Button btnWB;
        private Timer Time_CLHB;
        private Timer timer;
        private Label label6;
        /// <summary>
        /// Owns both timers, so disposing the form through Dispose also disposes them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent creates both timers with Enabled set, so collection starts by itself
        /// once the form runs its message loop, with no button press.
        /// </summary>
        public EquipmentCollectionForm_KB()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 给线程' 池'加锁
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// json串
        /// </summary>
        private json objJsonResult = new json();
        DataTable dt = new DataTable();
        //连接数据链
        public DBHelper oCN = new DBHelper();
        /// <summary>
        /// 修改时间Table_MY  所需时间记录
        /// </summary>
        public string TimeDate = "";
        /// <summary>
        /// 采集是否正在执行
        /// </summary>
        private bool _isCollecting = false;
        /// <summary>
        /// The button only shows a notice. Nothing here starts or forces a collection run.
        /// </summary>
        private void btnWB_Click(object sender, EventArgs e)
        {
            MessageBox.Show("数据读取中...", "操作提示");
        }
        /// <summary>
        /// Runs every 60 s. It is async void and awaits network calls, so a slow run can still be
        /// in progress when the next tick starts; such a tick returns at once, so that two runs
        /// never ask for the same window.
        /// </summary>
        private async void timer_Tick(object sender, EventArgs e)
        {
            if (_isCollecting)
            {
                return;
            }
            // Set before the first await. Windows Forms timer ticks run on the UI thread, so no
            // other tick can run between the check and this assignment.
            _isCollecting = true;
            // The finally resets the flag on every exit: early return, normal end or exception.
            // Without it one failed run would block all later ticks.
            try
            {
                //获取需要提交的json记录
                string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sUrl");
                //公钥登录接口
                string urls = Url + EquipmentType_KB.FindAccessToken;
                // The login is a form-encoded POST of user name and password, read each time from
                // Config/SQLAPI.config under the application folder.
                var formData = new FormUrlEncodedContent(new[]
                            {
                                new KeyValuePair<string, string>("userName", DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sApiUser")),
                                new KeyValuePair<string, string>("password", DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sApiPassword"))
                            });
                //获取 AccessToken
                JsonResult_KB jsonResult = await getUrl(urls, formData);
                // A failed login has shown its message; nothing is collected this minute.
                if (jsonResult?.data == null)
                {
                    return;
                }
                // Seconds are truncated to zero, so a tick at 14:37:52 gives "...14:37:00". This
                // value is the end of the query window and becomes the next run's start.
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                // Awaited inside the try, so the busy flag stays set until the whole save,
                // including the database inserts, has finished.
                await SaveInjectionMoldingMachine(jsonResult.data.token, Url, time);
            }
            finally
            {
                _isCollecting = false;
            }
        }
        /// <summary>
        /// Works in order: device list, parameter detail for all devices, output per device, status
        /// for all devices with durations for some, open work orders, then one DataSave call. Each
        /// request is awaited in turn, so the run takes as long as all requests together.
        /// </summary>
        public async Task SaveInjectionMoldingMachine(string token, string Url, string time)
        {
            // Only the first call finds TimeDate empty. It then starts the window at the moment of
            // this call. Later calls reuse the end time of the previous run.
            if (TimeDate == "")
            {
                TimeDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            ////设备列表
            JsonEquipmentData_KB jsonResult = await FindDeviceList(Url, token);
            // A device list whose code is not "0" ends the run before anything is saved. TimeDate
            // is left unchanged, so the next run asks for the same start time again.
            if (jsonResult.code != "0")
            {
                MessageBox.Show("设备列表报错:" + jsonResult.message);
                return;
            }
            else //拿到设备列表去获取设备产量
            {
                // Builds a comma-separated list of device numbers, for example "A,B,", from the
                // device list in its order.
                string nos = "";
                for (int i = 0; i < jsonResult.data.Count; i++)
                {
                    nos += jsonResult.data[i].no + ",";
                }
                // Drops the trailing comma, so "A,B," becomes "A,B". An empty device list leaves
                // an empty string.
                nos = nos.TrimEnd(',');
                //设备产量
                JsonEquipmentData_KB jsonEquipment = await FindAllDevicePropsDetailByTimeRange(Url, token, nos, TimeDate, time);
                // Every record is appended as an object followed by a comma, inside {"data":[ ...
                // ]}. This is the shape DataSave parses, with HDate, HTechParamName, HResult,
                // HCount and HSourceCode per record.
                string JsonData = "{\"data\":["; //设备的String类型，工艺参数储存变量
                // When the parameter request gives no object or no data, the run only logs it and
                // goes on. It then writes no parameter records, and every status record below gets
                // HCount 0.
                if (jsonEquipment == null)
                {
                    CustomWriteLog("jsonEquipment对象为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                }
                else if (jsonEquipment.data == null)
                {
                    CustomWriteLog("jsonEquipment.data属性为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                }
                else
                {
                    // Logs how many devices came back with parameter data.
                    CustomWriteLog("开始循环工艺参数总数为：'" + jsonEquipment.data.Count + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                    // Three levels: device, then property, then each timed value of that property.
                    // Each value becomes one record with its own createTime as HDate, HCount 1 and
                    // the device's deviceNo as source.
                    for (int i = 0; i < jsonEquipment.data.Count; i++)
                    {
                        for (int j = 0; j < jsonEquipment.data[i].props.Count; j++)
                        {
                            for (int k = 0; k < jsonEquipment.data[i].props[j].datas.Count; k++)
                            {
                                JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[i].props[j].datas[k].createTime +
                                    "\",\"HTechParamName\":\"" + jsonEquipment.data[i].props[j].propName + "\",\"HResult\":\"" +
                                    jsonEquipment.data[i].props[j].datas[k].value + "\",\"HCount\":1,\"HSourceCode\":\"" +
                                    jsonEquipment.data[i].deviceNo + "\"},";
                            }
                        }
                    }
                }
                //循环设备编码 jsonResult.data[i].no 为设备编码
                //设备编码  开始时间 结束时间(当前时间)
                for (int i = 0; i < jsonResult.data.Count; i++)
                {
                    //根据设备编码 读取设备产量
                    JsonEquipmentData_KB data = await FindProdByNosAndTime(Url, token, jsonResult.data[i].no, TimeDate, time);
                    // A failed output request (its message shown) gives no output row.
                    for (int j = 0; data.data != null && j < data.data.Count; j++)
                    {
                        // One output record per entry returned for this device. It is dated at the
                        // window end, HResult is the fixed "OK", and the prod value goes unquoted
                        // into HCount, so the API value must be numeric text for DataSave to read
                        // it.
                        JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"生产数量\",\"HResult\":\"OK\",\"HCount\":" + data.data[j].prod +
                          ",\"HSourceCode\":\"" + jsonResult.data[i].no + "\"},";
                    }
                }
                ////获取设备运行状态
                CustomWriteLog("02", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                // Reuses the joined list. FindDeviceStatusByNos turns "A,B" into the JSON array
                // ["A","B"].
                JsonEquipmentData_KB EquipmentStaus = await FindDeviceStatusByNos(Url, token, nos);
                // No status object or no status data means no status, duration or on/off records
                // for any device in this run. The work-order records below are still added.
                if (EquipmentStaus == null)
                {
                    CustomWriteLog("EquipmentStaus对象为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                }
                else if (EquipmentStaus.data == null)
                {
                    CustomWriteLog("EquipmentStaus.data属性为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                }
                else
                {
                    // One pass per device returned by the status request. Devices whose number
                    // contains one of the three prefixes also get duration records, and every
                    // device gets one status record.
                    for (int i = 0; i < EquipmentStaus.data.Count; i++)
                    {
                        //注塑机获取设备开关机等时长，上传本地
                        if (EquipmentStaus.data[i].no.Contains("KB01ZD") || EquipmentStaus.data[i].no.Contains("KBCY") ||
                            EquipmentStaus.data[i].no.Contains("KBMY"))
                        {
                            // The duration window runs from midnight today to the current minute,
                            // so the durations are totals so far today, not totals for the last
                            // minute.
                            string HBegDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00"); //今日开始时间
                            string HEndDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");  //本次抓取时间
                            //判断当前时间是否是一天的最后时间，是将时间往下加1
                            if (DateTime.Parse(HEndDate).AddMinutes(1).ToString("yyyy-MM-dd") != DateTime.Parse(HEndDate).ToString("yyyy-MM-dd"))
                            {
                                // At 23:59 adding one minute changes the date, so the end becomes
                                // the next day's 00:00:00 and the request covers the whole day. At
                                // any other minute the end stays at the current minute.
                                HEndDate = DateTime.Parse(HEndDate).AddMinutes(1).ToString("yyyy-MM-dd HH:mm:00");
                            }
                            // One duration request per matching device, awaited in turn.
                            JsonResult_KB HEqDate = await FindDeviceStatusTimeByNo(Url, token, EquipmentStaus.data[i].no, HBegDate, HEndDate);
                            // A failed duration request (its message shown) gives no duration rows.
                            if (HEqDate?.data != null)
                            {
                                // Each duration is divided by 3600 and formatted with two
                                // decimals, so 5400 becomes "1.50". The same figures are logged
                                // here and stored in the four records below.
                                CustomWriteLog("设备开机时长: 开机时长" + ((float)(HEqDate.data.onlineTime / 60.0 / 60.0)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                                CustomWriteLog("设备关机时长: 关机时长" + ((float)(HEqDate.data.offlineTime / 60.0 / 60.0)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                                CustomWriteLog("设备停机时长: 停机时长" + ((float)(HEqDate.data.standbyTime / 60.0 / 60.0)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                                CustomWriteLog("设备运行时长: 运行时长" + ((float)(HEqDate.data.runTime / 60.0 / 60.0)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                                // The four duration records are dated at HEndDate, not at the run
                                // time. At 23:59 they therefore carry the next day's midnight, and
                                // each has HCount 1.
                                JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"开机时长\",\"HResult\":\"" + ((float)(HEqDate.data.onlineTime / 60.0 / 60.0)).ToString("0.00") +
                                      "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                                JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"关机时长\",\"HResult\":\"" + ((float)(HEqDate.data.offlineTime / 60.0 / 60.0)).ToString("0.00") +
                                      "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                                JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"停机时长\",\"HResult\":\"" + ((float)(HEqDate.data.standbyTime / 60.0 / 60.0)).ToString("0.00") +
                                       "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                                JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"运行时长\",\"HResult\":\"" + ((float)(HEqDate.data.runTime / 60.0 / 60.0)).ToString("0.00") +
                                      "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                            }
                        }

                        // Stays empty for any status code not listed below, so such a device still
                        // gets a status record with an empty HResult.
                        string staus = "";
                        // Maps the API's status codes "-1", "1", "2", "3" and "4" to the text
                        // labels stored in HResult.
                        switch (EquipmentStaus.data[i].status)
                        {
                            case "-1":
                                staus = "未知";
                                break;
                            case "1":
                                staus = "离线";
                                break;
                            case "2":
                                staus = "待机";
                                break;
                            case "3":
                                staus = "正常运行";
                                break;
                            case "4":
                                staus = "告警";
                                break;
                        }
                        // The status record's HCount shows whether the parameter request returned
                        // data. It is 1 only when that request returned at least one device entry,
                        // and 0 when it failed, had no data or returned an empty list.
                        if (jsonEquipment == null || jsonEquipment.data == null)
                        {
                            JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" +
                            staus + "\",\"HCount\":0,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                            // The markers "2.1", "2.2" and "2.3" in the log show which HCount
                            // branch was taken for each device.
                            CustomWriteLog("2.1", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");

                        }
                        else if (jsonEquipment.data.Count > 0)
                        {
                            JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" +
                            staus + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                            CustomWriteLog("2.2", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");

                        }
                        else
                        {
                            JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" +
                            staus + "\",\"HCount\":0,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                            CustomWriteLog("2.3", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                        }
                    }
                }
                // Numbered markers trace progress, so the last marker in the log shows where a run
                // stopped.
                CustomWriteLog("03", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                // Reads the material number and equipment file number of every work order whose
                // status is '1', joining the status table to the equipment and material tables.
                // One row gives one material record.
                DataSet datable = oCN.RunProcReturn("select m.HNumber,eq.HEquipFileNo from Sc_ICMOBillStatus_Tmp a\r\n                                            inner join Gy_EquipFileBillMain eq on a.HSourceID = eq.HSourceID\r\n                                            inner join Gy_Material m on a.HMaterID = m.HItemID\r\n                                            where a.HICMOStatus = '1' ", "Sc_ICMOBillStatus_Tmp");
                //判断工单状态  生产中
                if (datable.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < datable.Tables[0].Rows.Count; i++)
                    {
                        string HSourceCode = datable.Tables[0].Rows[i]["HEquipFileNo"].ToString();
                        string HNumber = datable.Tables[0].Rows[i]["HNumber"].ToString();
                        // This HDate is DateTime.Now in the current culture's default format, not
                        // the yyyy-MM-dd layout the other records use.
                        JsonData = JsonData + "{\"HDate\":\"" + DateTime.Now.ToString() + "\",\"HTechParamName\":\"物料代码\",\"HResult\":\"" + HNumber
                            + "\",\"HCount\":1,\"HSourceCode\":\"" + HSourceCode + "\"},";
                    }
                }
                // Marks that all records are built and only the JSON closing and saving remain.
                CustomWriteLog("04", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                // Drops the comma after the last record. With none, the opening '[' stays and the
                // list is empty.
                JsonData = JsonData.TrimEnd(',');
                // Closes the array and object, giving for example {"data":[{...},{...}]}.
                JsonData += "]}";
                // Logged before DataSave, so it appears in the log even when the inserts fail.
                CustomWriteLog("结束所有", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog");
                //存盘
                DataSave(JsonData);
                // TimeDate was filled at the start of the method when empty, so this normally
                // holds, and the next window begins at this run's end. If DataSave throws, this is
                // skipped and the next run asks for the same window again.
                if (TimeDate != "")
                {
                    TimeDate = time;
                }
            }
        }
        /// <summary>
        ///保存到中间表
        /// </summary>
        /// <param name="JsonData"></param>
        public void DataSave(string JsonData)
        {
            // Parses the text built by SaveInjectionMoldingMachine back into objects. A malformed
            // string throws here, and nothing from this run is inserted.
            var JsonDataArr = JsonConvert.DeserializeObject<JsonEquipmentData_KB>(JsonData);
            // Each record is a separate insert with no transaction shown, so an exception partway
            // leaves the earlier rows in place. The table's HDate column gets getdate(), while the
            // record's own HDate is stored in HCreateTime. HTechParamID and HFlag are always 0.
            // The builder writes no HProcNumber, so that field holds its default, and a null
            // becomes an empty string through SqlText.
            for (int i = 0; i < JsonDataArr.data.Count; i++)
            {
                oCN.RunProc(@"insert into Sb_EquipMentCollectionTechParam_Temp(HDate,HSourceCode,HTechParamID,HTechParamName,HCount
                ,HCreateTime,HResult,HProcNumber,HFlag)
                values(getdate(),'" + SqlText(JsonDataArr.data[i].HSourceCode) + @"',0,'" + SqlText(JsonDataArr.data[i].HTechParamName) + @"'," + Convert.ToDecimal(JsonDataArr.data[i].HCount, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                + ",'" + SqlText(JsonDataArr.data[i].HDate) + @"','" + SqlText(JsonDataArr.data[i].HResult) + @"','" + SqlText(JsonDataArr.data[i].HProcNumber) + "',0)");
            }
        }

        /// <summary>
        /// SQL字符串转义单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Null gives an empty string. Otherwise each single quote is doubled, so a'b becomes
            // a''b and stays one value inside a quoted SQL literal.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Every five minutes: log in, get the device list, ask h_p_Sc_TimeICMOReporList which
        /// orders need reports, then post one output report per qualifying row through
        /// h_p_Sc_AddTimeICMORepor.
        /// </summary>
        private async void Time_CLHB_Tick(object sender, EventArgs e)
        {
            ////获取需要提交的json记录
            string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sUrl");
            //公钥登录接口
            string urls = Url + EquipmentType_KB.FindAccessToken;
            var formData = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("userName", DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sApiUser")),
                            new KeyValuePair<string, string>("password", DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sApiPassword"))
                        });
            //获取 AccessToken
            JsonResult_KB jsonResult = await getUrl(urls, formData);
            // A failed login has shown its message; nothing is reported this time.
            if (jsonResult?.data == null)
            {
                return;
            }
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string token = jsonResult.data.token;
            ////设备列表
            JsonEquipmentData_KB jsonEquipment = await FindDeviceList(Url, token);
            // A device list whose code is not "0" shows its message and stops this run. No
            // procedure is called.
            if (jsonEquipment.code != "0")
            {
                MessageBox.Show("设备列表报错:" + jsonEquipment.message);
                return;
            }
            else //拿到设备列表去获取设备产量
            {
                string nos = "";
                for (int i = 0; i < jsonEquipment.data.Count; i++)
                {
                    // Quotes are doubled twice because the list ends up inside two levels of
                    // quoting. For device A the piece is ''A'', and inside the exec call's '...'
                    // literal each '' reads as one quote, so the procedure receives the text
                    // 'A','B'. A quote inside a device number becomes '''' and reaches the
                    // procedure as ''.
                    nos += "''" + SqlText(SqlText(jsonEquipment.data[i].no)) + "'',";
                }
                // Drops the trailing comma, as in the other timer.
                nos = nos.TrimEnd(',');
                // Logs the quoted device list sent to the procedure.
                CustomWriteLog("产量汇报单，设备编码：'" + nos + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                //获取工单信息
                DataSet ds = oCN.RunProcReturn($"exec h_p_Sc_TimeICMOReporList '{nos}'", "h_p_Sc_TimeICMOReporList");
                //工单序时单列表
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // The first result set gives one row per order with device number, order id
                    // and a start date. Its window runs from that date to now.
                    DataTable dt = ds.Tables[0];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // nos is reused to hold one device number per row, replacing the joined
                        // list, which is not needed after the procedure call.
                        nos = dt.Rows[i]["设备编码"].ToString();
                        string HICMInterID = dt.Rows[i]["HInterID"].ToString();
                        // Parsed in the current culture and rewritten as yyyy-MM-dd HH:mm:ss, the
                        // layout the API requests use.
                        string HBegDate = DateTime.Parse(dt.Rows[i]["日期"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                        string HEndDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        //设备产量
                        jsonEquipment = await FindProdByNosAndTime(Url, token, nos, HBegDate, HEndDate);
                        // Only the first entry of the response is read. A count of zero or below
                        // posts no report, nor does a failed request or an empty list. This Parse
                        // uses the current culture, while the value actually sent is parsed again
                        // with the invariant culture.
                        if (jsonEquipment.data != null && jsonEquipment.data.Count > 0 && decimal.Parse(jsonEquipment.data[0].prod) > 0)
                        {
                            // Reparsed invariantly so the procedure call always gets a dot decimal
                            // separator. For example "12.5" is written as 12.5 whatever the
                            // machine's locale.
                            string prodValue = decimal.Parse(jsonEquipment.data[0].prod, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                            // HICMInterID goes in unquoted as a number, then the output and the
                            // window end follow as a quoted date string. Each qualifying row posts
                            // one report.
                            oCN.RunProc("exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + prodValue + ",'" + HEndDate + "'");
                            CustomWriteLog("生成产量汇报单1：'exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + prodValue + ",'" + HEndDate + "''", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        }
                    }

                }
                //工单序时单列表
                if (ds.Tables[1].Rows.Count > 0)
                {
                    // The second result set carries a fixed window from start date to end date.
                    // The report is then dated at that end date, not at the current time.
                    DataTable dt = ds.Tables[1];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        nos = dt.Rows[i]["设备编码"].ToString();
                        string HICMInterID = dt.Rows[i]["HInterID"].ToString();
                        string HBegDate = DateTime.Parse(dt.Rows[i]["开始日期"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                        string HEndDate = DateTime.Parse(dt.Rows[i]["结束日期"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                        //设备产量
                        jsonEquipment = await FindProdByNosAndTime(Url, token, nos, HBegDate, HEndDate);
                        // The same rules as for the first result set: only the first entry is
                        // read, and a missing, empty or non-positive count posts nothing.
                        if (jsonEquipment.data != null && jsonEquipment.data.Count > 0 && decimal.Parse(jsonEquipment.data[0].prod) > 0)
                        {
                            string prodValue = decimal.Parse(jsonEquipment.data[0].prod, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                            oCN.RunProc("exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + prodValue + ",'" + HEndDate + "'");
                            CustomWriteLog("生成产量汇报单2：'exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + prodValue + ",'" + HEndDate + "''", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                        }
                    }
                }

            }
        }
        /// <summary>
        /// Answering No cancels the close and keeps both timers running. Yes lets the form close
        /// and its timers be disposed.
        /// </summary>
        private void EquipmentCollectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (MessageBox.Show("确定要关闭吗？", "确认", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 登录接口 获取
        /// </summary>
        /// <param name="url">需要提交的url</param>
        /// <param name="formData">需要提交的数据</param>
        /// <returns></returns>
        public async Task<JsonResult_KB> getUrl(string url, FormUrlEncodedContent formData)
        {
            // A non-success status or a failed request shows a message box and returns a new
            // default JsonResult_KB, whose data is null, not the parsed body.
            using (HttpClient client = new HttpClient())
            {
                // The default object returned when the request fails or the status is not a
                // success.
                JsonResult_KB jsonResult = new JsonResult_KB();
                try
                {
                    // A new HttpClient is created and disposed for each call, and the login form
                    // data is posted as is.
                    HttpResponseMessage response = await client.PostAsync(url, formData);
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        jsonResult = JsonConvert.DeserializeObject<JsonResult_KB>(responseBody);
                    }
                    else
                    {
                        MessageBox.Show("请求失败，状态码：" + response.StatusCode);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("请求报错:" + ex.Message);
                }
                return jsonResult;
            }
        }

        /// <summary>
        /// 获取设备类型 设备列表 不良数 或当设备产量同一出口
        /// </summary>
        /// <param name="url">需要提交的url</param>
        /// <param name="postData">需要提交的数据</param>
        /// <param name="Type">数据提交是 POST GET</param>
        /// <returns></returns>
        public async Task<JsonEquipmentData_KB> EquipmentList(string url, StringContent postData, string Type)
        {
            // Any Type other than "POST" sends a GET to the URL and ignores postData. All callers
            // shown pass "POST".
            using (HttpClient client = new HttpClient())
            {
                // Returned unchanged on failure. Callers then see its default fields, and the
                // timers check data for null before using it.
                JsonEquipmentData_KB jsonResult = new JsonEquipmentData_KB();
                try
                {
                    HttpResponseMessage response;
                    if (Type == "POST")
                    {
                        response = await client.PostAsync(url, postData);
                    }
                    else
                    {
                        response = await client.GetAsync(url);
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        jsonResult = JsonConvert.DeserializeObject<JsonEquipmentData_KB>(responseBody);
                    }
                    else
                    {
                        // The message shows the status code, the URL and the local time of the
                        // failure, and the run then goes on with the default result.
                        MessageBox.Show(string.Format( "请求失败：{0} - {1} - 当前时间：{2:yyyy-MM-dd HH:mm:ss}",response.StatusCode,url, DateTime.Now));
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("请求报错:" + ex.Message);
                }
                return jsonResult;
            }
        }
        //返回的参数为String类型
        public async Task<JsonResult_KB> EquipResultList(string url, StringContent postData, string Type)
        {
            // The same request pattern as EquipmentList, but it parses into JsonResult_KB for
            // endpoints whose data is a single object, such as the duration totals.
            using (HttpClient client = new HttpClient())
            {
                JsonResult_KB jsonResult = new JsonResult_KB();
                try
                {
                    HttpResponseMessage response;
                    if (Type == "POST")
                    {
                        response = await client.PostAsync(url, postData);
                    }
                    else
                    {
                        response = await client.GetAsync(url);
                    }

                    // Only a success status is parsed. Any other status shows its code and returns
                    // the default object.
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        jsonResult = JsonConvert.DeserializeObject<JsonResult_KB>(responseBody);
                    }
                    else
                    {
                        MessageBox.Show(string.Format("请求失败，: {0}", response.StatusCode));
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("请求报错:" + ex.Message);
                }
                return jsonResult;
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public async Task<JsonResult_KB> FindAccessToken(string url)
        {
            //公钥登录接口
            string urls = url + EquipmentType_KB.FindAccessToken;
            // Sends the same form-encoded login as the two timers, with credentials read from the
            // config file on each call.
            var formData = new FormUrlEncodedContent(new[]
                   {
                        new KeyValuePair<string, string>("userName", DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sApiUser")),
                        new KeyValuePair<string, string>("password", DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sApiPassword"))
                    });
            //获取 AccessToken
            JsonResult_KB jsonResult = await getUrl(urls, formData);
            return jsonResult;
        }
        /// <summary>
        /// 设备列表
        /// </summary>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<JsonEquipmentData_KB> FindDeviceList(string url, string token)
        {
            //获取设备列表
            string urls = url + EquipmentType_KB.FindDeviceList;
            // The logged URL contains no token; the token goes only in the request body.
            CustomWriteLog("设备列表接口：'" + urls + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // The body is just {"token":"..."}. The token is put directly into the JSON text.
            var postData = new StringContent($"{{\"token\":\"{token}\"}}", Encoding.UTF8, "application/json");
            JsonEquipmentData_KB jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// 设备参数列表
        /// </summary>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <param name="nos">设备编码</param>
        /// <param name="HBegin">开始时间</param>/// <param name="HEnd">结束时间</param>
        /// <returns></returns>
        public async Task<JsonEquipmentData_KB> FindAllDevicePropsDetailByTimeRange(string url, string token, string nos, string HBegin, string HEnd)
        {
            // The config value is wrapped in brackets, so "1,2,3" becomes the JSON array [1,2,3].
            // It is inserted without quotes, so it must already be valid JSON array content.
            string basePropIds = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "basePropIds");
            basePropIds = "[" + basePropIds + "]";
            nos = nos.Replace(",", "\",\"");
            // The body holds the token, the start and end times as given, and the property id
            // array.
            var stringJson = "{\"token\":\"" + token + "\",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd
                + "\",\"basePropIds\":" + basePropIds + "}";
            //注塑机参数采集
            string urls = url + EquipmentType_KB.FindAllDevicePropsDetailByTimeRange;
            // MaskToken replaces the token with *** before the body is logged.
            CustomWriteLog("工艺参数接口：'" + urls + "' 参数值： '" + MaskToken(stringJson, token) + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            JsonEquipmentData_KB jsonEquipment = await EquipmentList(urls, postData, "POST");
            return jsonEquipment;
        }


        /// <summary>
        /// 获取设备列表 不良数 或当设备产量同一出口
        /// </summary>
        /// <param name="url">需要提交的url</param>
        /// <param name="token"></param>
        /// <param name="nos">设备编码</param>
        /// <param name="HBegin">开始时间</param>
        /// <param name="HEnd">结束时间</param>
        /// <returns></returns>          

        public async Task<JsonEquipmentData_KB> FindDevicePropCalc(string url, string token, string nos, string HBegin, string HEnd)
        {
            // Sends nos as one deviceNo string together with a fixed list of property ids and the
            // begin and end times.
            var stringJson = "{\"token\":\"" + token + "\",\"deviceNo\":\"" + nos + "\",\"propIds\":[606,173,469,470],\"beginTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");

            string urls = url + EquipmentType_KB.FindDevicePropCalc;
            CustomWriteLog("获取不良数，合数数，可疑数 总数：'" + urls + "' 参数值： '" + MaskToken(stringJson, token) + "'",
                     DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // Posted through EquipmentList, so a failure shows a message box and returns the
            // default object.
            JsonEquipmentData_KB jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// 设备状态
        /// </summary>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <param name="nos">设备编码</param>
        /// <returns></returns>
        public async Task<JsonEquipmentData_KB> FindDeviceStatusByNos(string url, string token, string nos)
        {
            // Turns a comma list into quoted JSON items: "A,B" becomes A","B, then "A","B", and
            // the body holds "nos":["A","B"]. An empty list gives [""].
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            var stringJson = "{\"token\":\"" + token + "\",\"nos\":[" + nos + "]}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_KB.FindDeviceStatusByNos;
            CustomWriteLog("设备运行状态：'" + urls + "' 参数值： '" + MaskToken(stringJson, token) + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData_KB jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }


        /// <summary>
        /// 生产数量
        /// </summary>
        /// <param name="url">需要提交的url</param>
        /// <param name="token"></param>
        /// <param name="nos">设备编码</param>
        /// <param name="HBegin">开始时间</param>
        /// <param name="HEnd">结束时间</param>
        /// <returns></returns>             
        public async Task<JsonEquipmentData_KB> FindProdByNosAndTime(string url, string token, string nos, string HBegin, string HEnd)
        {
            // Builds the nos array the same way and adds startTime and endTime. timer_Tick passes
            // one device per call, while Time_CLHB_Tick passes one device per work-order row.
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            var stringJson = "{\"token\":\"" + token + "\",\"nos\":[" + nos + "],\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_KB.FindProdByNosAndTime;
            CustomWriteLog("设备时间段产量：'" + urls + "' 参数值： '" + MaskToken(stringJson, token) + "'",
                     DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData_KB jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }
        /// <summary>
        ///  查看运行时间的
        /// </summary>
        /// <param name="url">需要提交的url</param>
        /// <param name="token"></param>
        /// <param name="nos">设备编码</param>
        /// <param name="HBegin">开始时间</param>
        /// <param name="HEnd">结束时间</param>
        /// <returns></returns>             
        public async Task<JsonResult_KB> FindDeviceStatusTimeByNo(string url, string token, string nos, string HBegin, string HEnd)
        {
            // Here the number is sent as a single JSON string, not an array. A single number A
            // gives "no":"A".
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            var stringJson = "{\"token\":\"" + token + "\",\"no\":" + nos + ",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_KB.FindDeviceStatusTimeByNo;
            CustomWriteLog("设备运行时间接口：'" + urls + "' 参数值： '" + MaskToken(stringJson, token) + "'",
                     DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // Parsed by EquipResultList because the duration reply's data is one object with
            // onlineTime, offlineTime, standbyTime and runTime.
            JsonResult_KB jsonResult = await EquipResultList(urls, postData, "POST");
            return jsonResult;
        }
        /// <summary>
        ///  运行状态
        /// </summary>
        /// <param name="url">需要提交的url</param>
        /// <param name="token"></param>
        /// <param name="nos">设备编码</param>
        /// <param name="HBegin">开始时间</param>
        /// <param name="HEnd">结束时间</param>
        /// <returns></returns>             
        public async Task<JsonResult_KB> FindDeviceStatusTimeByNosAndOperationMode(string url, string token, string nos, string HBegin, string HEnd)
        {
            // Builds the same body as FindDeviceStatusTimeByNo but posts it to a different
            // endpoint.
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            var stringJson = "{\"token\":\"" + token + "\",\"no\":" + nos + ",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_KB.FindDeviceStatusTimeByNosAndOperationMode;
            CustomWriteLog("注塑机的 开机接口：'" + urls + "' 参数值： '" + MaskToken(stringJson, token) + "'",
                     DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonResult_KB jsonResult = await EquipResultList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// 日志中隐藏token
        /// </summary>
        private static string MaskToken(string text, string token)
        {
            // An empty text or token is returned unchanged. Otherwise every occurrence of the
            // token in the text becomes ***.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(token))
                return text;
            return text.Replace(token, "***");
        }


        /// <summary>
        /// 自定义写日志方法
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="FileName">年月日 ，2017-06-29</param>
        /// <param name="filePath">日志保存根目录</param>
        /// <param name="isAppend">true追加false覆盖</param>
        public static void CustomWriteLog(object obj, string FileName, string filePath = "Vlog", bool isAppend = true)
        {
            // All errors, including a locked or unwritable file, are swallowed, so a logging
            // failure never stops a collection run.
            try
            {
                // The static lock stops the timers' overlapping async runs, or several form
                // instances, from writing the same file at once.
                lock (lockObj)
                {
                    // FileName is normally today's yyyy-MM-dd, so each day gets its own file, such
                    // as Vlog\2017-06-29.txt under the application folder.
                    filePath = $"{filePath}\\{FileName}.txt";
                    //获取系统当前目录 加上路径
                    filePath = AppDomain.CurrentDomain.BaseDirectory + filePath;
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    var fileExists = File.Exists(filePath);
                    // Creates the file and closes the handle at once, so the StreamWriter below
                    // can open it.
                    if (!fileExists)
                        File.Create(filePath).Close();
                    // With isAppend false the file is overwritten. Every call shown passes true or
                    // relies on the default of true.
                    using (var stream = new StreamWriter(filePath, isAppend))
                    {
                        // Puts a blank line before each new entry in an existing file, so entries
                        // are separated by empty lines.
                        if (fileExists && isAppend)
                            stream.WriteLine();

                        // Strings are written as they are, and any other object is serialized to
                        // JSON first.
                        var str = obj is string ? obj : JsonConvert.SerializeObject(obj);
                        // Each entry is prefixed with DateTime.Now in the current culture's
                        // default format.
                        stream.WriteLine(string.Format("{0} {1}", DateTime.Now, str));
                    }
                }
            }
            catch (Exception)
            { }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components stops and releases both timers along with the other
            // container-owned parts.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the layout and the two timers: timer at 60,000 ms, which is 60 seconds, and
        /// Time_CLHB at 300,000 ms, which is five minutes. Both are enabled here, and the closing
        /// handler is attached.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            btnWB = new Button();
            timer = new Timer(components);
            Time_CLHB = new Timer(components);
            label6 = new Label();
            this.SuspendLayout();
            // 
            // btnWB
            // 
            btnWB.Location = new Point(139, 94);
            btnWB.Margin = new Padding(3, 2, 3, 2);
            btnWB.Name = "btnWB";
            btnWB.Size = new Size(129, 47);
            btnWB.TabIndex = 15;
            btnWB.Text = "设备数采中";
            btnWB.UseVisualStyleBackColor = true;
            btnWB.Click += new EventHandler(btnWB_Click);
            // 
            // timer
            // 
            timer.Enabled = true;
            timer.Interval = 60000;
            timer.Tick += new EventHandler(timer_Tick);
            // 
            // Time_CLHB
            // 
            Time_CLHB.Enabled = true;
            Time_CLHB.Interval = 300000;
            Time_CLHB.Tick += new EventHandler(Time_CLHB_Tick);
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(42, 18);
            label6.Name = "label6";
            label6.Size = new Size(0, 15);
            label6.TabIndex = 31;
            // 
            // EquipmentCollectionForm_KB
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(445, 251);
            this.Controls.Add(label6);
            this.Controls.Add(btnWB);
            this.Margin = new Padding(3, 2, 3, 2);
            this.Name = "EquipmentCollectionForm_KB";
            this.Text = "设备数据采集";
            this.FormClosing += new FormClosingEventHandler(EquipmentCollectionForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
