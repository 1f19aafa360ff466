/*
 * Starts the plant screen named by the first command-line argument, HZ, JiuLing or KB, or the main
 * screen when there is no argument or another one.
 */
using System;
using System.Windows.Forms;

namespace EquipmentCollectionForm
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string plant = args.Length > 0 ? args[0] : "";
            Application.Run(plant == "HZ" ? new EquipmentCollectionForm_HZ()
                : plant == "JiuLing" ? new EquipmentCollectionForm_JiuLing()
                : plant == "KB" ? (Form)new EquipmentCollectionForm_KB()
                : new EquipmentCollectionForm());
        }
    }
}
