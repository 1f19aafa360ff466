/*
 * Plain data classes hold the header fields, device records and property series of an equipment
 * service's replies, and a static class lists that service's relative endpoint paths. The classes
 * do no work; their lowercase property names let a name-matching JSON binder fill them. Records
 * nest: a reply carries JsonData_KB items, whose props lead through propsData_KB back to more
 * JsonData_KB items.
 */
using System.Collections.Generic;

namespace EquipmentCollectionForm
{
    /// <summary>
    /// Reply envelope with status code, message, token and expiration as strings, and a single
    /// JsonData_KB as payload.
    /// </summary>
    public class JsonResult_KB
    {
        public string code
        {
            get;
            set;
        }
        public string message
        {
            get;
            set;
        }
        public string expirationTime
        {
            get;
            set;
        }
        public string token
        {
            get;
            set;
        }
        public JsonData_KB data
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Carries the same header fields as JsonResult_KB plus device number, name and status at the
    /// top level, but its data is a list. It fits replies that return many records.
    /// </summary>
    public class JsonEquipmentData_KB
    {
        public string code
        {
            get;
            set;
        }
        public string message
        {
            get;
            set;
        }
        public string expirationTime
        {
            get;
            set;
        }
        public string token
        {
            get;
            set;
        }
        public string deviceNo
        {
            get;
            set;
        }
        public string deviceName
        {
            get;
            set;
        }
        public string deviceStatus
        {
            get;
            set;
        }
        public List<JsonData_KB> data
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One flat type holds fields for several record kinds: mode times, property statistics and the
    /// H-prefixed fields. A given record fills some of them; unset strings stay null and numbers
    /// stay 0.
    /// </summary>
    public class JsonData_KB
    {
        public double onlineTime { get; set; }
        public double offlineTime { get; set; }
        public double standbyTime { get; set; }
        public double runTime { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }
        public string deviceNo { get; set; }
        /// <summary>
        /// Through propsData_KB.datas this nests JsonData_KB inside itself, so depth is limited
        /// only by the incoming data.
        /// </summary>
        public List<propsData_KB> props { get; set; }
        public string area { get; set; }
        public string no { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public string prod { get; set; }
        public string propName { get; set; }
        public string basePropId { get; set; }
        public string value { get; set; }
        public string time { get; set; }
        /// <summary>
        /// Unlike the string basePropId, propId is an int, so a bound value must be a whole number.
        /// </summary>
        public int propId { get; set; }
        public double count { get; set; }
        public double min { get; set; }
        public double max { get; set; }
        public double avg { get; set; }
        public double sum { get; set; }
        public string createTime { get; set; }
        public string happenTime { get; set; }
        public string HDate { get; set; }
        public string HTechParamName { get; set; }
        public string HResult { get; set; }
        public string HCount { get; set; }
        public string HSourceCode { get; set; }
        public string HProcNumber { get; set; }
    }

    /// <summary>
    /// Groups one property's name and base id with its list of data points.
    /// </summary>
    public class propsData_KB
    {
        public string propName { get; set; }
        public List<JsonData_KB> datas { get; set; }
        public string basePropId { get; set; }
    }

    /// <summary>
    /// Both fields are strings; nothing in this file uses this type.
    /// </summary>
    public class valueData_KB
    {
        public string beat { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// These are static fields, not const, so code can reassign them at run time. Each path starts
    /// with "/" and is relative, so a base address must be prefixed before a request.
    /// </summary>
    public static class EquipmentType_KB
    {
        ///获取TOKEN
        public static string FindAccessToken = "/api/third/findAccessToken";

        ///获取设备列表
        public static string FindDeviceList = "/api/third/findDeviceList";

        ///查询设备状态
        public static string FindDeviceStatusByNos = "/api/third/findDeviceStatusByNos";

        ///查询指定时间范围内设备生产状态
        public static string FindProdByNosAndTime = "/api/third/findProdByNosAndTime";

        ///查询指定时间范围内各运行模式时间
        public static string FindDeviceStatusTimeByNo = "/api/third/findDeviceStatusTimeByNo";

        ///查询设备属性
        public static string FindPropertyListByNos = "/api/third/findPropertyListByNos";

        ///查询指定时间范围内设备属性数据
        public static string FindDevicePropCalc = "/api/third/findDevicePropCalc";

        /// 日生产状态时间轴
        public static string DayDeviceStatusTimeline = "/api/third/dayDeviceStatusTimeline";

        ///指定时间范围内设备属性详情
        public static string FindAllDevicePropsDetailByTimeRange = "/api/third/findAllDevicePropsDetailByTimeRange";

        /// 查指定时间范围内设备各运行模式时间(批量设备号)
        public static string FindDeviceStatusTimeByNosAndOperationMode = "/api/third/findDeviceStatusTimeByNosAndOperationMode";
    }

    /// <summary>
    /// Simple id and name pair; both default to null.
    /// </summary>
    public class Info_KB
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
