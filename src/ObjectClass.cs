/*
 * Defines plain data-holding classes with public get and set properties and no behavior of their
 * own, shaped to hold responses from a device data service. It also holds a static class of
 * relative endpoint paths and a general result envelope. JsonResult carries a single JsonData,
 * while JsonEquipmentData carries a list of them. JsonData and propsData nest recursively, since a
 * JsonData may hold props whose datas are again JsonData lists. Any one payload fills only some
 * fields, and unset ones keep their defaults of null or zero.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Windows.Forms;


namespace EquipmentCollectionForm
{
    public class JsonResult
    {
        public string code { get; set; }
        public string message { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }
        public JsonData data { get; set; }

    }

    /// <summary>
    /// Unlike JsonResult, data here is a list, and device number, name and status sit at the top
    /// level beside code and message.
    /// </summary>
    public class JsonEquipmentData
    {
        public string code { get; set; }
        public string message { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }
        public string deviceNo { get; set; }
        public string deviceName { get; set; }
        public string deviceStatus { get; set; }
        public List<JsonData> data { get; set; }
        
    }

    /// <summary>
    /// One flat type serves many response shapes: time totals, property statistics (count, min,
    /// max, avg, sum), status and production records, and the H-prefixed fields. Every numeric
    /// field is double except propId, which is int.
    /// </summary>
    public class JsonData
    {
        public double onlineTime { get; set; }
        public double offlineTime { get; set; }
        public double standbyTime { get; set; }
        public double runTime { get; set; }
        public string expirationTime { get; set; }
        public string token { get; set; }
        public string deviceNo { get; set; }
        public List<propsData> props { get; set; }
        public string area { get; set; }
        public string no { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public string prod { get; set; }
        public string propName { get; set; }
        public string basePropId { get; set; }
        public string value { get; set; }
        public string time { get; set; }
        public int propId { get; set; }
        public double count { get; set; }
        public double min { get; set; }
        public double max { get; set; }
        public double avg { get; set; }
        public double sum { get; set; }
        public string createTime { get; set; }
        public string happenTime { get; set; }




        /// <summary>
        /// The H-prefixed fields are all strings, including HCount, so a caller must parse any
        /// numeric value itself.
        /// </summary>
        public string HDate { get; set; }


        public string HTechParamName { get; set; }



        public string HResult { get; set; }



        public string HCount { get; set; }



        public string HSourceCode { get; set; }

        public string HProcNumber { get; set; }


    }

    /// <summary>
    /// Groups the readings for one property; each entry in datas is a JsonData, so property values
    /// reuse the same flat type.
    /// </summary>
    public class propsData{
        public string propName { get; set; }
        public List<JsonData> datas { get; set; }
        public string basePropId { get; set; }
    }

    public class valueData
    {
        public string beat { get; set; }
        public string type { get; set; }


    }






    /// <summary>
    /// Paths start with a slash and have no host, so a caller must join them to a base address; the
    /// fields are static but not readonly, so any code can reassign them.
    /// </summary>
    public static class EquipmentType {

        public static string FindAccessToken = "/api/third/findAccessToken";
        public static string FindDeviceList = "/api/third/findDeviceList";
        public static string FindDeviceStatusByNos = "/api/third/findDeviceStatusByNos";
        public static string FindProdByNosAndTime = "/api/third/findProdByNosAndTime";
        public static string FindDeviceStatusTimeByNo = "/api/third/findDeviceStatusTimeByNo";
        public static string FindPropertyListByNos = "/api/third/findPropertyListByNos";
        public static string FindDevicePropCalc = "/api/third/findDevicePropCalc";

        /// <summary>
        /// 查询设备状态时间轴
        /// </summary>
        public static string DayDeviceStatusTimeline = "/api/third/dayDeviceStatusTimeline";
        /// <summary>
        /// This route string itself ends in the _v1 suffix, unlike the others here.
        /// </summary>
        public static string FindAllDevicePropsDetailByTimeRange = "/api/third/findAllDevicePropsDetailByTimeRange_v1";
        public static string FindDeviceStatusTimeByNosAndOperationMode = "/api/third/findDeviceStatusTimeByNosAndOperationMode";

    }

    /// <summary>
    /// A simple pair of an identifier and a name, both held as strings.
    /// </summary>
    public class Info
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// General envelope whose payload can travel as an untyped object, a DataTable, a list, or a
    /// dictionary keyed by object; IsHavingPermissions is an Int32, not a bool.
    /// </summary>
    public class json
    {
        public string code { get; set; }
        public Int32 count { get; set; }
        public string Message { get; set; }
        public object data { get; set; }
        public DataTable dataTable { get; set; }
        public List<Object> list { get; set; }
        public Dictionary<Object, Object> Dictlist { get; set; }
        public string Verify { get; set; }

        public string HInterID { get; set; }
        public Int32 IsHavingPermissions { get; set; }
    }
}
