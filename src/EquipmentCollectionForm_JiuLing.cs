/*
 * Pulls readings from an HTTP device-monitoring service and writes them into SQL tables through
 * DBHelper, driven by two form timers. Each minute, timer_Tick logs in for a token.
 * SaveInjectionMoldingMachine then gathers several kinds of data: the device list, parameter
 * samples and output counts for the window from TimeDate to the current minute, today's status
 * durations, current status, and material numbers read from SQL. Every item is appended to one
 * JSON string, which DataSave parses back and inserts row by row. Every five minutes,
 * Time_CLHB_Tick logs in again and posts output reports through stored procedures. The HTTP
 * helpers show a message box on failure and return an empty object, so callers test code or data
 * before reading further.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EquipmentCollectionForm
{
    public partial class EquipmentCollectionForm_JiuLing : Form
    {
        //创建一个锁
        private static readonly object lockObj = new object();
        json objJsonResult = new json();
        DataTable dt = new DataTable();
        /// <summary>
        /// Shared database helper for this form; the collection cycle, DataSave and the report
        /// timer all run their SQL through it.
        /// </summary>
        public DBHelper oCN = new DBHelper();
        public EquipmentCollectionForm_JiuLing()
        {
            // Both timers are created with Enabled set to true here, so ticks start once the
            // form's message loop runs and need no further start call.
            InitializeComponent();
        }

        /// <summary>
        /// The button only shows a notice and takes no part in collection.
        /// </summary>
        private void btnWB_Click(object sender, EventArgs e)
        {
            MessageBox.Show("数据读取中...", "操作提示");
        }
        /// <summary>
        /// Start of the next collection window, in "yyyy-MM-dd HH:mm:00" form. It stays empty until
        /// the first cycle and is then moved forward to each finished cycle's end minute.
        /// </summary>
        public string TimeDate = "";
        /// <summary>
        /// 采集是否正在执行
        /// </summary>
        private bool _isCollecting = false;
        /// <summary>
        /// Runs every 60 s on the UI thread. The handler returns at its first await, so a new tick
        /// can come while the previous cycle is still waiting on the service; such a tick returns
        /// at once, so that two cycles never read the same TimeDate window.
        /// </summary>
        private async void timer_Tick(object sender, EventArgs e)
        {
            if (_isCollecting)
            {
                return;
            }
            _isCollecting = true;
            try
            {
                // Base service address, read from the sUrl key of Config/SQLAPI.config under the
                // application directory; every endpoint path below is appended to it.
                string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sUrl");

                // Login endpoint; its response carries the token that every later request in this
                // cycle sends in its body.
                string urls = Url + EquipmentType_JL.FindAccessToken;
                // 构建表单数据  
                var formData = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("userName", "admin"),
                    new KeyValuePair<string, string>("password", "YOUR_PASSWORD"),
                });

                // 发送POST请求并获取响应
                JsonResult_JL jsonResult = await getUrl(urls, formData);
                // A failed login has shown its message; nothing is collected this minute.
                if (jsonResult?.data == null)
                {
                    return;
                }

                // Seconds are forced to 00, so the window ends on a minute boundary; for example
                // 10:42:34 becomes 10:42:00.
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");

                await SaveInjectionMoldingMachine(jsonResult.data.token, Url, time);
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed login and any
                // exception, so a later tick can start a new cycle.
                _isCollecting = false;
            }
        }

        /// <summary>
        /// Builds one batch of rows for the window TimeDate..time and saves it. The order of steps
        /// matters: device numbers feed the parameter and status calls, status rows depend on
        /// whether parameter data arrived, and TimeDate advances only after DataSave returns.
        /// </summary>
        public async Task SaveInjectionMoldingMachine(string token, string Url, string time)
        {
            if (TimeDate == "")
            {
                // On the first cycle the start is set to the current minute, which normally equals
                // time, so the first window is empty in length.
                TimeDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
            }


            // A failed request returns an empty object whose code is null, so it also lands in the
            // error branch below and TimeDate is left unchanged; the next cycle then covers the
            // longer span.
            JsonEquipmentData_JL jsonResult = await FindDeviceList(Url, token);
            if (jsonResult.code != "0")
            {
                MessageBox.Show("设备列表报错:" + jsonResult.message); 
                return;
            }
            string nos = "";
            //循环节点
            for (int i = 0; i < jsonResult.data.Count; i++)
            {
                // Device numbers are joined with commas, e.g. JS_ZS_9 and JL_605 give
                // "JS_ZS_9,JL_605".
                nos += jsonResult.data[i].no + ",";
            }
            // Drops the trailing comma. An empty device list leaves an empty string.
            nos = nos.TrimEnd(',');

            JsonEquipmentData_JL jsonEquipment = await FindAllDevicePropsDetailByTimeRange(Url, token, nos, TimeDate, time);

            // Rows are written as JSON text, each object followed by a comma. The string is closed
            // after the last section and parsed back in DataSave.
            string JsonData = "{\"data\":[";

            if (jsonEquipment == null)
            {
                CustomWriteLog("jsonEquipment对象为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            if (jsonEquipment == null || jsonEquipment.data == null)
            {
                CustomWriteLog("data属性为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            else
            {
                // Log entry recording how many devices returned parameter data.
                CustomWriteLog("开始循环工艺参数总数为：'" + jsonEquipment.data.Count + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);


                for (int i = 0; i < jsonEquipment.data.Count; i++)
                {
                    for (int j = 0; j < jsonEquipment.data[i].props.Count; j++)
                    {
                        for (int k = 0; k < jsonEquipment.data[i].props[j].datas.Count; k++)
                        {
                            // One row for each sample. HDate comes from the sample's createTime,
                            // the name from propName, HResult from value and the source from
                            // deviceNo, with HCount fixed at 1.
                            JsonData += "{\"HDate\":\"" + jsonEquipment.data[i].props[j].datas[k].createTime + "\",\"HTechParamName\":\"" + jsonEquipment.data[i].props[j].propName + "\",\"HResult\":\"" + jsonEquipment.data[i].props[j].datas[k].value + "\",\"HCount\":1,\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                        }
                    }
                    // Output count for this single device over the same window. It is written as
                    // HCount with HResult "OK", stamped with the cycle time.
                    // A failed output request (its message shown) gives no output row.
                    JsonEquipmentData_JL data = await FindProdByNosAndTime(Url, token, jsonEquipment.data[i].deviceNo, TimeDate, time);

                    for (int j = 0; data.data != null && j < data.data.Count; j++)
                    {
                        JsonData += "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"生产数量\",\"HResult\":\"OK\",\"HCount\":" + data.data[j].prod + ",\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                    }
                }
            }
            // Numbered log markers ("02", "03", "04") trace how far a cycle got in the daily Vlog
            // file.
            CustomWriteLog("02", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // Current status for every listed device. The comma list is turned into a JSON array
            // inside FindDeviceStatusByNos.
            JsonEquipmentData_JL EquipmentStaus = await FindDeviceStatusByNos(Url, token, nos);
            if (EquipmentStaus == null)
            {
                CustomWriteLog("EquipmentStaus对象为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            if (EquipmentStaus == null || EquipmentStaus.data == null)
            {
                CustomWriteLog("data属性为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            else
            {
                for (int i = 0; i < EquipmentStaus.data.Count; i++)
                {
                    CustomWriteLog(EquipmentStaus.data[i].no, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    // Only numbers containing one of these substrings, anywhere in the string, get
                    // the four duration rows; all devices still get a status row below.
                    if (EquipmentStaus.data[i].no.Contains("JS_MZ_")
                                            || EquipmentStaus.data[i].no.Contains("JS_LS_")
                                            || EquipmentStaus.data[i].no.Contains("JL_E_")
                                            || EquipmentStaus.data[i].no.Contains("JL_")
                                            || EquipmentStaus.data[i].no.Contains("JL_A_")
                                            || EquipmentStaus.data[i].no.Contains("JL_B_")
                                            || EquipmentStaus.data[i].no.Contains("JL_3_")
                                            || EquipmentStaus.data[i].no.Contains("JL_2_")
                                            || EquipmentStaus.data[i].no.Contains("JL_1_")
                                            || EquipmentStaus.data[i].no.Contains("JS_RX_")
                                            || EquipmentStaus.data[i].no.Contains("JS_ZS_")
                                            || EquipmentStaus.data[i].no.Contains("JS_YL_")
                                            || EquipmentStaus.data[i].no.Contains("JS_HX_")
                                            || EquipmentStaus.data[i].no.Contains("JS_LS_30_")
                                            || EquipmentStaus.data[i].no.Contains("JS_M2_")
                                            )
                    {
                        // The duration window runs from midnight today to the current minute.
                        string HBegDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                        string HEndDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                        // When adding one minute moves into the next day, the end is moved forward
                        // as well. At 23:59 this gives the next day's 00:00:00; at any other
                        // minute the end is left as it is.
                        if (DateTime.Parse(HEndDate).AddMinutes(1).ToString("yyyy-MM-dd") != DateTime.Parse(HEndDate).ToString("yyyy-MM-dd"))
                        {
                            HEndDate = DateTime.Parse(HEndDate).AddMinutes(1).ToString("yyyy-MM-dd HH:mm:00");
                        }
                        JsonResult_JL HEqDate = await FindDeviceStatusTimeByNo(Url, token, EquipmentStaus.data[i].no, HBegDate, HEndDate);
                        // A failed duration request (its message shown) gives no duration rows.
                        if (HEqDate?.data != null)
                        {
                            // Each duration is divided by 3600 and printed with two decimals; for
                            // example 5400 becomes "1.50". The same arithmetic applies to the
                            // three rows below.
                            JsonData += "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"开机时长\",\"HResult\":\"" + ((float)(HEqDate.data.onlineTime / 60 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                            JsonData += "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"关机时长\",\"HResult\":\"" + ((float)(HEqDate.data.offlineTime / 60 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                            JsonData += "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"停机时长\",\"HResult\":\"" + ((float)(HEqDate.data.standbyTime / 60 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                            JsonData += "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"运行时长\",\"HResult\":\"" + ((float)(HEqDate.data.runTime / 60 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                        }
                    }

                    // Status codes -1 and 1 to 4 map to text labels. Any other code leaves an
                    // empty HResult.
                    string staus = "";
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
                        default:
                            break;
                    }

                    // HCount on the status row is 1 only when the parameter call returned a
                    // non-empty device list; it is 0 when that call failed or returned no devices.
                    if (jsonEquipment == null || jsonEquipment.data == null)
                    {
                        JsonData += "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" + staus + "\",\"HCount\":0,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                    }
                    else if (jsonEquipment.data.Count > 0)
                    {
                        JsonData += "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" + staus + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                    }
                    else
                    {
                        JsonData += "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" + staus + "\",\"HCount\":0,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                    }
                }
            }

            CustomWriteLog("03", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            //查询
            DataSet datable = oCN.RunProcReturn("select m.HNumber,eq.HEquipFileNo from Sc_ICMOBillStatus_Tmp a\r\n                                            inner join Gy_EquipFileBillMain eq on a.HSourceID = eq.HSourceID\r\n                                            inner join Gy_Material m on a.HMaterID = m.HItemID\r\n                                            where a.HICMOStatus = '1' ", "Sc_ICMOBillStatus_Tmp");
            if (datable.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < datable.Tables[0].Rows.Count; i++)
                {
                    string HSourceCode = datable.Tables[0].Rows[i]["HEquipFileNo"].ToString();
                    string HNumber = datable.Tables[0].Rows[i]["HNumber"].ToString();
                    // DateTime.Now is concatenated with its default current-culture format here,
                    // not the fixed pattern used by the other rows.
                    JsonData += "{\"HDate\":\"" + DateTime.Now + "\",\"HTechParamName\":\"物料代码\",\"HResult\":\"" + HNumber + "\",\"HCount\":1,\"HSourceCode\":\"" + HSourceCode + "\"},";
                }
            }

            CustomWriteLog("04", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // Removes the comma after the last row so the string closes as valid JSON; with no row
            // the opening '[' stays and the list is empty.
            JsonData = JsonData.TrimEnd(',');
            JsonData += "]}";
            CustomWriteLog("结束所有", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            DataSave(JsonData);
            // TimeDate was filled at the top of this method, so this always runs. It moves the
            // next window's start to this cycle's end minute.
            if (TimeDate != "")
            {
                TimeDate = time;
            }
        }
        /// <summary>
        /// Parses the batch built by SaveInjectionMoldingMachine and inserts one temp-table row per
        /// object. A batch of "{\"data\":[]}" inserts nothing.
        /// </summary>
        public void DataSave(string JsonData)
        {

            JsonEquipmentData_JL jsonEquipmentData = JsonConvert.DeserializeObject<JsonEquipmentData_JL>(JsonData);

            for (int i = 0; i < jsonEquipmentData.data.Count; i++)
            {
                // HDate is filled by getdate() on the server, while the row's own date string goes
                // to HCreateTime. Text values pass through SqlText and HCount through SqlNumber.
                // HProcNumber is never set by the builder, so it is null and goes in as an empty
                // string.
                oCN.RunProc("insert into Sb_EquipMentCollectionTechParam_Temp(HDate,HSourceCode,HTechParamID,HTechParamName,HCount\r\n                ,HCreateTime,HResult,HProcNumber,HFlag)\r\n                values(getdate(),'" + SqlText(jsonEquipmentData.data[i].HSourceCode) + "',0,'" + SqlText(jsonEquipmentData.data[i].HTechParamName) + "'," + SqlNumber(jsonEquipmentData.data[i].HCount) + ",'" + SqlText(jsonEquipmentData.data[i].HDate) + "','" + SqlText(jsonEquipmentData.data[i].HResult) + "','" + SqlText(jsonEquipmentData.data[i].HProcNumber) + "',0)");
            }
            
        }

        /// <summary>
        /// SQL字符串转义（单引号加倍）
        /// </summary>
        private static string SqlText(string value)
        {
            // Null becomes an empty string. Each quote is doubled, so O'Neil becomes O''Neil and
            // survives inside a quoted SQL literal.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// SQL数值校验，非数值时按0处理
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            // Returns the trimmed input only when it parses as an invariant-culture decimal. For
            // example "1181.0" stays, while "1,181", "abc" and null all give "0".
            return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? value.Trim() : "0";
        }

        /// <summary>
        /// Fires every 300000 ms, as set in the designer. It logs in and lists devices, and a
        /// stored procedure returns one row per pending report. Each row's device output since that
        /// row's date is then queried and reported.
        /// </summary>
        private async void Time_CLHB_Tick(object sender, EventArgs e)
        {

            string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sUrl");

            string urls = Url + EquipmentType_JL.FindAccessToken;

            // 构建表单数据  
            var formData = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("userName", "admin"), 
                new KeyValuePair<string, string>("password", "YOUR_PASSWORD")
            });

            // 发送POST请求并获取响应
            JsonResult_JL jsonResult = await getUrl(urls, formData);
            // A failed login has shown its message; nothing is reported this time.
            if (jsonResult?.data == null)
            {
                return;
            }

            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string token = jsonResult.data.token;

            JsonEquipmentData_JL jsonEquipment = await FindDeviceList(Url, token);
            if (jsonEquipment.code != "0")
            {
                MessageBox.Show("设备列表报错:" + jsonEquipment.message);
                return;
            }
            string nos = "";
            //循环节点
            for (int i = 0; i < jsonEquipment.data.Count; i++)
            {
                // Each number is escaped twice and wrapped in doubled quotes because the list
                // itself sits inside a quoted literal. For example JS_ZS_9 becomes ''JS_ZS_9'',
                // and the procedure receives 'JS_ZS_9'.
                nos += "''" + SqlText(SqlText(jsonEquipment.data[i].no)) + "'',";
            }
            nos = nos.TrimEnd(',');

            CustomWriteLog("产量汇报单，设备编码：'" + nos + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

            // The whole comma-joined list is passed as a single string argument.
            DataSet ds = oCN.RunProcReturn("exec h_p_Sc_TimeICMOReporList '" + nos + "'", "h_p_Sc_TimeICMOReporList");

            if (ds.Tables[0].Rows.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // nos is reused to hold just this row's device number for the output query.
                    nos = dt.Rows[i]["设备编码"].ToString();
                    string HICMInterID = dt.Rows[i]["HInterID"].ToString();
                    // The report window starts at the row's 日期 value, parsed with the current
                    // culture and reformatted, and ends now.
                    string HBegDate = DateTime.Parse(dt.Rows[i]["日期"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    string HEndDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    jsonEquipment = await FindProdByNosAndTime(Url, token, nos, HBegDate, HEndDate);
                    // Only the first element of data is read. A report is added only for a
                    // positive count, so zero output, a failed request or an empty list writes
                    // nothing.
                    if (jsonEquipment.data != null && jsonEquipment.data.Count > 0 && decimal.Parse(jsonEquipment.data[0].prod) > 0)
                    {
                        // Adds the report with the row's HInterID, the checked count and the end
                        // time. The log line that follows records the raw prod text.
                        oCN.RunProc("exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + SqlNumber(jsonEquipment.data[0].prod) + ",'" + HEndDate + "'");
                        CustomWriteLog("生成产量汇报单1：'exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + jsonEquipment.data[0].prod + ",'" + HEndDate + "''", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }
                }
            }
        }

        private void EquipmentCollectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Choosing No cancels the close, so the timers keep running.
            if (MessageBox.Show("确定要关闭吗？", "确认", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                e.Cancel = true;
            }
        }

        #region getUrl 请求公共方法
        /// <summary>
        /// Any non-success status or failed request shows a message box and returns an empty
        /// JsonResult_JL whose data is null, so callers check data before reading data.token.
        /// </summary>
        public async Task<JsonResult_JL> getUrl(string url, FormUrlEncodedContent formData)
        {
            // A new client is created for each call and disposed when the call ends.
            using (var client = new HttpClient())
            {
                string responseBody;
                // Returned unchanged on any failure, so data stays null.
                JsonResult_JL jsonResult = new JsonResult_JL();
                try
                {
                    // 发送POST请求并获取响应  
                    HttpResponseMessage response = await client.PostAsync(url, formData);
                    if (response.IsSuccessStatusCode)
                    {
                        // 读取内容为字符流  
                        responseBody = await response.Content.ReadAsStringAsync();
                        jsonResult = JsonConvert.DeserializeObject<JsonResult_JL>(responseBody);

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
        /// 设备列表请求url方法
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public async Task<JsonEquipmentData_JL> EquipmentList(string url, StringContent postData, string Type)
        {
            // On failure this returns a new JsonEquipmentData_JL whose code and data are null.
            // FindDeviceList's caller reads code, and the others read data.
            using (var client = new HttpClient())
            {
                JsonEquipmentData_JL jsonResult = new JsonEquipmentData_JL();
                try
                {

                    HttpResponseMessage response;
                    // 发送POST请求  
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
                        jsonResult = JsonConvert.DeserializeObject<JsonEquipmentData_JL>(responseBody);
                    }
                    else
                    {
                        // The message includes the status, the URL and the current time.
                        MessageBox.Show($"请求失败：{response.StatusCode} - {url} - 当前时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}");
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
        /// Same flow as EquipmentList, but parses the single-object response shape used for the
        /// duration endpoints.
        /// </summary>
        public async Task<JsonResult_JL> EquipResultList(string url, StringContent postData, string Type)
        {
            using (var client = new HttpClient())
            {
                JsonResult_JL jsonResult = new JsonResult_JL();
                try
                {

                    HttpResponseMessage response;
                    // 发送POST请求  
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
                        jsonResult = JsonConvert.DeserializeObject<JsonResult_JL>(responseBody);
                    }
                    else
                    {
                        MessageBox.Show($"请求失败：{response.StatusCode} - {url} - 当前时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("请求报错:" + ex.Message);
                }
                return jsonResult;
            }
        }
        #endregion
        public async Task<JsonEquipmentData_JL> FindDeviceList(string url, string token)
        {
            // The endpoint path comes from EquipmentType_JL and is appended to the configured base
            // address.
            string urls = url + EquipmentType_JL.FindDeviceList;
            CustomWriteLog("设备列表接口：'" + urls + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // 构建一个字符串，表示要发送的JSON数据  
            string stringJson = "{\"token\":\"" + token + "\"}";

            StringContent postData = new StringContent(stringJson, Encoding.UTF8, "application/json");

            JsonEquipmentData_JL jsonResult = await EquipmentList(urls, postData, "POST");

            return jsonResult;

        }
        public async Task<JsonEquipmentData_JL> FindAllDevicePropsDetailByTimeRange(string url, string token, string nos, string HBegin, string HEnd)
        {
            // basePropIds from the config is wrapped into a JSON array; for example "28,29"
            // becomes [28,29].
            string basePropIds = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "basePropIds");
            basePropIds = "[" + basePropIds + "]";
            nos = nos.Replace(",", "\",\"");
            // The request body carries the token, the window start and end, and the property id
            // array.
            string stringJson = "{\"token\":\"" + token + "\",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\",\"basePropIds\":" + basePropIds + "}";
            string urls = url + EquipmentType_JL.FindAllDevicePropsDetailByTimeRange;
            CustomWriteLog("工艺参数接口：'" + urls + "' 参数值： '" + stringJson + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            StringContent postData = new StringContent(stringJson, Encoding.UTF8, "application/json");

            JsonEquipmentData_JL jsonEquipment = await EquipmentList(urls, postData, "POST");

            return jsonEquipment;

        }
        public async Task<JsonEquipmentData_JL> FindDevicePropCalc(string url, string token, string nos, string HBegin, string HEnd)
        {

            // deviceNo is sent as one string and propIds as a fixed list in the body.
            string stringJson = "{\"token\":\"" + token + "\",\"deviceNo\":\"" + nos + "\",\"propIds\":[606,173,469,470],\"beginTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            StringContent postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_JL.FindDevicePropCalc;
            CustomWriteLog("获取不良数，合数数，可疑数 总数：'" + urls + "' 参数值： '" + stringJson + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData_JL jsonResult = await EquipmentList(urls, postData, "POST");

            return jsonResult;


        }

        public async Task<JsonEquipmentData_JL> FindDeviceStatusByNos(string url, string token, string nos)
        {
            // Turns "A,B" into "\"A\",\"B\"", which becomes the array ["A","B"]. An empty list
            // gives [""].
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";

            string stringJson = "{\"token\":\"" + token + "\",\"nos\":[" + nos + "]}";
            StringContent postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_JL.FindDeviceStatusByNos;
            CustomWriteLog("设备运行状态：'" + urls + "' 参数值： '" + stringJson + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData_JL jsonResult = await EquipmentList(urls, postData, "POST");

            return jsonResult;


        }
        public async Task<JsonEquipmentData_JL> FindProdByNosAndTime(string url, string token, string nos, string HBegin, string HEnd)
        {
            // Same quoting as FindDeviceStatusByNos. A single device such as JL_605 gives
            // ["JL_605"].
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";

            string stringJson = "{\"token\":\"" + token + "\",\"nos\":[" + nos + "],\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            StringContent postData = new StringContent(stringJson, Encoding.UTF8, "application/json");

            string urls = url + EquipmentType_JL.FindProdByNosAndTime;
            CustomWriteLog("设备时间段产量：'" + urls + "' 参数值： '" + stringJson + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData_JL jsonResult = await EquipmentList(urls, postData, "POST");

            return jsonResult;
        }
        public async Task<JsonResult_JL> FindDeviceStatusTimeByNo(string url, string token, string nos, string HBegin, string HEnd)
        {
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            // no is sent as a single JSON string, not as an array.
            string stringJson = "{\"token\":\"" + token + "\",\"no\":" + nos + ",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            StringContent postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_JL.FindDeviceStatusTimeByNo;
            CustomWriteLog("设备运行时间接口：'" + urls + "' 参数值： '" + stringJson + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonResult_JL jsonResult = await EquipResultList(urls, postData, "POST");

            return jsonResult;
        }

        public async Task<JsonResult_JL> FindDeviceStatusTimeByNosAndOperationMode(string url, string token, string nos, string HBegin, string HEnd)
        {
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            // The body has the same shape as in FindDeviceStatusTimeByNo; only the endpoint
            // differs.
            string stringJson = "{\"token\":\"" + token + "\",\"no\":" + nos + ",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            StringContent postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType_JL.FindDeviceStatusTimeByNosAndOperationMode;
            CustomWriteLog("注塑机的 开机接口：'" + urls + "' 参数值： '" + stringJson + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonResult_JL jsonResult = await EquipResultList(urls, postData, "POST");

            return jsonResult;
        }

        /// <summary>
        /// 自定义日志方法
        /// </summary>
        /// <param name="obj">日志内容（支持任意类型数据）</param>
        /// <param name="FileName">日志文件名</param>
        /// <param name="filePath">日志文件目录</param>
        /// <param name="isAppend">是否追加（默认true，否则覆盖）</param>
        public static void CustomWriteLog(object obj, string FileName, string filePath = "Vlog", bool isAppend = true)
        {
            // Any exception from the file system is swallowed, so logging never stops a collection
            // cycle.
            try
            {
                // The static lock serialises writers across all instances, so concurrent callers
                // do not collide on the same file.
                lock (lockObj)
                {
                    // filePath arrives as a directory name and becomes a full path. With the
                    // defaults used here, the result is <base>\Vlog\<yyyy-MM-dd>.txt, one file per
                    // day.
                    filePath += "\\" + FileName + ".txt";
                    filePath = AppDomain.CurrentDomain.BaseDirectory + filePath;

                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }

                    bool fileExists = File.Exists(filePath);
                    if (!fileExists)
                    {
                        // The file is created and closed first, so the writer below always opens
                        // an existing file.
                        File.Create(filePath).Close();
                    }

                    using (var sw = new StreamWriter(filePath, isAppend))
                    {
                        // A blank line separates entries only when appending to a file that
                        // existed before this call.
                        if (fileExists && isAppend)
                        {
                            sw.WriteLine(); // 两次日志之间间隔一空行
                        }
                        // Strings are written as they are; any other object is serialised to JSON
                        // first.
                        var content = obj is string ? obj : JsonConvert.SerializeObject(obj);
                        sw.WriteLine(string.Format("{0} {1}", DateTime.Now, content));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
    #region json修改前
    /// <summary>
    /// Shape of responses whose data is one object. Login reads data.token from it, and the
    /// duration call reads data.onlineTime and the related fields.
    /// </summary>
    public class JsonResult_JL
    {
        public string code { get; set; }
        public string message { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }

        public JsonData_JL data { get; set; }


        public JsonResult_JL() { }
    }
    /// <summary>
    /// Shape of list responses, and also the shape DataSave reads back from the built batch through
    /// data.
    /// </summary>
    public class JsonEquipmentData_JL
    {
        public string code { get; set; }
        public string message { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }
        public string deviceNo { get; set; }
        public string deviceName { get; set; }
        public string deviceStatus { get; set; }

        public List<JsonData_JL> data { get; set; }


        public JsonEquipmentData_JL() { }

    }
    /// <summary>
    /// Holds the fields of every endpoint's items in one class. Each response fills only its own
    /// fields, and the H* fields carry the rows built for DataSave.
    /// </summary>
    public class JsonData_JL
    {

        /// <summary>
        /// Read at the duration rows, where each of these four values is divided by 3600.
        /// </summary>
        public double onlineTime { get; set; } //16.066666
        public double offlineTime { get; set; } //23.850833333333334
        public double standbyTime { get; set; } //21.65861111111111
        public double runTime { get; set; } //2.408055555555556



        public string expirationTime { get; set; } //"2024-05-16 13:45:45"
        public string token { get; set; } //"eyJhbG..."
        public string deviceNo { get; set; } //"JL_605"
        public List<propsData_JL> props { get; set; } //[{"propName":"托模时间","datas":[{"value":1.5,"createTime":"2024-05-16 10:42:34","happenTime":"2024-05-16 10:00:00"}]},{"propName":"闭模费时","datas":[{"value":0,"createTime":"2024-05-16 10:42:34","happenTime":"2024-05-16 10:00:00"}]}]
        public string area { get; set; } //"1号厂房_一楼"
        public string no { get; set; } //"JS_ZS_9"
        public string name { get; set; } //"注塑设备9"
        public string status { get; set; } //"3"
        /// <summary>
        /// Kept as text. It is parsed with decimal.Parse before a report is made and checked with
        /// SqlNumber when inserted.
        /// </summary>
        public string prod { get; set; } //"1181.0"
        public string propName { get; set; } //"托模时间"
        public string basePropId { get; set; } //"28"
        public string value { get; set; } //0
        public string time { get; set; } //"2024-05-16 10:00:00"
        public int propId { get; set; } //622
        public double count { get; set; } //52
        public double min { get; set; } //0
        public double max { get; set; } //20.9
        public double avg { get; set; } //3.95
        public double sum { get; set; } //205.4
        public string createTime { get; set; } //"2024-05-16 10:42:34"
        public string happenTime { get; set; } //"2024-05-16 10:00:00"

        public string HDate { get; set; }
        public string HTechParamName { get; set; }
        public string HResult { get; set; }
        /// <summary>
        /// The built JSON writes HCount as a number, and Newtonsoft converts it into this string
        /// property when DataSave parses.
        /// </summary>
        public string HCount { get; set; }
        public string HSourceCode { get; set; }
        public string HProcNumber { get; set; }
    }
    /// <summary>
    /// One parameter name with its list of samples. Each sample's value and createTime become one
    /// row.
    /// </summary>
    public class propsData_JL
    {
        public string propName { get; set; }
        public List<JsonData_JL> datas { get; set; }
        public string basePropId { get; set; } //"28"
    }
    public class valueData_JL
    {
        public string beat { get; set; } //30
        public string type { get; set; } //"one"
    }

    #endregion
}
