/*
 * Holds relative paths for a set of "/api/third/" web endpoints as static strings, alongside a
 * small class that pairs an Id with a Name.
 */
namespace EquipmentCollectionForm
{
    /// <summary>
    /// The fields are public static but not readonly or const, so any code can reassign them at
    /// runtime. Each path starts with a slash and has no host, so a base address must be joined
    /// with it.
    /// </summary>
    public static class EquipmentType_JL
    {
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

    /// <summary>
    /// Both properties are strings and stay null until set.
    /// </summary>
    public class Info_JL
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }


}
