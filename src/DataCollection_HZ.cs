/*
 * Holds the shapes of JSON replies from an HTTP service and the relative paths of its endpoints.
 * Newtonsoft.Json maps reply keys to these properties by name. The types nest into a tree: a reply
 * carries JsonData_HZ items, each can list propsData_HZ entries, and each of those holds more
 * JsonData_HZ items. JsonData_HZ gathers many fields in one type, so any single reply fills only
 * part of it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
namespace EquipmentCollectionForm
{
    /// <summary>
    /// Reply whose data is a single object. token and expirationTime appear both here and inside
    /// JsonData_HZ.
    /// </summary>
    public class JsonResult_HZ
    {
        public string code { get; set; }
        public string message { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }
        public JsonData_HZ data { get; set; }
    }
    /// <summary>
    /// Has the same reply fields as JsonResult_HZ plus device fields, but data is a list.
    /// </summary>
    public class JsonEquipmentData_HZ
    {
        public string code { get; set; }
        public string message { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }
        public string deviceNo { get; set; }
        public string deviceName { get; set; }
        public string deviceStatus { get; set; }
        public List<JsonData_HZ> data { get; set; }
    }
    public class JsonData_HZ
    {
        //工作时间（单位：min,运行时间+空闲时间）
        public double onlineTime { get; set; }
        //离线时间（单位：min）
        public double offlineTime { get; set; }
        //空闲待机时长(单位：min)
        public double standbyTime { get; set; }
        //运行时长(单位：min)
        public double runTime { get; set; }
        //管理token过期时间
        public string expirationTime { get; set; }
        public string token { get; set; }
        public string deviceNo { get; set; }
        /// <summary>
        /// Each property entry owns its own datas list, so the nesting can repeat to any depth.
        /// </summary>
        public List<propsData_HZ> props { get; set; }
        public string area { get; set; }
        public string no { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        /// <summary>
        /// 产量
        /// </summary>
        public string prod { get; set; }
        public string propName { get; set; }
        public string basePropId { get; set; }
        public string value { get; set; }
        public string time { get; set; }
        /// <summary>
        /// Unlike the text fields nearby, this is an int, so a reply value that cannot be read as
        /// an integer makes deserialization fail.
        /// </summary>
        public int propId { get; set; }
        /// <summary>
        /// 列表字数
        /// </summary>
        public double count { get; set; }
        /// <summary>
        /// When a key is absent, these doubles stay 0, which cannot be told apart from a real zero.
        /// </summary>
        public double min { get; set; }
        public double max { get; set; }
        public double avg { get; set; }
        public double sum { get; set; }
        public string createTime { get; set; }
        public string happenTime { get; set; }
        public string HDate { get; set; }
        public string HTechParamName { get; set; }
        public string HResult { get; set; }
        /// <summary>
        /// HCount is text, not a number, so any arithmetic on it needs parsing first.
        /// </summary>
        public string HCount { get; set; }
        public string HSourceCode { get; set; }
        public string HProcNumber { get; set; }

    }
    public class propsData_HZ
    {

        public string propName { get; set; }
        public List<JsonData_HZ> datas { get; set; }
        public string basePropId { get; set; }

    }
    public class valueData_HZ
    {
        //心跳
        public string beat { get; set; }
        public string type { get; set; }
    }
    public static class EquipmentType_HZ
    {
        /// <summary>
        /// The paths are relative and must be joined to the service's base address. The fields are
        /// static but not readonly, so any code can reassign them.
        /// </summary>
        public static string FindAccessToken = "/api/third/findAccessToken";
        public static string FindDeviceList = "/api/third/findDeviceList";
        public static string FindDeviceStatusByNos = "/api/third/findDeviceStatusByNos";
        public static string FindProdByNosAndTime = "/api/third/findProdByNosAndTime";
        public static string FindDeviceStatusTimeByNo = "/api/third/findDeviceStatusTimeByNo";
        public static string FindPropertyListByNos = "/api/third/findPropertyListByNos";
        public static string FindDevicePropCalc = "/api/third/findDevicePropCalc";
        public static string DayDeviceStatusTimeline = "/api/third/dayDeviceStatusTimeline";
        public static string FindAllDevicePropsDetailByTimeRange = "/api/third/findAllDevicePropsDetailByTimeRange";
        public static string FindDeviceStatusTimeByNosAndOperationMode = "/api/third/findDeviceStatusTimeByNosAndOperationMode";
    }
    public class Info_HZ
    {
        public string Id { get; set; }
        public string Name { get; set; }

    }
}
