/*
 * Two plain data holders: one keeps a pair of timestamps, and the other keeps one collected result
 * per device and parameter, with a decimal count and a creation time.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace EquipmentCollectionForm
{
    public class LastCollectTimeData
    {
        public DateTime LastCollectTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
    }
    
    public class CollectDataItem
    {
        public string DeviceNo { get; set; }
        public string ParameterName { get; set; }
        public string Result { get; set; }
        public decimal Count { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
