/*
 * Collects equipment data from an HTTP API into SQL Server on two Windows Forms timers. The
 * one-minute tick takes the window from the persisted last collection time to now and splits it
 * into ten-minute batches when it exceeds one hour. For each batch it gets a token and device
 * list, then process parameters, production counts, statuses with run times and material codes,
 * each turned into CollectDataItem rows for BatchSaveToDatabaseAsync. _lastCollectionTime is saved
 * to a JSON file after each batch and tick, so a restart resumes from it. The five-minute tick,
 * skipped while _isCollecting is set, builds production reports through stored procedures.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;

namespace EquipmentCollectionForm
{
    /// <summary>
    /// The form has no collection controls beyond a button and an empty label; its two timers,
    /// enabled in InitializeComponent, drive the collection and report work, and the fields below
    /// are shared between their ticks and FormClosing.
    /// </summary>
    public class EquipmentCollectionForm_HZ : Form
    {
        /// <summary>
        /// Static, so every instance and every thread-pool task writing a log line takes the same
        /// lock; GetProductionDataAsync logs from up to five concurrent tasks, and the bulk save
        /// logs from a pool thread.
        /// </summary>
        private static readonly object lockObj = new object();
        private json objJsonResult = new json();
        private DataTable dt = new DataTable();
        /// <summary>
        /// Used for the material query, the row-by-row fallback inserts and both production-report
        /// stored procedures; the bulk save opens its own SqlConnection instead.
        /// </summary>
        public DBHelper oCN = new DBHelper();
        /// <summary>
        /// Text copy of the last collection time. On load it keeps full seconds; after a finished
        /// tick it holds endTimeStr, whose seconds are forced to 00, so an end at 10:37:42 is
        /// stored here as 10:37:00 while _lastCollectionTime keeps 10:37:42.
        /// </summary>
        public string TimeDate = "";

        private System.Windows.Forms.Button btnWB;
        private System.Windows.Forms.Timer Time_CLHB;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label label6;
        private System.ComponentModel.IContainer components = null;

        // 文件级别的变量 - 只受一个标志位控制
        private bool _isCollecting = false;
        /// <summary>
        /// Taken by timer_Tick only in its finally block, when the flag is cleared; the
        /// check-and-set at the start of the tick is done under _taskLock.
        /// </summary>
        private readonly object _collectingLock = new object();

        // 定时器锁定统一控制
        private readonly object _taskLock = new object();

        // 存储最后采集时间
        private readonly string _lastCollectTimeFile;
        /// <summary>
        /// Start of the next collection window. timer_Tick reads it as startTime,
        /// CollectDataInBatches advances it after each good batch, timer_Tick sets it to the tick's
        /// end time when collection returns without throwing, and SaveLastCollectTime persists it.
        /// </summary>
        private DateTime _lastCollectionTime;

        // 支持取消的标志
        private CancellationTokenSource _cts;

        // HttpClient 实例
        private static HttpClient _httpClient;

        /// <summary>
        /// Order matters: the shared client and _lastCollectTimeFile must be ready before
        /// LoadLastCollectTime runs, and the timers enabled by InitializeComponent only raise Tick
        /// once the message loop runs, by which time _lastCollectionTime is set. The HttpClient is
        /// static, so it is created by the first instance and reused by later ones.
        /// </summary>
        public EquipmentCollectionForm_HZ()
        {
            InitializeComponent();

            // 初始化HttpClient
            if (_httpClient == null)
            {
                // The 30-second timeout covers every request made through the shared client,
                // including each per-device production request, so a stalled endpoint costs at
                // most 30 seconds per call before that call throws.
                _httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(30)
                };
            }

            // 初始化文件路径
            _lastCollectTimeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "LastCollectTime.json");
            // Needs _lastCollectTimeFile from the line above, which is why it runs last; the file
            // lives in the Config folder beside the executable.
            LoadLastCollectTime();
        }

        /// <summary>
        /// 加载最后采集时间
        /// </summary>
        private void LoadLastCollectTime()
        {
            // Reads the JSON file into LastCollectTimeData and takes its LastCollectTime. If the
            // file is missing, the window starts one minute ago and the file is created at once;
            // if reading or parsing throws, including when the content deserializes to null and
            // data.LastCollectTime is read, the same one-minute default is used but nothing is
            // written, so the file stays as it was.
            try
            {
                if (File.Exists(_lastCollectTimeFile))
                {
                    string json = File.ReadAllText(_lastCollectTimeFile);
                    var data = JsonConvert.DeserializeObject<LastCollectTimeData>(json);
                    _lastCollectionTime = data.LastCollectTime;
                    TimeDate = _lastCollectionTime.ToString("yyyy-MM-dd HH:mm:ss");
                    CustomWriteLog($"加载最后采集时间: {_lastCollectionTime:yyyy-MM-dd HH:mm:ss}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                }
                else
                {
                    // Example: the form opens at 08:00:30, so the start is 07:59:30; the first
                    // tick about a minute later covers 07:59:30 to 08:01:30, which is under one
                    // hour and goes through CollectSingleBatch.
                    _lastCollectionTime = DateTime.Now.AddMinutes(-1);
                    TimeDate = _lastCollectionTime.ToString("yyyy-MM-dd HH:mm:ss");
                    SaveLastCollectTime();
                    CustomWriteLog($"创建最后采集时间文件: {_lastCollectTimeFile}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"加载最后采集时间失败: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                _lastCollectionTime = DateTime.Now.AddMinutes(-1);
                TimeDate = _lastCollectionTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// 保存最后采集时间
        /// </summary>
        private void SaveLastCollectTime()
        {
            // Writes the current _lastCollectionTime with the save time as LastUpdateTime,
            // creating the Config folder when absent. A failure is only logged: the in-memory time
            // has still moved on, so this run continues from it while a restart would resume from
            // the older value left in the file.
            try
            {
                var data = new LastCollectTimeData
                {
                    LastCollectTime = _lastCollectionTime,
                    LastUpdateTime = DateTime.Now
                };

                string json = JsonConvert.SerializeObject(data, Formatting.Indented);

                string dir = Path.GetDirectoryName(_lastCollectTimeFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                File.WriteAllText(_lastCollectTimeFile, json);
            }
            catch (Exception ex)
            {
                CustomWriteLog($"保存最后采集时间失败: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
        }

        /// <summary>
        /// Only shows a message box; the button does not start or stop collection, which runs on
        /// the timers alone.
        /// </summary>
        private void btnWB_Click(object sender, EventArgs e)
        {
            MessageBox.Show("数据读取中...", "操作提示");
        }

        /// <summary>
        /// 数据采集主方法（分批处理长时间跨度）
        /// </summary>
        private async void timer_Tick(object sender, EventArgs e)
        {
            // timer_Tick is async void on the UI thread, so the timer keeps firing every minute
            // while an earlier tick is still awaiting. Testing and setting _isCollecting inside
            // one lock makes a later tick return at once instead of starting a second collection
            // over the same window.
            lock (_taskLock)
            {
                if (_isCollecting)
                {
                    return;
                }
                _isCollecting = true;
            }

            try
            {
                // A new token source per tick; FormClosing cancels it, and CollectDataInBatches
                // checks it before each batch. The single-batch path does not look at it.
                _cts = new CancellationTokenSource();

                DateTime startTime = _lastCollectionTime;
                // endTime is captured once, so every batch of this tick stops at the same instant
                // even if collecting takes minutes; data arriving later falls into the next tick's
                // window.
                DateTime endTime = DateTime.Now;

                // Seconds are replaced by 00 only in this string, which is used for TimeDate; the
                // batches and _lastCollectionTime use the exact endTime.
                string endTimeStr = endTime.ToString("yyyy-MM-dd HH:mm:00");

                CustomWriteLog($"开始采集，时间范围: {startTime:yyyy-MM-dd HH:mm:ss} - {endTime:yyyy-MM-dd HH:mm:ss}",
                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                // 检查是否需要分批处理（超过1小时）
                TimeSpan duration = endTime - startTime;
                // More than one hour takes the batched path. Example: start 08:00, end 10:30 gives
                // 2.5 hours and fifteen ten-minute batches; a gap of exactly one hour, or the
                // usual one minute, goes through a single batch.
                if (duration.TotalHours > 1)
                {
                    // 分批处理
                    await CollectDataInBatches(startTime, endTime);
                }
                else
                {
                    // 单批处理
                    await CollectSingleBatch(startTime, endTime);
                }

                // 采集完成后更新最后采集时间
                _lastCollectionTime = endTime;
                // Reached only when collection returned without throwing; the saved time then
                // becomes the end of this window.
                TimeDate = endTimeStr;
                SaveLastCollectTime();
                CustomWriteLog($"采集完成: {startTime:yyyy-MM-dd HH:mm:ss} - {endTime:yyyy-MM-dd HH:mm:ss}",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            catch (Exception ex)
            {
                // A thrown batch skips the update above. In the batched path _lastCollectionTime
                // already points at the end of the last good batch, so the next tick resumes
                // there; in the single-batch path it is unchanged and the whole window, extended
                // to the new current time, is tried again.
                CustomWriteLog($"采集失败: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            finally
            {
                // Clearing the flag in finally means a failed tick still frees the next one; if it
                // stayed set, every later tick would return at the check and Time_CLHB_Tick would
                // keep skipping.
                lock (_collectingLock)
                {
                    _isCollecting = false;
                }
                // Disposed and set to null so that FormClosing's _cts?.Cancel() does nothing when
                // no tick is running.
                _cts?.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// 分批采集数据（处理长时间跨度）
        /// </summary>
        private async Task CollectDataInBatches(DateTime startTime, DateTime endTime)
        {
            // Walks the window in ten-minute steps, clamping the last step to endTime. Example:
            // 08:00 to 09:25 gives eight full batches and a final 09:20 to 09:25 batch. Each batch
            // is awaited before the next starts.
            CustomWriteLog($"开始分批采集，时间范围: {startTime:yyyy-MM-dd HH:mm:ss} - {endTime:yyyy-MM-dd HH:mm:ss}",
                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

            // 每批采集10分钟数据
            TimeSpan batchInterval = TimeSpan.FromMinutes(10);
            DateTime currentStart = startTime;

            while (currentStart < endTime)
            {
                // Cancellation is checked only here, before a batch starts; a batch already
                // running finishes first, and breaking out returns normally to timer_Tick.
                if (_cts != null && _cts.Token.IsCancellationRequested)
                {
                    break;
                }

                DateTime currentEnd = currentStart.Add(batchInterval);
                if (currentEnd > endTime) currentEnd = endTime;

                try
                {
                    await CollectSingleBatch(currentStart, currentEnd);

                    // Saving after each batch keeps progress if a later batch fails or the program
                    // stops: the next start is this batch's end, not the tick's start.
                    _lastCollectionTime = currentEnd;
                    SaveLastCollectTime();

                    // 批次间延迟
                    await Task.Delay(100);
                }
                catch (Exception ex)
                {
                    CustomWriteLog($"批次采集失败 {currentStart:HH:mm:ss}-{currentEnd:HH:mm:ss}: {ex.Message}",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    // Rethrowing stops the loop, so the remaining batches are left to the next
                    // tick, which starts from the end of the last batch saved above.
                    throw;
                }

                currentStart = currentEnd;
            }
        }

        /// <summary>
        /// 单批采集数据
        /// </summary>
        private async Task CollectSingleBatch(DateTime startTime, DateTime endTime)
        {
            // Gets a fresh token and device list for each batch, then runs four collection steps
            // in order. Only a missing URL, token or device list throws and fails the batch.
            // Process-parameter errors are caught here, and the production, status and material
            // steps catch their own, so the batch counts as done even when those steps save
            // nothing.
            string startTimeStr = startTime.ToString("yyyy-MM-dd HH:mm:ss");
            string endTimeStr = endTime.ToString("yyyy-MM-dd HH:mm:ss");

            // 1. 获取URL配置
            string url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sUrl");
            // An empty sUrl throws, failing this batch so its window is kept for the next tick.
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("URL配置为空");
            }

            // Removes trailing slashes so that appending paths that begin with "/api/" gives a
            // single slash.
            url = url.TrimEnd('/');
            CustomWriteLog("开始采集，URL: " + url + ", 时间范围: " + startTimeStr + " - " + endTimeStr,
                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

            // 2. 获取Token
            string token = await GetTokenAsync(url);
            // GetTokenAsync returns null rather than throwing on every failure, so this check
            // turns those failures into a failed batch.
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("获取Token失败");
            }
            CustomWriteLog("获取Token成功", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

            // 3. 获取设备列表
            List<JsonData_HZ> deviceList = await GetDeviceListAsync(url, token);
            // A failed request gives null and fails the batch, so the caller keeps this window for
            // the next tick. With no devices the window is treated as done: the method returns
            // normally, so the caller still advances the last collection time past this window.
            if (deviceList == null)
            {
                throw new Exception("获取设备列表失败");
            }
            if (deviceList.Count == 0)
            {
                CustomWriteLog("设备列表为空，终止本次采集", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                return;
            }
            CustomWriteLog($"获取到设备列表，共{deviceList.Count}个设备", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

            // 4. 批量获取工艺参数（时间范围）
            try
            {
                // GetAllTechnicalParametersAsync logs and rethrows its errors; catching them here
                // lets production, status and material collection still run for this window.
                await GetAllTechnicalParametersAsync(url, token, deviceList, startTimeStr, endTimeStr);
            }
            catch (Exception ex)
            {
                CustomWriteLog($"获取工艺参数失败，继续其他采集: {ex.Message}",
                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }

            // 5. 获取生产数量
            await GetProductionDataAsync(url, token, deviceList, startTimeStr, endTimeStr);

            // 6. 获取设备状态
            await GetDeviceStatusAsync(url, token, deviceList, endTimeStr);

            // 7. 获取物料信息
            await GetMaterialInfoAsync(endTimeStr);

            // Logged once all four steps return; the material rows may still be in the middle of
            // their save, because that save is not awaited.
            CustomWriteLog("数据采集处理完成", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
        }

        /// <summary>
        /// 获取访问令牌
        /// </summary>
        private async Task<string> GetTokenAsync(string baseUrl)
        {
            // Posts the user name and password as a form body and looks for a token in three
            // places, in order: the top-level token, data.token, then data.accessToken read by a
            // dynamic parse. The literal text "False" counts as no token. Every failure, whether
            // HTTP status, non-zero code, empty fields or an exception, is logged and returns
            // null; nothing is thrown to the caller.
            try
            {
                string url = $"{baseUrl}/api/third/findAccessToken";
                var formData = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("userName", "admin"),
                    new KeyValuePair<string, string>("password", "YOUR_PASSWORD")
                });

                CustomWriteLog("请求Token接口: " + url, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                HttpResponseMessage response = await _httpClient.PostAsync(url, formData);

                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"Token接口响应长度: {responseBody.Length}字符", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                    JsonResult_HZ jsonResult = JsonConvert.DeserializeObject<JsonResult_HZ>(responseBody);

                    if (jsonResult == null)
                    {
                        CustomWriteLog("Token接口返回null", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return null;
                    }

                    // 优先检查标准的code字段
                    if (jsonResult.code == "0")
                    {
                        // 尝试从不同位置获取token
                        string token = null;

                        // 检查顶层token字段
                        if (!string.IsNullOrEmpty(jsonResult.token) && jsonResult.token != "False")
                        {
                            token = jsonResult.token;
                            // Only the first ten characters reach the log; Math.Min keeps
                            // Substring in range for a shorter token.
                            CustomWriteLog("从顶层获取Token: " + token.Substring(0, Math.Min(10, token.Length)) + "...",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        }
                        // 检查data中的token
                        else if (jsonResult.data != null && !string.IsNullOrEmpty(jsonResult.data.token) && jsonResult.data.token != "False")
                        {
                            token = jsonResult.data.token;
                            CustomWriteLog("从data中获取Token: " + token.Substring(0, Math.Min(10, token.Length)) + "...",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        }
                        // 检查data中的accessToken字段
                        else if (responseBody.Contains("accessToken"))
                        {
                            // 尝试手动解析JSON
                            dynamic dynamicResult = JsonConvert.DeserializeObject(responseBody);
                            // Reached only when the raw body text contains "accessToken"
                            // somewhere; these null checks confirm it sits under data before it is
                            // read.
                            if (dynamicResult != null && dynamicResult.data != null && dynamicResult.data.accessToken != null)
                            {
                                token = dynamicResult.data.accessToken.ToString();
                                CustomWriteLog("从accessToken字段获取Token: " + token.Substring(0, Math.Min(10, token.Length)) + "...",
                                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                            }
                        }

                        if (!string.IsNullOrEmpty(token))
                        {
                            CustomWriteLog($"获取Token成功，长度: {token.Length}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                            return token;
                        }
                        else
                        {
                            CustomWriteLog("Token接口返回code=0但所有token字段都为空或False", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                            return null;
                        }
                    }
                    else
                    {
                        // A non-zero code is logged with the server message and gives null, the
                        // same result the caller sees for an HTTP failure.
                        CustomWriteLog("Token接口返回错误: code=" + jsonResult.code + ", message=" + jsonResult.message,
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return null;
                    }
                }
                else
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"获取Token HTTP错误: {response.StatusCode}, 内容: {errorContent}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    return null;
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"获取Token异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                return null;
            }
        }

        /// <summary>
        /// 获取设备列表（请求失败时返回null）
        /// </summary>
        private async Task<List<JsonData_HZ>> GetDeviceListAsync(string baseUrl, string token)
        {
            // Sends the token as a JSON body and returns the data list only when code is "0" and
            // data is present. Any other outcome, including an exception, returns null, which
            // callers treat differently from an empty list: null fails the batch, while an empty
            // list means there are no devices to collect.
            try
            {
                string url = $"{baseUrl}/api/third/findDeviceList";
                var requestData = new { accessToken = token };
                var content = new StringContent(
                    JsonConvert.SerializeObject(requestData),
                    Encoding.UTF8,
                    "application/json");

                CustomWriteLog("请求设备列表接口: " + url,
                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                HttpResponseMessage response = await _httpClient.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"设备列表接口响应长度: {responseBody.Length}字符",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                    JsonEquipmentData_HZ jsonResult = JsonConvert.DeserializeObject<JsonEquipmentData_HZ>(responseBody);

                    if (jsonResult == null)
                    {
                        CustomWriteLog("设备列表接口返回null", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return null;
                    }

                    if (jsonResult.code == "0" && jsonResult.data != null)
                    {
                        return jsonResult.data;
                    }
                    else
                    {
                        CustomWriteLog("设备列表接口返回错误: code=" + jsonResult.code + ", message=" + jsonResult.message,
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return null;
                    }
                }
                else
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"设备列表HTTP错误: {response.StatusCode}, 内容: {errorContent}",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    return null;
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"获取设备列表异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                return null;
            }
        }

        /// <summary>
        /// 批量获取工艺参数（基于时间范围）
        /// </summary>
        private async Task GetAllTechnicalParametersAsync(string baseUrl, string token,
            List<JsonData_HZ> deviceList, string startTime, string endTime)
        {
            // Fetches every configured property of every device over the window in a single
            // request. basePropIds is a comma-separated list that is wrapped in brackets and
            // parsed as a JSON int array, so "3,7,12" becomes [3,7,12]. A non-numeric entry makes
            // the parse throw, which is logged and rethrown to CollectSingleBatch. An empty device
            // list or empty basePropIds returns without a request.
            try
            {
                if (deviceList == null || deviceList.Count == 0)
                    return;

                string url = $"{baseUrl}/api/third/findAllDevicePropsDetailByTimeRange";
                string basePropIds = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "basePropIds");

                if (string.IsNullOrEmpty(basePropIds))
                {
                    CustomWriteLog("basePropIds配置为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    return;
                }

                // 准备设备编码数组
                string[] deviceNos = deviceList.Select(d => d.no).Where(n => !string.IsNullOrEmpty(n)).ToArray();

                // 准备请求数据
                var requestData = new
                {
                    accessToken = token,
                    noArr = deviceNos,
                    createStartTime = startTime,
                    createEndTime = endTime,
                    propIds = JsonConvert.DeserializeObject<int[]>("[" + basePropIds + "]")
                };

                // Devices whose number is null or empty were dropped from noArr, so the count
                // logged here can be below the device list size.
                string requestJson = JsonConvert.SerializeObject(requestData);
                CustomWriteLog($"请求工艺参数接口: {url}, 设备数: {deviceNos.Length}, 时间: {startTime} - {endTime}",
                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                var content = new StringContent(requestJson, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _httpClient.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    // A success status can still carry a search-index error in the body; the raw
                    // text check for the two error phrases returns before parsing, writing nothing
                    // and not failing the batch.
                    string responseBody = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"工艺参数接口响应长度: {responseBody.Length}字符",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                    // 检查是否有Elasticsearch错误
                    if (responseBody.Contains("index_not_found_exception") || responseBody.Contains("no such index"))
                    {
                        CustomWriteLog($"Elasticsearch索引不存在，跳过工艺参数采集: {responseBody}",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return;
                    }

                    JsonEquipmentData_HZ jsonResult = JsonConvert.DeserializeObject<JsonEquipmentData_HZ>(responseBody);

                    if (jsonResult == null)
                    {
                        CustomWriteLog("工艺参数接口返回null", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return;
                    }

                    if (jsonResult.code == "0" && jsonResult.data != null)
                    {
                        // Flattens device, property and data point into one row each, with Count 1
                        // and the point's value as Result. Example: 2 devices with 3 properties of
                        // 5 points each give 30 rows. Missing names and values become empty
                        // strings, and an unparsable createTime falls back to the current time.
                        List<CollectDataItem> allData = new List<CollectDataItem>();

                        foreach (var deviceData in jsonResult.data)
                        {
                            if (deviceData.props != null)
                            {
                                foreach (var prop in deviceData.props)
                                {
                                    if (prop.datas != null)
                                    {
                                        foreach (var data in prop.datas)
                                        {
                                            allData.Add(new CollectDataItem
                                            {
                                                DeviceNo = deviceData.deviceNo ?? "",
                                                ParameterName = prop.propName ?? "",
                                                Result = data.value ?? "",
                                                Count = 1,
                                                CreateTime = DateTime.TryParse(data.createTime, out DateTime createTime) ?
                                                            createTime : DateTime.Now
                                            });
                                        }
                                    }
                                }
                            }
                        }

                        CustomWriteLog($"获取工艺参数成功，共{allData.Count}条",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                        // 同步保存到数据库
                        if (allData.Count > 0)
                        {
                            // Awaited, so this window's parameter rows are written, or the
                            // fallback has run, before the production step starts.
                            await BatchSaveToDatabaseAsync(allData);
                        }
                    }
                    else
                    {
                        CustomWriteLog($"工艺参数接口返回错误: code={jsonResult.code}, message={jsonResult.message}",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }
                }
                else
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"工艺参数HTTP错误: {response.StatusCode}, 内容: {errorContent}",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"获取工艺参数异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                throw;
            }
        }

        /// <summary>
        /// 获取生产数量
        /// </summary>
        private async Task GetProductionDataAsync(string baseUrl, string token,
            List<JsonData_HZ> deviceList, string startTime, string endTime)
        {
            // Sends one request per device, all for the same window, and keeps the first data
            // entry's prod as the row's Count, with 0 when it does not parse; CreateTime is the
            // window end. A failing device is logged and skipped, and any other exception is
            // logged here, so this method does not fail the batch.
            try
            {
                if (deviceList == null || deviceList.Count == 0)
                    return;

                List<CollectDataItem> allData = new List<CollectDataItem>();
                // Caps concurrent requests at five: with 12 devices all 12 tasks start, but only
                // five pass WaitAsync at a time and the rest wait for a Release.
                SemaphoreSlim semaphore = new SemaphoreSlim(5);
                List<Task> tasks = new List<Task>();

                foreach (var device in deviceList)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        // WaitAsync comes before the try so Release in finally runs only after a
                        // slot was taken; releasing in finally also frees the slot when the
                        // request throws, which keeps the remaining tasks from waiting forever.
                        await semaphore.WaitAsync();
                        try
                        {
                            string url = $"{baseUrl}/api/third/findProdByNosAndTime";
                            var requestData = new
                            {
                                accessToken = token,
                                noArr = new string[] { device.no },
                                createStartTime = startTime,
                                createEndTime = endTime,
                            };

                            var content = new StringContent(
                                JsonConvert.SerializeObject(requestData),
                                Encoding.UTF8,
                                "application/json");

                            HttpResponseMessage response = await _httpClient.PostAsync(url, content);

                            if (response.IsSuccessStatusCode)
                            {
                                string responseBody = await response.Content.ReadAsStringAsync();
                                JsonEquipmentData_HZ jsonResult = JsonConvert.DeserializeObject<JsonEquipmentData_HZ>(responseBody);

                                if (jsonResult != null && jsonResult.code == "0" &&
                                    jsonResult.data != null && jsonResult.data.Count > 0)
                                {
                                    // The tasks run on pool threads and List<T> is not safe for
                                    // concurrent Add, so each add takes a lock on the list.
                                    lock (allData)
                                    {
                                        allData.Add(new CollectDataItem
                                        {
                                            DeviceNo = device.no ?? "",
                                            ParameterName = "生产数量",
                                            Result = "OK",
                                            Count = decimal.TryParse(jsonResult.data[0].prod, out decimal prodCount) ? prodCount : 0,
                                            CreateTime = DateTime.TryParse(endTime, out DateTime createTime) ?
                                                        createTime : DateTime.Now
                                        });
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomWriteLog($"获取设备{device.no}产量异常: {ex.Message}",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        }
                        finally
                        {
                            semaphore.Release();
                        }
                    }));
                }

                // Each task catches its own exceptions, so WhenAll completes once every device is
                // done and the gathered rows are then saved in one bulk write.
                await Task.WhenAll(tasks);

                if (allData.Count > 0)
                {
                    await BatchSaveToDatabaseAsync(allData);
                    CustomWriteLog($"保存产量数据成功，共{allData.Count}条", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"获取产量数据异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
        }

        /// <summary>
        /// 获取设备状态和运行时间
        /// </summary>
        private async Task GetDeviceStatusAsync(string baseUrl, string token,
            List<JsonData_HZ> deviceList, string endTime)
        {
            // One request returns the status of all listed devices; each status becomes a row with
            // Count 0 and text from GetStatusText. For device numbers containing "ZS_", four
            // run-time rows are added by GetEquipmentTimesAsync. Example: 3 statuses, 2 of them
            // ZS_ devices, give 3 + 8 = 11 rows when the time requests succeed. All rows are saved
            // together at the end.
            try
            {
                if (deviceList == null || deviceList.Count == 0)
                    return;

                List<CollectDataItem> allData = new List<CollectDataItem>();

                // 批量获取设备状态
                string url = $"{baseUrl}/api/third/findDeviceStatusByNos";
                string[] deviceNos = deviceList.Select(d => d.no).Where(n => !string.IsNullOrEmpty(n)).ToArray();

                var requestData = new
                {
                    accessToken = token,
                    noArr = deviceNos
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(requestData),
                    Encoding.UTF8,
                    "application/json");

                CustomWriteLog("请求设备状态接口: " + url,
                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                HttpResponseMessage response = await _httpClient.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"设备状态接口响应长度: {responseBody.Length}字符",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                    JsonEquipmentData_HZ jsonResult = JsonConvert.DeserializeObject<JsonEquipmentData_HZ>(responseBody);

                    if (jsonResult != null && jsonResult.code == "0" && jsonResult.data != null)
                    {
                        foreach (var deviceStatus in jsonResult.data)
                        {
                            // 添加开关机状态
                            allData.Add(new CollectDataItem
                            {
                                DeviceNo = deviceStatus.no ?? "",
                                ParameterName = "开关机状态",
                                Result = GetStatusText(deviceStatus.status),
                                Count = 0,
                                CreateTime = DateTime.TryParse(endTime, out DateTime createTime) ?
                                            createTime : DateTime.Now
                            });

                            // 获取设备运行时间
                            if (deviceStatus.no != null && deviceStatus.no.Contains("ZS_"))
                            {
                                // Awaited inside the loop, so run-time requests go out one device
                                // at a time; they add to the same allData list, which only this
                                // sequential path touches, so no lock is taken.
                                await GetEquipmentTimesAsync(baseUrl, token, deviceStatus.no, endTime, allData);
                            }
                        }

                        if (allData.Count > 0)
                        {
                            await BatchSaveToDatabaseAsync(allData);
                            CustomWriteLog($"保存设备状态成功，共{allData.Count}条",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        }
                    }
                    else
                    {
                        // jsonResult can be null on this path, hence the null-conditional reads.
                        CustomWriteLog($"设备状态接口返回错误: code={jsonResult?.code}, message={jsonResult?.message}",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }
                }
                else
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    CustomWriteLog($"设备状态HTTP错误: {response.StatusCode}, 内容: {errorContent}",
                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"获取设备状态异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
        }

        /// <summary>
        /// 获取设备运行时间（用于状态查询）
        /// </summary>
        private async Task GetEquipmentTimesAsync(string baseUrl, string token, string deviceNo,
            string endTime, List<CollectDataItem> allData)
        {
            // Asks for run times from midnight of the window-end day up to the window end, and
            // appends four rows in hours to the caller's list. DateTime.Parse throws on an
            // unparsable endTime, which is caught and logged like a request failure, so the device
            // simply gets no time rows. noArr carries a single string here, not an array.
            try
            {
                // 使用endTime当天的开始时间作为startTime，endTime使用传入的endTime
                string startDate = DateTime.Parse(endTime).ToString("yyyy-MM-dd 00:00:00");
                string endDate = endTime;

                if (DateTime.TryParse(endDate, out DateTime parsedEndTime))
                {
                    // When one more minute would cross midnight, the end moves to the next day's
                    // 00:00:00; otherwise endDate stays as passed. Example: an end of 23:59:40
                    // becomes 00:00:00 of the next day with the start still at the first day's
                    // 00:00:00, while 14:20:00 is kept.
                    if (parsedEndTime.AddMinutes(1).Date != parsedEndTime.Date) endDate = parsedEndTime.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:00");
                }

                string url = $"{baseUrl}/api/third/findDeviceStatusTimeByNo";
                var requestData = new
                {
                    accessToken = token,
                    noArr = deviceNo,
                    createStartTime = startDate,
                    createEndTime = endDate
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(requestData),
                    Encoding.UTF8,
                    "application/json");

                HttpResponseMessage response = await _httpClient.PostAsync(url, content);

                if (response.IsSuccessStatusCode)
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    JsonResult_HZ jsonResult = JsonConvert.DeserializeObject<JsonResult_HZ>(responseBody);

                    if (jsonResult != null && jsonResult.code == "0" && jsonResult.data != null)
                    {
                        // Each duration is divided by 3600 and formatted with two decimals, so
                        // 5400 becomes "1.50" and 900 becomes "0.25".
                        var timeData = new[]
                        {
                            new{Name="开机时长",Value=((float)(jsonResult.data.onlineTime/60.00/60.00)).ToString("0.00")},
                            new{Name="关机时长",Value=((float)(jsonResult.data.offlineTime/60.00/60.00)).ToString("0.00")},
                            new{Name="停机时长",Value=((float)(jsonResult.data.standbyTime/60.00/60.00)).ToString("0.00")},
                            new{Name="运行时长",Value=((float)(jsonResult.data.runTime/60.00/60.00)).ToString("0.00")}
                        };

                        foreach (var item in timeData)
                        {
                            // CreateTime comes from endDate, so on a midnight crossing these rows
                            // carry the adjusted next-day time rather than the window end.
                            allData.Add(new CollectDataItem
                            {
                                DeviceNo = deviceNo,
                                ParameterName = item.Name,
                                Result = item.Value,
                                Count = 1,
                                CreateTime = DateTime.TryParse(endDate, out DateTime createTime) ?
                                            createTime : DateTime.Now
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"获取设备{deviceNo}运行时间异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
        }

        /// <summary>
        /// 获取物料信息
        /// </summary>
        private async Task GetMaterialInfoAsync(string endTime)
        {
            // Runs the database query on a pool thread: orders whose HICMOStatus is '1', joined to
            // their equipment file and material, each giving a row that pairs HEquipFileNo with
            // the material number. The window only sets CreateTime; the query itself has no time
            // filter.
            await Task.Run(() =>
            {
                try
                {
                    DataSet ds = oCN.RunProcReturn(
                        @"select m.HNumber,eq.HEquipFileNo from Sc_ICMOBillStatus_Tmp a
                                            inner join Gy_EquipFileBillMain eq on a.HSourceID = eq.HSourceID
                                            inner join Gy_Material m on a.HMaterID = m.HItemID
                                            where a.HICMOStatus = '1' ",
                        "Sc_ICMOBillStatus_Tmp");

                    // A null result, no tables or no rows means nothing is saved and nothing is
                    // logged.
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        List<CollectDataItem> allData = new List<CollectDataItem>();

                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            string deviceNo = ds.Tables[0].Rows[i]["HEquipFileNo"]?.ToString() ?? "";
                            string materialCode = ds.Tables[0].Rows[i]["HNumber"]?.ToString() ?? "";

                            allData.Add(new CollectDataItem
                            {
                                DeviceNo = deviceNo,
                                ParameterName = "物料代码",
                                Result = materialCode,
                                Count = 1,
                                CreateTime = DateTime.TryParse(endTime, out DateTime createTime) ?
                                            createTime : DateTime.Now
                            });
                        }

                        if (allData.Count > 0)
                        {
                            // The save is started on its own task and not awaited, so this method
                            // and the batch finish without waiting for it; the next log line
                            // records the count handed off, and a save failure shows only in the
                            // save's own log lines.
                            _ = Task.Run(() => BatchSaveToDatabaseAsync(allData));
                            CustomWriteLog($"保存物料信息成功，共{allData.Count}条",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomWriteLog($"获取物料信息异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                }
            });
        }

        /// <summary>
        /// 批量保存到数据库
        /// </summary>
        private async Task BatchSaveToDatabaseAsync(List<CollectDataItem> dataItems)
        {
            // Reads the four connection keys on each call; if any is empty it logs and returns
            // without writing and without the fallback. Otherwise it fills a DataTable, bulk
            // copies it inside a transaction, and on any exception runs FallbackInsert on the same
            // pool thread. HDate is the save time, while HCreateTime keeps the item's time.
            if (dataItems == null || dataItems.Count == 0)
                return;

            await Task.Run(() =>
            {
                try
                {
                    string sServer = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sServer");
                    string sDataBase = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sDataBase");
                    string sUser = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sUser");
                    string sPassword = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sPassword");

                    if (string.IsNullOrEmpty(sServer) || string.IsNullOrEmpty(sDataBase) ||
                        string.IsNullOrEmpty(sUser) || string.IsNullOrEmpty(sPassword))
                    {
                        CustomWriteLog("数据库连接信息不完整", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return;
                    }

                    string connectionString = $"Server={sServer};Database={sDataBase};User Id={sUser};Password={sPassword};MultipleActiveResultSets=true;";

                    using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectionString))
                    {
                        conn.Open();

                        // Every column named in the row assignments and the mappings below must
                        // exist in CreateDataTable, or the indexer or the copy throws and the
                        // fallback path runs.
                        DataTable dt = CreateDataTable();
                        foreach (var item in dataItems)
                        {
                            DataRow row = dt.NewRow();
                            // HTechParamID and HFlag are 0 and HProcNumber is empty for every
                            // collected row; the fallback inserts write the same constants.
                            row["HDate"] = DateTime.Now;
                            row["HSourceCode"] = item.DeviceNo ?? "";
                            row["HTechParamID"] = 0;
                            row["HTechParamName"] = item.ParameterName ?? "";
                            row["HCount"] = item.Count;
                            row["HCreateTime"] = item.CreateTime;
                            row["HResult"] = item.Result ?? "";
                            row["HProcNumber"] = "";
                            row["HFlag"] = 0;
                            dt.Rows.Add(row);
                        }

                        // One transaction for the whole copy: a failure leaves none of its rows, so the
                        // one-by-one fallback below writes none twice.
                        using (System.Data.SqlClient.SqlTransaction tran = conn.BeginTransaction())
                        using (System.Data.SqlClient.SqlBulkCopy bulkCopy = new System.Data.SqlClient.SqlBulkCopy(conn, System.Data.SqlClient.SqlBulkCopyOptions.Default, tran))
                        {
                            bulkCopy.DestinationTableName = "Sb_EquipMentCollectionTechParam_Temp";
                            // Rows are sent in groups of 1000 with a 300-second limit for the
                            // whole copy, and committed together.
                            bulkCopy.BatchSize = 1000;
                            bulkCopy.BulkCopyTimeout = 300;

                            // Mapped by name on both sides, so the destination table must have
                            // columns with these exact names.
                            bulkCopy.ColumnMappings.Add("HDate", "HDate");
                            bulkCopy.ColumnMappings.Add("HSourceCode", "HSourceCode");
                            bulkCopy.ColumnMappings.Add("HTechParamID", "HTechParamID");
                            bulkCopy.ColumnMappings.Add("HTechParamName", "HTechParamName");
                            bulkCopy.ColumnMappings.Add("HCount", "HCount");
                            bulkCopy.ColumnMappings.Add("HCreateTime", "HCreateTime");
                            bulkCopy.ColumnMappings.Add("HResult", "HResult");
                            bulkCopy.ColumnMappings.Add("HProcNumber", "HProcNumber");
                            bulkCopy.ColumnMappings.Add("HFlag", "HFlag");

                            bulkCopy.WriteToServer(dt);
                            tran.Commit();
                        }

                        // dt holds one row per item, so this count equals dataItems.Count.
                        CustomWriteLog($"批量插入成功，共{dt.Rows.Count}条数据",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }
                }
                catch (Exception ex)
                {
                    CustomWriteLog($"批量插入数据失败: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    // If the bulk copy fails at any point, its transaction is rolled back and every
                    // item is retried one by one.
                    FallbackInsert(dataItems);
                }
            });
        }

        /// <summary>
        /// 创建DataTable用于批量插入
        /// </summary>
        private DataTable CreateDataTable()
        {
            // Column types must accept what the save loop assigns: DateTime values for the two
            // date columns, 0 for the int columns, and the decimal Count, which lets production
            // counts keep fractions.
            DataTable dt = new DataTable();
            dt.Columns.Add("HDate", typeof(DateTime));
            dt.Columns.Add("HSourceCode", typeof(string));
            dt.Columns.Add("HTechParamID", typeof(int));
            dt.Columns.Add("HTechParamName", typeof(string));
            dt.Columns.Add("HCount", typeof(decimal));
            dt.Columns.Add("HCreateTime", typeof(DateTime));
            dt.Columns.Add("HResult", typeof(string));
            dt.Columns.Add("HProcNumber", typeof(string));
            dt.Columns.Add("HFlag", typeof(int));
            return dt;
        }

        /// <summary>
        /// 批量插入失败时的回退方法
        /// </summary>
        private void FallbackInsert(List<CollectDataItem> dataItems)
        {
            // Inserts the items one statement at a time through oCN.RunProc. Single quotes in text
            // values are doubled, so ab'c is written as 'ab''c'. A failing item is counted, logged
            // and skipped while the loop goes on, and the final log gives both counts. HDate here
            // comes from the server's getdate() instead of the client clock used by the bulk path.
            try
            {
                int insertedCount = 0;
                int failCount = 0;

                foreach (var item in dataItems)
                {
                    try
                    {
                        // CreateTime is formatted to whole seconds, so milliseconds are dropped;
                        // Count is placed unquoted as a number.
                        string sql = $@"insert into Sb_EquipMentCollectionTechParam_Temp(HDate,HSourceCode,HTechParamID,HTechParamName,HCount
                        ,HCreateTime,HResult,HProcNumber,HFlag)
                        values(getdate(),'{(item.DeviceNo ?? "").Replace("'", "''")}',0,'{(item.ParameterName ?? "").Replace("'", "''")}',{item.Count}
                        ,'{item.CreateTime:yyyy-MM-dd HH:mm:ss}','{(item.Result ?? "").Replace("'", "''")}','',0)";

                        oCN.RunProc(sql);
                        insertedCount++;
                    }
                    catch (Exception ex)
                    {
                        failCount++;
                        CustomWriteLog($"单条插入失败第{failCount}条: {ex.Message}",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }
                }

                CustomWriteLog($"回退插入完成，成功{insertedCount}条，失败{failCount}条",
                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            catch (Exception ex)
            {
                CustomWriteLog($"回退插入失败: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
        }

        /// <summary>
        /// 获取状态文本
        /// </summary>
        private string GetStatusText(string statusCode)
        {
            // Maps status codes "1" to "4" to their texts; "-1", null, empty and any other value
            // give "未知".
            if (string.IsNullOrEmpty(statusCode))
                return "未知";

            switch (statusCode)
            {
                case "-1": return "未知";
                case "1": return "离线";
                case "2": return "待机";
                case "3": return "正常运行";
                case "4": return "告警";
                default: return "未知";
            }
        }

        /// <summary>
        /// 数据保存方法（兼容原方法）
        /// </summary>
        public void DataSave(string JsonData)
        {
        }

        public async void SaveInjectionMoldingMachine(string token, string Url, string time)
        {
        }

        /// <summary>
        /// 产量汇报单生成
        /// </summary>
        private async void Time_CLHB_Tick(object sender, EventArgs e)
        {
            // 采集正在执行时跳过本次产量汇报
            if (_isCollecting)
            {
                // This check is the only link between the two timers; the report tick does not set
                // _isCollecting itself.
                CustomWriteLog("采集正在执行，跳过本次产量汇报", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                return;
            }

            // Gets its own token and device list, asks h_p_Sc_TimeICMOReporList for rows with
            // 设备编码, HInterID and 日期, then for each row queries production from that 日期 to now and,
            // when the count is positive, calls h_p_Sc_AddTimeICMORepor. Each early failure logs
            // and returns, and the outer catch also logs the stack trace.
            try
            {
                CustomWriteLog("=== 开始执行产量汇报单定时任务 ===", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                string triggerTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                CustomWriteLog("定时器触发时间: " + triggerTime, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + "Config/SQLAPI.config", "sUrl");
                CustomWriteLog("获取URL配置: " + Url, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                if (string.IsNullOrEmpty(Url))
                {
                    CustomWriteLog("URL配置为空，终止执行", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    return;
                }

                Url = Url.TrimEnd('/');

                CustomWriteLog("开始获取Token...", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                string token = await GetTokenAsync(Url);

                // Returns without retrying; the next attempt is the next five-minute tick.
                if (string.IsNullOrEmpty(token) || token == "False")
                {
                    CustomWriteLog("Token获取失败: " + token, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    return;
                }

                string timeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                CustomWriteLog($"Token获取成功，长度: {token.Length}，开始时间: {timeStr}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                CustomWriteLog("开始获取设备列表...", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                List<JsonData_HZ> deviceList = await GetDeviceListAsync(Url, token);

                if (deviceList == null)
                {
                    CustomWriteLog("获取设备列表返回null", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    return;
                }

                CustomWriteLog($"获取设备列表完成，设备数量: {deviceList.Count}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                if (deviceList.Count == 0)
                {
                    CustomWriteLog("产量汇报单: 设备列表为空", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    return;
                }

                string nos = "";
                for (int i = 0; i < deviceList.Count; i++)
                {
                    // Each number is wrapped in doubled quotes and its own quotes are quadrupled,
                    // because the whole list is then placed inside one quoted literal. Example:
                    // devices A1 and B2 give ''A1'',''B2'', the statement becomes exec
                    // h_p_Sc_TimeICMOReporList '''A1'',''B2''', and the procedure receives the
                    // text 'A1','B2'.
                    nos += "''" + (deviceList[i].no ?? "").Replace("'", "''''") + "'',";
                }
                // Drops the trailing comma; the list is non-empty here because an empty device
                // list returned above.
                nos = nos.Substring(0, nos.Length - 1);
                CustomWriteLog("产量汇报单，设备编码: '" + nos + "'", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                string sql = "exec h_p_Sc_TimeICMOReporList '" + nos + "'";
                CustomWriteLog("执行存储过程: " + sql, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                DataSet ds = oCN.RunProcReturn(sql, "h_p_Sc_TimeICMOReporList");
                // ds is used without a null check; a null result throws here and ends the run
                // through the outer catch.
                CustomWriteLog($"查询结果: Tables数量={ds.Tables.Count}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    CustomWriteLog($"表1数据行数: {ds.Tables[0].Rows.Count}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                    DataTable dt = ds.Tables[0];

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each row has its own try, so one bad row or failed request is logged and
                        // the next row still runs.
                        try
                        {
                            string deviceNo = dt.Rows[i]["设备编码"]?.ToString() ?? "";
                            string HICMInterID = dt.Rows[i]["HInterID"]?.ToString() ?? "";
                            string HBegDate = dt.Rows[i]["日期"]?.ToString() ?? "";
                            // Taken per row, so each row's window runs from its 日期 to the moment
                            // that row is processed, and the same time goes to the report
                            // procedure.
                            string HEndDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            CustomWriteLog($"处理表1第{i + 1}条记录: 设备编码={deviceNo}, HInterID={HICMInterID}, 日期={HBegDate}",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                            if (!DateTime.TryParse(HBegDate, out DateTime begDate))
                            {
                                CustomWriteLog($"日期格式错误，跳过: {HBegDate}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                                continue;
                            }

                            // Normalizes whatever date text the database returned to yyyy-MM-dd
                            // HH:mm:ss for the API.
                            HBegDate = begDate.ToString("yyyy-MM-dd HH:mm:ss");

                            string url = Url + $"/api/third/findProdByNosAndTime";
                            CustomWriteLog($"请求产量接口: {url}, 设备: {deviceNo}, 时间范围: {HBegDate} - {HEndDate}",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                            var jsonData = new
                            {
                                accessToken = token,
                                noArr = new string[] { deviceNo },
                                createStartTime = HBegDate,
                                createEndTime = HEndDate
                            };

                            var content = new StringContent(
                                JsonConvert.SerializeObject(jsonData),
                                Encoding.UTF8,
                                "application/json");

                            HttpResponseMessage response = await _httpClient.PostAsync(url, content);

                            if (response.IsSuccessStatusCode)
                            {
                                string responseBody = await response.Content.ReadAsStringAsync();
                                CustomWriteLog("产量接口响应: " + responseBody, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                                JsonEquipmentData_HZ jsonEquipment = JsonConvert.DeserializeObject<JsonEquipmentData_HZ>(responseBody);

                                if (jsonEquipment != null && jsonEquipment.code == "0" && jsonEquipment.data != null && jsonEquipment.data.Count > 0)
                                {
                                    bool hasProd = decimal.TryParse(jsonEquipment.data[0].prod, out decimal prodCount);
                                    CustomWriteLog($"解析产量: 是否成功={hasProd}, 产量值={jsonEquipment.data[0].prod}, 转换后={prodCount}",
                                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                                    // Only a count that parses and is above zero makes a report.
                                    // HInterID and the count are placed unquoted and the end time
                                    // quoted: HInterID 1005 with prod 240 gives exec
                                    // h_p_Sc_AddTimeICMORepor 1005,240,'<end time>'.
                                    if (hasProd && prodCount > 0)
                                    {
                                        string execSql = $"exec h_p_Sc_AddTimeICMORepor {HICMInterID},{prodCount},'{HEndDate}'";
                                        CustomWriteLog("生成产量汇报单1: " + execSql, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                                        oCN.RunProc(execSql);
                                        CustomWriteLog("生成产量汇报单1成功", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                                    }
                                    else
                                    {
                                        CustomWriteLog($"产量为0或无效，跳过生成汇报单: {jsonEquipment.data[0].prod}",
                                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                                    }
                                }
                                else
                                {
                                    CustomWriteLog($"产量接口返回异常: code={jsonEquipment?.code}, message={jsonEquipment?.message}",
                                        DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                                }
                            }
                            else
                            {
                                string errorContent = await response.Content.ReadAsStringAsync();
                                CustomWriteLog($"产量接口HTTP错误: {response.StatusCode}, 内容: {errorContent}",
                                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomWriteLog($"处理表1第{i + 1}条记录异常: {ex.Message}",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        }
                    }
                }
                else
                {
                    CustomWriteLog("表1没有数据", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                }

                CustomWriteLog("=== 产量汇报单定时任务执行完成 ===", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            catch (Exception ex)
            {
                CustomWriteLog($"生成产量汇报单失败: {ex.Message}\nStackTrace: {ex.StackTrace}",
                    DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
        }

        /// <summary>
        /// 异步获取URL返回的JSON结果
        /// </summary>
        public async Task<JsonResult_HZ> GetUrlAsync(string url, FormUrlEncodedContent formData)
        {
            try
            {
                // Separate token request with its own HttpClient, disposed after the call. Unlike
                // GetTokenAsync it returns the parsed object itself: on HTTP failure or exception
                // a new result with code "-1" and the message, and on success whatever the body
                // parses to, possibly null. When code is "0" and the top-level token is empty or
                // "False", data.token is copied up into token.
                CustomWriteLog("开始请求Token接口: " + url, DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    HttpResponseMessage response = await client.PostAsync(url, formData);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        CustomWriteLog($"Token接口原始响应长度: {responseBody.Length}字符", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                        JsonResult_HZ jsonResult = JsonConvert.DeserializeObject<JsonResult_HZ>(responseBody);
                        CustomWriteLog($"反序列化结果: code={jsonResult?.code}, token长度={jsonResult?.token?.Length ?? 0}, data={(jsonResult?.data != null)}",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                        if (jsonResult != null && jsonResult.code == "0" && jsonResult.data != null)
                        {
                            CustomWriteLog($"检查data中的token，长度: {jsonResult.data.token?.Length ?? 0}",
                                DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);

                            if ((string.IsNullOrEmpty(jsonResult.token) || jsonResult.token == "False") &&
                                !string.IsNullOrEmpty(jsonResult.data.token))
                            {
                                jsonResult.token = jsonResult.data.token;
                                CustomWriteLog("使用data中的token", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                            }
                        }

                        return jsonResult;
                    }
                    else
                    {
                        string errorContent = await response.Content.ReadAsStringAsync();
                        CustomWriteLog($"Token请求失败，状态码：{response.StatusCode}, 内容：{errorContent}",
                            DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        return new JsonResult_HZ { code = "-1", message = $"HTTP错误: {response.StatusCode}" };
                    }
                }
            }
            catch (Exception ex)
            {
                CustomWriteLog($"GetUrlAsync异常: {ex.Message}", DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                return new JsonResult_HZ { code = "-1", message = ex.Message };
            }
        }

        /// <summary>
        /// 窗体关闭前保存时间
        /// </summary>
        private void EquipmentCollectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When a tick is running, choosing No keeps the form open. Choosing Yes cancels the
            // token, which CollectDataInBatches only sees before its next batch, and blocks the UI
            // thread for one second before saving.
            if (_isCollecting)
            {
                var result = MessageBox.Show("数据采集正在进行中，确定要关闭吗？", "确认",
                    MessageBoxButtons.YesNo);
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                _cts?.Cancel();
                Task.Delay(1000).Wait();
            }

            // Writes the in-memory time on every close, which also covers a save that failed
            // earlier; the shared static client is disposed after it.
            SaveLastCollectTime();
            _httpClient?.Dispose();
        }

        /// <summary>
        /// 优化的Log写入方法
        /// </summary>
        public static void CustomWriteLog(Object obj, string FileName, string filePath = "Vlog", bool isAppend = true)
        {
            // Appends one timestamped line to BaseDirectory plus filePath\FileName.txt, creating
            // folder and file when needed; callers pass the day as FileName, so each day gets its
            // own file. Non-string objects are written as JSON. The whole write holds lockObj, and
            // any exception is swallowed so logging cannot fail a collection step.
            try
            {
                lock (lockObj)
                {
                    filePath = filePath + "\\" + FileName + ".txt";
                    filePath = AppDomain.CurrentDomain.BaseDirectory + filePath;

                    string dir = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    bool isExists = File.Exists(filePath);
                    if (!isExists)
                    {
                        File.Create(filePath).Close();
                    }

                    using (StreamWriter stmWriter = new StreamWriter(filePath, isAppend))
                    {
                        // The single & evaluates both sides but gives the same result as &&: a
                        // blank line is written first only when the file existed before this call
                        // and append mode is on, so entries end up separated by blank lines.
                        if (isExists & isAppend)
                        {
                            stmWriter.WriteLine();
                        }
                        var content = obj is string ? obj : JsonConvert.SerializeObject(obj);
                        stmWriter.WriteLine(string.Format("{0} {1}", DateTime.Now, content));
                    }
                }
            }
            catch (Exception)
            {
                // 忽略日志写入异常
            }
        }

        /// <summary>
        /// The two timers were created with components as their container, so disposing it here
        /// also stops and disposes them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both timers start enabled: timer fires every 60000 ms (one minute) into timer_Tick, and
        /// Time_CLHB every 300000 ms (five minutes) into Time_CLHB_Tick. FormClosing is wired here
        /// too, which is where the last collection time is saved on exit.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnWB = new System.Windows.Forms.Button();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.Time_CLHB = new System.Windows.Forms.Timer(this.components);
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this.btnWB.Location = new System.Drawing.Point(139, 94);
            this.btnWB.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnWB.Name = "btnWB";
            this.btnWB.Size = new System.Drawing.Size(129, 47);
            this.btnWB.TabIndex = 15;
            this.btnWB.Text = "设备数采中";
            this.btnWB.UseVisualStyleBackColor = true;
            this.btnWB.Click += new System.EventHandler(this.btnWB_Click);

            this.timer.Enabled = true;
            this.timer.Interval = 60000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);

            this.Time_CLHB.Enabled = true;
            this.Time_CLHB.Interval = 300000;
            this.Time_CLHB.Tick += new System.EventHandler(this.Time_CLHB_Tick);

            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(42, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(0, 15);
            this.label6.TabIndex = 31;

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 251);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnWB);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "EquipmentCollectionForm_HZ";
            this.Text = "设备数据采集";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EquipmentCollectionForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
