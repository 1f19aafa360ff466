namespace EquipmentCollectionForm
{
    /// <summary>
    /// Relative paths of the monitoring service's calls; they carry no host, so a base address must
    /// be joined in front. Fields are static and writable, so a change affects every later request.
    /// </summary>
    public static class EquipmentType_JL
    {
        public static string One = "/api/third/findAccessToken";

        public static string Two = "/api/third/findDeviceList";

        public static string Three = "/api/third/findDeviceStatusByNos";

        public static string Four = "/api/third/findProdByNosAndTime";

        public static string Five = "/api/third/findDeviceStatusTimeByNo";

        public static string Six = "/api/third/findPropertyListByNos";

        public static string Seven = "/api/third/findDevicePropCalc";

        public static string Eight = "/api/third/dayDeviceStatusTimeline";

        public static string Nine = "/api/third/findAllDevicePropsDetailByTimeRange";

        public static string Ten = "/api/third/findDeviceStatusTimeByNosAndOperationMode";


    }

    /// <summary>
    /// Holds a device's id and name as strings.
    /// </summary>
    public class Info_JL
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }


}
