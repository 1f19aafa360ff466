/*
 * Runs a WinForms station that gathers equipment data and writes it into database tables through
 * DBHelper. For the first device entry, a batch barcode and a maker are looked up, a start/end
 * window is stamped, CSV files are read into the shared dt table by Xt_CSVReadText, and Save turns
 * the rows into an inspection bill inside one transaction. For the other two entries, the
 * one-minute timer logs in to an HTTP device API, pulls readings for the window from TimeDate to
 * now, builds a JSON text of records and hands it to DataSave, which inserts one temp row per
 * record. A ten-minute timer asks a stored procedure which orders need output reports and posts
 * one for each order with a positive quantity. Every API call goes through getUrl, EquipmentList
 * or EquipResultList, which show failures in a message box and return a default result, while
 * CustomWriteLog keeps a daily text log.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EquipmentCollectionForm
{
    public partial class EquipmentCollectionForm : Form
    {
        /// <summary>
        /// Single result object that Xt_CSVReadText fills and returns on every call, so each import
        /// overwrites the code, message and table left by the one before.
        /// </summary>
        json objJsonResult = new json();
        /// <summary>
        /// Rows from the last CSV import: four text columns with HDate last.
        /// SaveFullInspectionOfNuts reads the first three as measured values, and a failed import
        /// sets this to null.
        /// </summary>
        DataTable dt = new DataTable();
        //创建数据库类对象 
        public DBHelper oCN = new DBHelper();
        /// <summary>
        /// Static lock shared by all instances, so CustomWriteLog calls from any thread write the
        /// log file one at a time.
        /// </summary>
        private static readonly object lockObj = new object();
        /// <summary>
        /// End of the last collected window for the timed devices: empty until the first run, which
        /// starts from txtBegin, then set to each run's end time so the next run picks up where the
        /// last one stopped.
        /// </summary>
        public string TimeDate = "";

        public EquipmentCollectionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Locks the boxes that the code fills itself, keeps Save off until there is something to
        /// save, shows a grey placeholder in the maker box and loads the device list, whose binding
        /// selects the first entry.
        /// </summary>
        private void EquipmentCollectionForm_Load(object sender, EventArgs e)
        {
            txtBegin.ReadOnly = true;
            txtEnd.ReadOnly = true;
            txtLj.ReadOnly = true;
            btnSave.Enabled = false;
            txtHMaterNumber.ReadOnly = true;
            txtHMakerNumber.ReadOnly = true;
            this.txtHMaker.ForeColor = Color.LightGray;
            this.txtHMaker.Text = "请输入用户编码!";
            bindCbox();
        }

        /// <summary>
        /// A batch number counts as confirmed only once its box is read-only, which Get_DisplayBard
        /// or choosing a timed device sets; typed text alone is refused.
        /// </summary>
        private void btnBegin_Click(object sender, EventArgs e)
        {
            if (txtHBathNo.Text == "" || txtHBathNo.ReadOnly == false)
            {
                MessageBox.Show("请输入批次号进行确认!");
                return;
            }
            // The start is kept as text to the second; Xt_CSVReadText and the save methods parse
            // it again, and SaveNutPressFit uses it as its first window start.
            this.txtBegin.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            btnBegin.Enabled = false;
            // Only the second list entry runs on the minute timer from here; for the CSV entry the
            // start time is just stored.
            if (this.cmbEquipFile.SelectedIndex == 1)
            {
                txtHBathNo.ReadOnly = true;
                this.timer.Enabled = true;
            }
        }

        /// <summary>
        /// An end needs a start first; for the second entry it also enables Save, since that path
        /// needs no file.
        /// </summary>
        private void btnEnd_Click(object sender, EventArgs e)
        {
            if (txtBegin.Text == "")
            {
                MessageBox.Show("请点击开始按钮进行开始确认!");
                return;
            }
            this.txtEnd.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            btnEnd.Enabled = false;

            if (this.cmbEquipFile.SelectedIndex == 1)
            {
                btnSave.Enabled = true;
            }
        }

        /// <summary>
        /// Files may be picked only once both ends of the window are set, because Xt_CSVReadText
        /// filters rows by them.
        /// </summary>
        private void btnLj_Click(object sender, EventArgs e)
        {
            if (txtEnd.Text == "")
            {
                MessageBox.Show("请点击结束按钮进行结束确认!");
                return;
            }
            // Several files may be picked at once; all of them are read into one table.
            using (OpenFileDialog od = new OpenFileDialog() { Multiselect = true })
            {
                DialogResult result = od.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Save is enabled as soon as a file is picked, before the read is known to
                    // succeed.
                    btnSave.Enabled = true;
                    // With several files selected, FileName is the first one, so the box shows
                    // only that path while every name in FileNames is read.
                    string file = od.FileName;
                    txtLj.Text = file;
                    //读取文件内容  
                    this.objJsonResult = this.Xt_CSVReadText(od.FileNames, 1);
                    // The form's dt is replaced here and is null after a failed read, which the
                    // message below reports.
                    dt = objJsonResult.dataTable;
                    if (objJsonResult.code == "0")
                    {
                        MessageBox.Show(objJsonResult.Message);
                    }
                    else
                    {
                        // Rows are appended without clearing the list, so picking files again adds
                        // to what is already shown.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            ListData.Items.Add("底孔直径:" + dt.Rows[i]["BottomHoleDiameter"].ToString() +
                                ",有无螺牙检测数据:" + dt.Rows[i]["TestingData"].ToString() +
                                ",有无螺牙检测结果:" + dt.Rows[i]["DetectionResult"].ToString() +
                                ",时间:" + dt.Rows[i]["HDate"].ToString());
                        }
                    }
                }

            }
        }
        //<summary>  
        //(读取CSV文件文本) 
        //</summary>  
        //<returns></returns>
        public json Xt_CSVReadText(string[] FilePath, int num)
        {
            // Reads one or more comma-separated files in GB2312 into a raw table, then reshapes
            // each raw row whose date falls in the start/end window into two output rows. Any
            // failure, such as an unreadable file, too many fields, a bad date or a missing
            // column, is caught and returned as code "0" with the exception message.
            try
            {
                // num only names the table; the four columns are looked up by name in btnLj_Click
                // and SaveFullInspectionOfNuts.
                DataTable dt_tmp = new DataTable(num.ToString());

                dt_tmp.Columns.Add("BottomHoleDiameter");
                dt_tmp.Columns.Add("TestingData");
                dt_tmp.Columns.Add("DetectionResult");
                dt_tmp.Columns.Add("HDate");

                // Raw table whose columns come from the first file's header line.
                DataTable dt2 = new DataTable();
                for (int i = 0; i < FilePath.Length; i++)
                {
                    using (StreamReader sr = new StreamReader(FilePath[i], Encoding.GetEncoding("gb2312")))
                    {

                        // The first line of every file is read; only the first file's line becomes
                        // the header and the others are dropped, so all files must share one
                        // layout.
                        string[] dtArray = sr.ReadLine()?.Split(',');

                        // The header is taken only when the first file has a line; an empty first
                        // file leaves the raw table with no columns, and any data row then fails
                        // the read.
                        if (dtArray != null && i == 0)
                        {
                            foreach (string dtStr in dtArray)
                            {
                                dt2.Columns.Add(dtStr.Trim());
                            }
                        }
                        string rowStr;
                        while ((rowStr = sr.ReadLine()) != null)
                        {
                            // Fields go into the header's columns by position; a line with more
                            // fields than columns throws and fails the whole read, while a shorter
                            // one leaves the remaining cells empty.
                            string[] rowArray = rowStr.Split(',');
                            DataRow dr = dt2.NewRow();
                            for (int j = 0; j < rowArray.Length; j++)
                            {
                                dr[j] = rowArray[j].Trim();
                            }
                            dt2.Rows.Add(dr);
                        }
                    }
                }

                // Both window texts must parse as dates, or the read fails.
                DateTime begin = DateTime.Parse(txtBegin.Text);
                DateTime end = DateTime.Parse(txtEnd.Text);
                // Each raw row holds two readings side by side: columns 0/1 are two values of the
                // first kind, 2/3 of the second and 4/5 of the third, and columns 6 and 7 give a
                // date and a time joined by a space. With fields a0..a7, j = 0 yields (a0, a2, a4)
                // and j = 1 yields (a1, a3, a5), both with the same parsed time.
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        DateTime date = DateTime.Parse(dt2.Rows[i][dt2.Columns[6]].ToString() + ' ' + dt2.Rows[i][dt2.Columns[7]].ToString());

                        // The window is inclusive at both ends, so a reading stamped exactly at
                        // the start or end is kept.
                        if (date >= begin && date <= end)
                        {
                            DataRow dr = dt_tmp.NewRow();
                            dr["BottomHoleDiameter"] = dt2.Rows[i][dt2.Columns[j]].ToString();
                            dr["TestingData"] = dt2.Rows[i][dt2.Columns[j + 2]].ToString();
                            dr["DetectionResult"] = dt2.Rows[i][dt2.Columns[j + 4]].ToString();
                            // HDate is written back in yyyy-MM-dd HH:mm:ss form, so later parsing
                            // and the list see one format.
                            dr["HDate"] = (DateTime.Parse(dt2.Rows[i][dt2.Columns[6]].ToString() + ' ' + dt2.Rows[i][dt2.Columns[7]].ToString())).ToString("yyyy-MM-dd HH:mm:ss");

                            dt_tmp.Rows.Add(dr);
                        }
                    }
                }
                // count is 1 on success whatever the number of rows, even when none fell in the
                // window.
                objJsonResult.code = "1";
                objJsonResult.count = 1;
                objJsonResult.Message = "";
                objJsonResult.dataTable = dt_tmp;
                return objJsonResult;
            }
            catch (Exception ex)
            {
                objJsonResult.code = "0";
                objJsonResult.count = 0;
                objJsonResult.Message = ex.Message;
                objJsonResult.dataTable = null;
                return objJsonResult;
            }
        }

        /// <summary>
        /// Enter in the batch box looks the barcode up, but only after a maker has been chosen
        /// through SelectHMaker, which fills the maker number.
        /// </summary>
        private void txtHBathNo_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (txtHMakerNumber.Text == "")
                {
                    MessageBox.Show("请输入制单人信息!");
                    return;
                }
                Get_DisplayBard();
            }
        }
        /// <summary>
        /// Treats the text in the batch box as a barcode, looks it up in Gy_BarCodeBill joined to
        /// the material table, and replaces the barcode with the bill's batch number while filling
        /// the material number and the hidden material ID label.
        /// </summary>
        public void Get_DisplayBard()
        {
            string sNumber = txtHBathNo.Text;
            // Quotes are doubled so the barcode stays inside its SQL literal; a null text counts
            // as empty.
            DataSet ds = oCN.RunProcReturn("select HBatchNo,m.HNumber,a.HMaterID from Gy_BarCodeBill a left join Gy_Material m on a.HMaterID = m.HItemID where HBarCode='" + (sNumber ?? "").Replace("'", "''") + "'", "Gy_BarCodeBill");
            // If the barcode matches several rows, only the first is used.
            if (ds.Tables[0].Rows.Count == 0)
            {
                MessageBox.Show("条码查无数据!");
            }
            else
            {
                txtHBathNo.Text = ds.Tables[0].Rows[0]["HBatchNo"].ToString();
                txtHMaterNumber.Text = ds.Tables[0].Rows[0]["HNumber"].ToString();
                HMaterID.Text = ds.Tables[0].Rows[0]["HMaterID"].ToString();
            }
            // The box is locked even when nothing was found, so the typed text then counts as a
            // confirmed batch number for btnBegin_Click.
            txtHBathNo.ReadOnly = true;
        }

        /// <summary>
        /// Clears the batch, window, file and list so a new run can start, and stops the minute
        /// timer; the maker, TimeDate and the ten-minute timer are left as they are, and the
        /// material ID label goes to "0".
        /// </summary>
        private void btnRest_Click(object sender, EventArgs e)
        {
            txtHBathNo.Text = "";
            txtHMaterNumber.Text = "";
            HMaterID.Text = "0";
            txtHBathNo.ReadOnly = false;
            btnBegin.Enabled = true;
            txtBegin.Text = "";
            btnEnd.Enabled = true;
            txtEnd.Text = "";
            btnSave.Enabled = false;
            txtLj.Text = "";
            ListData.Items.Clear();
            timer.Enabled = false;
        }

        /// <summary>
        /// Logs in once, then starts the save for the entry named by the combo text. The save
        /// methods are async void and not awaited, so Save is switched off right after they start;
        /// SaveFullInspectionOfNuts turns it back on when it stops early or fails.
        /// </summary>
        private async void btnSave_Click(object sender, EventArgs e)
        {
            var dr = MessageBox.Show("确认保存?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (dr == DialogResult.Yes)
            {
                // The base API address comes from Config/SQLAPI.config under the application
                // folder; each endpoint path from EquipmentType is appended to it.
                string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "sUrl");
                JsonResult jsonResult = await FindAccessToken(Url);
                // A failed login has shown its message, and the button stays on for another try.
                if (jsonResult?.data == null)
                {
                    return;
                }
                // Dispatch goes by display text, so these cases must match the names set in
                // bindCbox.
                string EquipFile = cmbEquipFile.Text;
                switch (EquipFile)
                {
                    case "螺母全检":
                        SaveFullInspectionOfNuts(jsonResult.data.token, Url);
                        break;
                    case "螺母压装":
                        SaveNutPressFit(Url, jsonResult.data.token, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        break;    
                    case "注塑机#07":
                        SaveInjectionMoldingMachine(jsonResult.data.token, Url, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        break;
                }
                btnSave.Enabled = false;
            }
        }

        /// <summary>
        /// Builds one inspection bill for the CSV entry: quantities come from the device API for
        /// the window, limits from the material's inspection scheme and values from the imported
        /// dt. Grid rows, entry rows and the main row are written in one transaction; an exception
        /// rolls it back and turns Save on again.
        /// </summary>
        public async void SaveFullInspectionOfNuts(string token, string url)
        {
            try
            {
                JsonEquipmentData jsonResult = await FindDeviceList(url, token);
                if (jsonResult.code != "0")
                {
                    btnSave.Enabled = true;
                    MessageBox.Show("设备列表报错:" + jsonResult.message);
                    return;
                }
                // nos ends as the last device number equal to the selected combo value, or stays
                // empty when none matches and is sent that way.
                string nos = "";
                for (int i = 0; i < jsonResult.data.Count; i++)
                {
                    if (jsonResult.data[i].no == cmbEquipFile.SelectedValue.ToString())
                    {
                        nos = jsonResult.data[i].no;
                    }
                }
                //数量采集
                string HBegin = txtBegin.Text;
                string HEnd = txtEnd.Text;
                // The same variable is reused for the sums response.
                jsonResult = await FindDevicePropCalc(url, token, nos, HBegin, HEnd);
                if (jsonResult.code != "0")
                {
                    btnSave.Enabled = true;
                    MessageBox.Show("数量获取报错:" + jsonResult.message);
                    return;
                }
                double HInSpectQty = 0;
                double HRightQty = 0;
                double HUnRightQty = 0;
                double HUnKnowQty = 0;

                // Sums are sorted by prop ID: 469 goes to HRightQty, 470 to HUnRightQty, 606 to
                // HUnKnowQty and 173 is skipped; an ID that appears again later overwrites the
                // earlier sum.
                for (int i = 0; i < jsonResult.data.Count; i++)
                {
                    if (jsonResult.data[i].propId == 173)
                    {
                    }
                    else if (jsonResult.data[i].propId == 469)
                    {
                        HRightQty = jsonResult.data[i].sum;
                    }
                    else if (jsonResult.data[i].propId == 606)
                    {
                        HUnKnowQty = jsonResult.data[i].sum;
                    }
                    else if (jsonResult.data[i].propId == 470)
                    {
                        HUnRightQty = jsonResult.data[i].sum;
                    }

                }
                // The inspected quantity is the sum of the three, e.g. 90 + 7 + 3 = 100.
                HInSpectQty = HRightQty + HUnKnowQty + HUnRightQty;
                string HNumber = "";
                int HSourceID = 0;
                string HSourceNumber = "";
                // Instrument and source numbers depend on the entry name; for a name outside these
                // cases both stay empty.
                switch (cmbEquipFile.Text)
                {
                    case "螺母全检":
                        HNumber = "LMJC";
                        HSourceNumber = "1030";
                        break;
                    case "螺母压装":
                        HNumber = "LMYZ";
                        HSourceNumber = "1029";
                        break;
                }
                DataSet dsSouce = oCN.RunProcReturn("select * from Gy_Source with(nolock) where HNumber='" + HSourceNumber + "'", "Gy_Source");
                if (dsSouce.Tables[0].Rows.Count == 0)
                {
                    btnSave.Enabled = true;
                    MessageBox.Show("生产资源查无数据!");
                    return;
                }
                // The HItemID of the first matching source must parse as an integer.
                HSourceID = int.Parse(dsSouce.Tables[0].Rows[0]["HItemID"].ToString());

                // Each returned row is one check item of the material's scheme for the chosen
                // instrument, carrying its limits, analysis method, process and instrument.
                DataSet ds = oCN.RunProcReturn("select a.HInterID HQCSchemeID,b.HQCCheckItemID, ch.HNumber HQCCheckItemNumber,m.HNumber,HUpLimit,HDownLimit,HTargetVal,a.HProcID,b.HInspectInstruMentID\r\n" +
                                                                    ",b.HAnalysisMethod \r\n" +
                                                               "from  Gy_QCCheckProjectMain a with(nolock)  \r\n" +
                                                               "inner join Gy_QCCheckProjectSub b with(nolock) on a.HInterID=b.HInterID \r\n" +
                                                               "left join Gy_Material m with(nolock) on a.HMaterID=m.HItemID\r\n" +
                                                               "left join Gy_QCCheckItem ch with(nolock) on b.HQCCheckItemID=ch.HItemID \r\n" +
                                                               "left join Gy_InspectInstruMent ment on b.HInspectInstruMentID=ment.HItemID\r\n" +
                                                               "where m.HNumber='" + SqlText(txtHMaterNumber.Text) + "' and ment.HNumber='" + HNumber + "'", "Gy_QCCheckProjectMain");
                // No scheme for this material and instrument stops the save before the transaction
                // opens.
                if (ds.Tables[0].Rows.Count <= 0)
                {
                    btnSave.Enabled = true;
                    MessageBox.Show("当前物料没有对应的检验方案!");
                    return;
                }
                string sExeReturnInfo = "";
                var BillType = "7519";
                // Bill ID and bill number for bill type 7519 are taken from DBHelper before the
                // transaction opens.
                long HInterID = oCN.CreateBillID_Prod(BillType, ref sExeReturnInfo);
                string HBillNo = oCN.CreateBillCode(BillType, ref sExeReturnInfo, true);
                // dt's last column is HDate, so with its four columns at most three check items
                // fit; more scheme rows than value columns stop the save.
                if (ds.Tables[0].Rows.Count > dt.Columns.Count - 1)
                {
                    btnSave.Enabled = true;
                    MessageBox.Show("当前物料的检验方案与Excel的列不匹配!");
                    return;
                }
                // From here every insert runs in DBHelper's transaction, which is committed only
                // after the main row.
                oCN.BeginTran();
                string HProcID = ds.Tables[0].Rows[0]["HProcID"].ToString();
                string HMaterID = this.HMaterID.Text;
                string HQCSchemeID = ds.Tables[0].Rows[0]["HQCSchemeID"].ToString();
                string HBatchNo = txtHBathNo.Text;
                // Overall result for the bill: it stays 1 only while every entry result is 1.
                int HLastResults = 1;
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int HLastResult = 1;
                    //计算方法
                    string HAnalysisMethod = ds.Tables[0].Rows[i]["HAnalysisMethod"].ToString();
                    decimal HUpLimit = 0;
                    decimal HDownLimit = 0;
                    // For method "2" the limits are offsets from the target, e.g. target 5.0 with
                    // HUpLimit 0.1 and HDownLimit -0.1 gives a range of 4.9 to 5.1; other methods
                    // leave both at 0 and read the value itself as the result. All three fields
                    // must parse as decimals.
                    if (HAnalysisMethod == "2")
                    {
                        HUpLimit = decimal.Parse(ds.Tables[0].Rows[i]["HTargetVal"].ToString()) + decimal.Parse(ds.Tables[0].Rows[i]["HUpLimit"].ToString());
                        HDownLimit = decimal.Parse(ds.Tables[0].Rows[i]["HTargetVal"].ToString()) + decimal.Parse(ds.Tables[0].Rows[i]["HDownLimit"].ToString());

                    }

                    // Walks the value columns, skipping the last one (HDate), and maps each to the
                    // code that the scheme's check item number must contain.
                    for (int j = 0; j < dt.Columns.Count - 1; j++)
                    {
                        string HQCCheckItemName = "";
                        switch (dt.Columns[j].ColumnName)
                        {
                            case "BottomHoleDiameter":
                                HQCCheckItemName = "DKZJ";
                                break;
                            case "TestingData":
                                HQCCheckItemName = "LYJCSJ";
                                break;
                            case "DetectionResult":
                                HQCCheckItemName = "LYJCJG";
                                break;
                        }

                        // Only the first column whose code occurs in the item number is used; the
                        // break after its rows ends the column loop.
                        if (ds.Tables[0].Rows[i]["HQCCheckItemNumber"].ToString().Contains(HQCCheckItemName))
                        {
                            // Every imported row inside the window adds one grid row, with HSEQ
                            // taken from the row's position in dt, so rows outside the window
                            // leave gaps in the sequence.
                            for (int k = 0; k < dt.Rows.Count; k++)
                            {
                                if (DateTime.Parse(dt.Rows[k]["HDate"].ToString()) >= DateTime.Parse(HBegin)
                                    && DateTime.Parse(dt.Rows[k]["HDate"].ToString()) <= DateTime.Parse(HEnd))
                                {
                                    // The cell must parse as a decimal in the current culture, or
                                    // the whole save rolls back.
                                    decimal HInSpectValue = decimal.Parse(dt.Rows[k][dt.Columns[j].ColumnName].ToString());
                                    int HInSpectResult = 1;
                                    if (HAnalysisMethod == "2")
                                        HInSpectResult = (HInSpectValue > HUpLimit || HDownLimit > HInSpectValue) ? 0 : 1;
                                    else
                                    {
                                        // Outside method "2" the value must be a whole number
                                        // written without a decimal part, e.g. 1 or 0; a value
                                        // such as 1.0 keeps its decimal text, fails int.Parse and
                                        // rolls the save back.
                                        HInSpectResult = int.Parse(HInSpectValue.ToString());
                                    }

                                    // Any failing value sets the entry result to 0, and it stays 0
                                    // for the rest of the rows.
                                    if (HInSpectResult == 1 && HLastResult != 0)
                                    {
                                        HLastResult = 1;
                                    }
                                    else
                                    {
                                        HLastResult = 0;
                                    }
                                    //值
                                    string sInSpectValue = HInSpectValue.ToString(CultureInfo.InvariantCulture);
                                    // The same value fills all three value columns, formatted with
                                    // invariant culture so the SQL text uses a dot as decimal
                                    // separator whatever the machine's locale.
                                    oCN.RunProc("Insert into QC_StockCheckBillSub_ValueGrid " +
                                        " (HInterID,HEntryID,HSEQ,HInSpectResult,HInSpectValue,HInSpectValueB,HInSpectValueT)" +
                                        "values(" +
                                        HInterID + "," + (i + 1) + "," + (k + 1) + "," + HInSpectResult + "," + sInSpectValue
                                        + "," + sInSpectValue
                                        + "," + sInSpectValue + ") ");

                                }
                            }
                            break;
                        }

                    }
                    //检验单子表
                    oCN.RunProc("Insert into QC_StockCheckBillSub " +
                        " (HInterID,HBillNo_bak,HEntryID,HCloseMan,HEntryCloseDate,HCloseType,HRemark,HSourceInterID,HSourceEntryID,HSourceBillNo,HSourceBillType,HRelationQty,HRelationMoney,HQCCheckItemID,HQCStd,HUnit,HQCNote,HResult,HMax,HMin,HAvg,HSampleSchemeID,HSampleQty,HSampleDamageQty,HAcceptQty,HRejectQty,HSampleUnRightQty,HStatus,HUnitID,HInspectVal,HTargetVal,HUpLimit,HDownLimit,HUpOffSet,HDownOffSet,HKeyInspect,HAnalysisMethod,HInspectInstruMentID,HInspectResult) values(" +
                        HInterID + ",'" + HBillNo + "'," + (i + 1) + ",'',getdate(),0,'',0,0,'','',0,0," + ds.Tables[0].Rows[i]["HQCCheckItemID"].ToString() + ",'" +
                        ds.Tables[0].Rows[i]["HTargetVal"].ToString() + "','','','" + HLastResult + "','" +
                        ds.Tables[0].Rows[i]["HUpLimit"].ToString() + "','" +
                        ds.Tables[0].Rows[i]["HDownLimit"].ToString() + "','',0,0,0,0,0,0,'',0,'','" +
                        ds.Tables[0].Rows[i]["HTargetVal"].ToString() + "','" +
                        ds.Tables[0].Rows[i]["HUpLimit"].ToString() + "','" +
                        ds.Tables[0].Rows[i]["HDownLimit"].ToString() + "','','',0,'" +
                        HAnalysisMethod + "'," + ds.Tables[0].Rows[i]["HInspectInstruMentID"].ToString() +
                        ",'" + HLastResult + "') ");
                    // Folds this entry's result into the bill result: once any entry is 0 the bill
                    // result stays 0.
                    if (HLastResult == 1 && HLastResults != 0)
                    {
                        HLastResults = 1;
                    }
                    else
                    {
                        HLastResults = 0;
                    }
                }
                //检验单母表
                oCN.RunProc("Insert Into QC_StockCheckBillMain (HBillType,HBillSubType,HInterID,HBillNo,HBillStatus,HDate,HMaker,HMakeDate,HYear,HPeriod,HRemark,HSourceID,HICMOInterID,HICMOBillNo,HICMOQty,HProcExchInterID,HProcExchEntryID,HProcExchBillNo,HProcExchQty,HMaterID,HFirstCheckEmp,HLastResult,HMainSourceInterID,HMainSourceEntryID,HMainSourceBillNo,HMainSourceBillType,HICMOEntryID,HQCSchemeID,HShiftsID,HErrTreatment,HProcID,HBatchNo,HInSpectQty ,HRightQty ,HUnRightQty ,HUnKnowQty )  values('" + BillType + "','" + BillType + "'," + HInterID + ",'" + HBillNo + "',1,getdate(),'" + SqlText(txtHMaker.Text) + "',getdate()," +
                    DateTime.Now.Year + "," + DateTime.Now.Month + ",'',"
                    + HSourceID + ",0,'',0,0,0,'',0," + HMaterID + ",'" + SqlText(labHMakerID.Text) + "', " + HLastResults + ",0,0,'','',0," + HQCSchemeID + ",0,'',"
                    + HProcID + ",'" + SqlText(HBatchNo) + "'," + HInSpectQty + "," + HRightQty + ", " + HUnRightQty + ", " + HUnKnowQty + ") ");
                // The main row written above carries the four API quantities, the overall result,
                // the maker name and ID from SelectHMaker and the current year and month;
                // committing here ends the transaction.
                oCN.Commit();
                MessageBox.Show("保存成功!");
            }
            catch (Exception ex)
            {
                // A failure after BeginTran rolls back what the save wrote and frees the
                // connection; with no transaction open this does nothing.
                oCN.RollBack();
                btnSave.Enabled = true;
                MessageBox.Show("保存失败!" + ex.Message);
            }
        }

        /// <summary>
        /// Posts form fields and deserializes a success body as JsonResult, with a new HttpClient
        /// made and disposed on each call. A body of JSON null yields a null result, which callers
        /// handle with ?. before reading data.
        /// </summary>
        public async Task<JsonResult> getUrl(string url, FormUrlEncodedContent formData)
        {
            using (HttpClient client = new HttpClient())
            {
                JsonResult jsonResult = new JsonResult();
                // On a non-success status or a failed request a message box is shown and the
                // default object is returned with its data unset, so callers check data first.
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, formData);
                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        jsonResult = JsonConvert.DeserializeObject<JsonResult>(responseBody);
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
        /// Sends a POST with the given content when Type is "POST" and a GET for any other value,
        /// then deserializes a success body as JsonEquipmentData; a failed status shows the status,
        /// URL and current time, and any exception shows its message, both returning the default
        /// object.
        /// </summary>
        public async Task<JsonEquipmentData> EquipmentList(string url, StringContent postData, string Type)
        {
            using (HttpClient client = new HttpClient())
            {
                JsonEquipmentData jsonResult = new JsonEquipmentData();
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
                        jsonResult = JsonConvert.DeserializeObject<JsonEquipmentData>(responseBody);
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

        /// <summary>
        /// Same request shape as EquipmentList but reads the body as JsonResult, whose data the
        /// duration callers read as one object with time fields.
        /// </summary>
        public async Task<JsonResult> EquipResultList(string url, StringContent postData, string Type)
        {
            using (HttpClient client = new HttpClient())
            {
                JsonResult jsonResult = new JsonResult();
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
                        jsonResult = JsonConvert.DeserializeObject<JsonResult>(responseBody);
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
        /// <summary>
        /// Logs in with fixed form fields; callers take the token from data.token and must check
        /// data first. The timer handlers repeat this request inline.
        /// </summary>
        public async Task<JsonResult> FindAccessToken(string url)
        {
            string urls = url + EquipmentType.FindAccessToken;
            var formData = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("userName", "mes"),
                new KeyValuePair<string, string>("password", "YOUR_API_PASSWORD")
            });
            JsonResult jsonResult = await getUrl(urls, formData);
            return jsonResult;

        }

        /// <summary>
        /// Device list request with only the token in its JSON body; callers treat code "0" as
        /// success.
        /// </summary>
        public async Task<JsonEquipmentData> FindDeviceList(string url, string token)
        {
            string urls = url + EquipmentType.FindDeviceList;
            var postData = new StringContent("{\"token\":\"" + token + "\"}", Encoding.UTF8, "application/json");
            JsonEquipmentData jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// basePropIds in the config is a comma list that is wrapped here into a JSON array, and
        /// nos "A,B" becomes deviceNos ["A","B"]. The token is masked as *** before the body is
        /// logged.
        /// </summary>
        public async Task<JsonEquipmentData> FindAllDevicePropsDetailByTimeRange(string url, string token, string nos, string HBegin, string HEnd)
        {
            string basePropIds = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "basePropIds");
            basePropIds = "[" + basePropIds + "]";
            nos = nos.Replace(",", "\",\"");
            string stringJson = "{\"token\":\"" + token + "\",\"deviceNos\":[\"" + nos + "\"],\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\",\"basePropIds\":" + basePropIds + "}";
            string urls = url + EquipmentType.FindAllDevicePropsDetailByTimeRange;
            CustomWriteLog("工艺参数接口：'" + urls + "' 参数值： '" + stringJson.Replace("\"token\":\"" + token + "\"", "\"token\":\"***\"") + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            JsonEquipmentData jsonEquipment = await EquipmentList(urls, postData, "POST");
            return jsonEquipment;
        }
        /// <summary>
        /// Asks for the sums of four fixed prop IDs for one deviceNo over the window; nos is sent
        /// as a single string, so a comma list stays one value.
        /// </summary>
        public async Task<JsonEquipmentData> FindDevicePropCalc(string url, string token, string nos, string HBegin, string HEnd)
        {
            string stringJson = "{\"token\":\"" + token + "\",\"deviceNo\":\"" + nos + "\",\"propIds\":[606,173,469,470],\"beginTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType.FindDevicePropCalc;
            CustomWriteLog("获取不良数，合数数，可疑数 总数：'" + urls + "' 参数值： '" + stringJson.Replace("\"token\":\"" + token + "\"", "\"token\":\"***\"") + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }

        

        /// <summary>
        /// Turns "A,B" into the quoted list "A","B" inside the nos array, so one call covers
        /// several devices.
        /// </summary>
        public async Task<JsonEquipmentData> FindDeviceStatusByNos(string url, string token, string nos)
        {
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            string stringJson = "{\"token\":\"" + token + "\",\"nos\":[" + nos + "]}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType.FindDeviceStatusByNos;
            CustomWriteLog("设备运行状态：'" + urls + "' 参数值： '" + stringJson.Replace("\"token\":\"" + token + "\"", "\"token\":\"***\"") + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// Output request built the same way, with the window passed as startTime and endTime.
        /// </summary>
        public async Task<JsonEquipmentData> FindProdByNosAndTime(string url, string token, string nos, string HBegin, string HEnd)
        {
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            string stringJson = "{\"token\":\"" + token + "\",\"nos\":[" + nos + "],\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType.FindProdByNosAndTime;
            CustomWriteLog("设备时间段产量：'" + urls + "' 参数值： '" + stringJson.Replace("\"token\":\"" + token + "\"", "\"token\":\"***\"") + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData jsonResult = await EquipmentList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// no is sent as a single quoted string, so one device number is expected, e.g. A gives
        /// "no":"A".
        /// </summary>
        public async Task<JsonResult> FindDeviceStatusTimeByNo(string url, string token, string nos, string HBegin, string HEnd)
        {
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            string stringJson = "{\"token\":\"" + token + "\",\"no\":" + nos + ",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType.FindDeviceStatusTimeByNo;
            CustomWriteLog("设备运行时间接口：'" + urls + "' 参数值： '" + stringJson.Replace("\"token\":\"" + token + "\"", "\"token\":\"***\"") + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonResult jsonResult = await EquipResultList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// Sends the same body as FindDeviceStatusTimeByNo to a different endpoint, with its own
        /// log text.
        /// </summary>
        public async Task<JsonResult> FindDeviceStatusTimeByNosAndOperationMode(string url, string token, string nos, string HBegin, string HEnd)
        {
            nos = nos.Replace(",", "\",\"");
            nos = "\"" + nos + "\"";
            string stringJson = "{\"token\":\"" + token + "\",\"no\":" + nos + ",\"startTime\":\"" + HBegin + "\",\"endTime\":\"" + HEnd + "\"}";
            var postData = new StringContent(stringJson, Encoding.UTF8, "application/json");
            string urls = url + EquipmentType.FindDeviceStatusTimeByNosAndOperationMode;
            CustomWriteLog("注塑机的 开机接口：'" + urls + "' 参数值： '" + stringJson.Replace("\"token\":\"" + token + "\"", "\"token\":\"***\"") + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonResult jsonResult = await EquipResultList(urls, postData, "POST");
            return jsonResult;
        }

        /// <summary>
        /// Fixed device list: each Id is the device number returned as SelectedValue and each Name
        /// is the text that btnSave_Click switches on. Index 0 is the CSV path and indexes 1 and 2
        /// are the timed paths; code elsewhere tests these indexes, so the order matters.
        /// </summary>
        private void bindCbox()
        {
            IList<Info> list = new List<Info>();
            Info info = new Info { Id = "CMR-QC-SE-001", Name = "螺母全检" };
            Info info1 = new Info { Id = "CMR-ZZ-SE-001", Name = "螺母压装" };
            Info info2 = new Info { Id = "ZSJ07", Name = "注塑机#07" };
            list.Add(info);
            list.Add(info1);
            list.Add(info2);
            cmbEquipFile.DataSource = list;
            cmbEquipFile.ValueMember = "Id";
            cmbEquipFile.DisplayMember = "Name";
            cmbEquipFile.SelectedIndex = 0;
            // DropDownList stops free typing, so Text is always one of the three names.
            cmbEquipFile.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// Index 0 enables file picking and stops the minute timer; the ten-minute timer is left
        /// running if it was started.
        /// </summary>
        private void cmbEquipFile_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbEquipFile.SelectedIndex == 0)
            {
                btnLj.Enabled = true;
                this.timer.Enabled = false;

            }
            else
            {
                btnLj.Enabled = false;
                // Choosing a timed entry asks for confirmation; on No the file button stays off
                // and nothing starts.
                DialogResult dr = MessageBox.Show("是否确认开始采集?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dr == DialogResult.Yes)
                {
                    txtHBathNo.ReadOnly = true;
                    // The start is cut to the whole minute, matching the minute-cut times that
                    // timer_Tick passes as window ends.
                    this.txtBegin.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                    btnBegin.Enabled = false;
                    this.timer.Enabled = true;
                    // Both timers start: the minute one collects readings and the ten-minute one
                    // posts output reports.
                    Time_CLHB.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs every 60 seconds once enabled (Interval 60000 ms): logs in afresh, then collects
        /// for the selected timed entry up to the current minute.
        /// </summary>
        private async void timer_Tick(object sender, EventArgs e)
        {
            // Same login request as FindAccessToken, built inline.
            string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "sUrl");
            string urls = Url + EquipmentType.FindAccessToken;
            var formData = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("userName", "mes"),
                new KeyValuePair<string, string>("password", "YOUR_API_PASSWORD")
            });
            JsonResult jsonResult = await getUrl(urls, formData);
            // A failed login has shown its message; nothing is collected this minute.
            if (jsonResult?.data == null)
            {
                return;
            }
            // The window end is cut to the minute, so a tick at 10:05:37 collects up to 10:05:00.
            string time = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
            // Index 0 has nothing to collect on the timer.
            if (cmbEquipFile.SelectedIndex == 1)
            {
                SaveNutPressFit(Url, jsonResult.data.token, time);
            }
            else if (cmbEquipFile.SelectedIndex == 2)
            {
                SaveInjectionMoldingMachine(jsonResult.data.token, Url, time);
            }
        }


        /// <summary>
        /// Collects for the press-fit device over the window from TimeDate to time: each detail
        /// reading adds an OK or NG record and a cycle record, the window's good and NG sums are
        /// added after them, and the whole list goes to DataSave.
        /// </summary>
        public async void SaveNutPressFit(string Url, string token, string time)
        {
            // TimeDate is seeded from txtBegin only on the first run; btnRest does not clear it.
            if (TimeDate == "")
            {
                TimeDate = txtBegin.Text;
            }
            // The timer is held while this run goes on, so that no tick starts a run over the same
            // window, and set going again when it ends.
            timer.Enabled = false;
            // A failed device list shows the message and restarts the timer so the next minute
            // tries again.
            JsonEquipmentData jsonResult = await FindDeviceList(Url, token);
            if (jsonResult.code != "0")
            {
                MessageBox.Show("设备列表报错:" + jsonResult.message);
                timer.Enabled = true;
                return;
            }
            string nos = "";
            for (int i = 0; i < jsonResult.data.Count; i++)
            {
                // Matching is by substring, and several matches are joined with commas.
                if (jsonResult.data[i].no.Contains("CMR-ZZ-SE-001"))
                {
                    nos = nos + jsonResult.data[i].no + ",";
                }
            }
            // Drops the trailing comma; at least one device must match, since an empty string
            // cannot be trimmed.
            nos = nos.Substring(0, nos.Length - 1);

            string JsonData = "{\"data\":[";

            // Only the first device in the detail response is read.
            JsonEquipmentData jsonEquipment = await FindAllDevicePropsDetailByTimeRange(Url, token, nos, TimeDate, time);
            for (int i = 0; i < jsonEquipment.data[0].props.Count; i++)
            {
                for (int j = 0; j < jsonEquipment.data[0].props[i].datas.Count; j++)
                {
                    // Each reading's value is itself a JSON text holding type and beat; type "良品"
                    // gives OK and anything else gives NG, and beat is written as the cycle
                    // record.
                    valueData value = JsonConvert.DeserializeObject<valueData>(jsonEquipment.data[0].props[i].datas[j].value);
                    if (value.type == "良品")
                    {
                        JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[0].props[i].datas[j].createTime + "\",\"HTechParamName\":\"螺母是否凸出\",\"HResult\":\"OK\",\"HCount\":1,\"HSourceCode\":\"" + nos + "\"},";
                    }
                    else
                    {
                        JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[0].props[i].datas[j].createTime + "\",\"HTechParamName\":\"螺母是否凸出\",\"HResult\":\"NG\",\"HCount\":1,\"HSourceCode\":\"" + nos + "\"},";
                    }
                    JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[0].props[i].datas[j].createTime + "\",\"HTechParamName\":\"生产周期\",\"HResult\":\"" + value.beat + "\",\"HCount\":1,\"HSourceCode\":\"" + nos + "\"},";
                }
            }

            // Sums carry the window end as their date rather than a reading time; 469 gives the
            // good count and 470 the NG count, other IDs are skipped.
            jsonEquipment = await FindDevicePropCalc(Url, token, nos, TimeDate, time);
            for (int i = 0; i < jsonEquipment.data.Count; i++)
            {
                if (jsonEquipment.data[i].propId == 469)
                    JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"良品数\",\"HResult\":\"OK\",\"HCount\":" + jsonEquipment.data[i].sum + ",\"HSourceCode\":\"" + nos + "\"},";
                else if (jsonEquipment.data[i].propId == 470)
                    JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"NG数量\",\"HResult\":\"NG\",\"HCount\":" + jsonEquipment.data[i].sum + ",\"HSourceCode\":\"" + nos + "\"},";
            }
            // Removes the last comma before closing the array; with no record at all it would cut
            // the opening bracket instead, so at least one record is expected.
            JsonData = JsonData.Substring(0, JsonData.Length - 1);
            JsonData += "]}";
            DataSave(JsonData);
            // Moves the window start to this run's end: a run covering 10:00 to 10:01 leaves
            // TimeDate at 10:01 for the next tick.
            if (TimeDate != "")
            {
                TimeDate = time;
            }
            timer.Enabled = true;

        }
        /// <summary>
        /// Collects for every device in the list over the TimeDate-to-time window: press-fit
        /// devices give OK/NG, cycle and sum records, the rest give each raw prop reading and an
        /// output figure; then each device adds a status record, some add today's durations, and
        /// each active order adds a material record, all saved through DataSave. Unlike
        /// SaveNutPressFit, the timer keeps running meanwhile.
        /// </summary>
        public async void SaveInjectionMoldingMachine(string token, string Url, string time)
        {
            // The list is cleared each run, so it shows only this run's result line.
            ListData.Items.Clear();
            if (TimeDate == "")
            {
                TimeDate = txtBegin.Text;
            }
            JsonEquipmentData jsonResult = await FindDeviceList(Url, token);
            if (jsonResult.code != "0")
            {
                MessageBox.Show("设备列表报错:" + jsonResult.message);
                return;
            }
            string nos = "";
            for (int i = 0; i < jsonResult.data.Count; i++)
            {
                // No filter here: every device number goes into nos, which is later sent for
                // status too.
                nos = nos + jsonResult.data[i].no + ",";
            }
            nos = nos.Substring(0, nos.Length - 1);
            string JsonData = "{\"data\":[";
            JsonEquipmentData jsonEquipment = await FindAllDevicePropsDetailByTimeRange(Url, token, nos, TimeDate, time);
            // A null response or null data is only logged; with null data the detail loop is
            // skipped and each status record gets HCount 0.
            if(jsonEquipment == null)
            {
                CustomWriteLog("jsonEquipment对象为空", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            if (jsonEquipment.data == null)
            {
                CustomWriteLog("jsonEquipment.data属性为空", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            else
            {
                CustomWriteLog("开始循环工艺参数总数为：：'" + jsonEquipment.data.Count + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
               
                for (int i = 0; i < jsonEquipment.data.Count; i++)
                {
                    CustomWriteLog("当前循环 第  '" + i + "'  次", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    
                    // Press-fit devices are told apart by this substring in their number.
                    if (jsonEquipment.data[i].deviceNo.Contains("CMR-ZZ-SE-"))
                    {
                        for (int j = 0; j < jsonEquipment.data[i].props.Count; j++)
                        {
                            for (int k = 0; k < jsonEquipment.data[i].props[j].datas.Count; k++)
                            {
                                CustomWriteLog("1-" + k + ":" + jsonEquipment.data[i].props[j].datas[k].value, System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                                valueData value = JsonConvert.DeserializeObject<valueData>(jsonEquipment.data[i].props[j].datas[k].value);
                                CustomWriteLog("2", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                                if (value.type == "良品")
                                {
                                    JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[i].props[j].datas[k].createTime + "\",\"HTechParamName\":\"螺母是否凸出\",\"HResult\":\"OK\",\"HCount\":1,\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                                }
                                else
                                {
                                    JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[i].props[j].datas[k].createTime + "\",\"HTechParamName\":\"螺母是否凸出\",\"HResult\":\"NG\",\"HCount\":1,\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                                }
                                JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[i].props[j].datas[k].createTime + "\",\"HTechParamName\":\"生产周期\",\"HResult\":\"" + value.beat + "\",\"HCount\":1,\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                            }

                        }
                        // Sums are asked per device, with a 200 ms pause after each request.
                        JsonEquipmentData data = await FindDevicePropCalc(Url, token, jsonEquipment.data[i].deviceNo, TimeDate, time);
                        await Task.Delay(200);
                        for (int j = 0; j < data.data.Count; j++)
                        {
                            if (data.data[j].propId == 469)
                                JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"良品数\",\"HResult\":\"OK\",\"HCount\":" + data.data[j].sum + ",\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                            else if (data.data[j].propId == 470)
                                JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"NG数量\",\"HResult\":\"NG\",\"HCount\":" + data.data[j].sum + ",\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                        }

                    }
                    else
                    {
                        for (int j = 0; j < jsonEquipment.data[i].props.Count; j++)
                        {
                            for (int k = 0; k < jsonEquipment.data[i].props[j].datas.Count; k++)
                            {
                                // Other devices report each prop's raw value under its prop name,
                                // one record per reading.
                                JsonData = JsonData + "{\"HDate\":\"" + jsonEquipment.data[i].props[j].datas[k].createTime + "\",\"HTechParamName\":\"" + jsonEquipment.data[i].props[j].propName + "\",\"HResult\":\"" + jsonEquipment.data[i].props[j].datas[k].value + "\",\"HCount\":1,\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                            }

                        }
                        // Output for these devices comes from FindProdByNosAndTime, and each
                        // returned entry's prod is written as the count.
                        JsonEquipmentData data = await FindProdByNosAndTime(Url, token, jsonEquipment.data[i].deviceNo, TimeDate, time);
                        // A failed output request (its message shown) gives no output row.
                        for (int j = 0; data.data != null && j < data.data.Count; j++)
                        {
                            JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"生产数量\",\"HResult\":\"OK\",\"HCount\":" + data.data[j].prod + ",\"HSourceCode\":\"" + jsonEquipment.data[i].deviceNo + "\"},";
                        }

                    }
                }
                CustomWriteLog("工艺参数与产量循环结束", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            }
            CustomWriteLog("1", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            JsonEquipmentData EquipmentStaus = await FindDeviceStatusByNos(Url, token, nos);
            // Status is taken for every listed device.
            for (int i = 0; i < EquipmentStaus.data.Count; i++)
            {
                // Devices whose number holds one of these substrings also report today's
                // durations.
                if (EquipmentStaus.data[i].no.Contains("CMR-JR-SD-") ||
                     EquipmentStaus.data[i].no.Contains("CMR-JZ-SD-") ||
                    EquipmentStaus.data[i].no.Contains("CMR-HX-SD-") || EquipmentStaus.data[i].no.Contains("CMR-ZD-SD") || EquipmentStaus.data[i].no.Contains("CMR-ZS-SE-"))
                {
                    //开机时长 onlineTime  关机时长 offlineTime 停机时长  standbyTime 运行时长 runTime
                    string HBegDate = DateTime.Now.ToString("yyyy-MM-dd 00:00:00");
                    string HEndDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:00");
                    // At 23:59 the next minute falls on the next day, so the end becomes 00:00 of
                    // that day; at any other minute it stays the current minute.
                    if (DateTime.Parse(HEndDate).AddMinutes(1).ToString("yyyy-MM-dd") != DateTime.Parse(HEndDate).ToString("yyyy-MM-dd"))
                    {
                        HEndDate = DateTime.Parse(HEndDate).AddMinutes(1).ToString("yyyy-MM-dd HH:mm:00");
                    }
                    // Durations are asked for this one device from midnight today to HEndDate.
                    JsonResult HEqDate = await FindDeviceStatusTimeByNo(Url, token, EquipmentStaus.data[i].no, HBegDate, HEndDate);
                    if (HEqDate != null && HEqDate.data != null)
                    {
                        // Durations arrive in seconds and are written in hours with two decimals,
                        // e.g. 5400 s gives 1.50.
                        CustomWriteLog("设备开机时长: 开机时长" + ((float)(HEqDate.data.onlineTime / 60.0 / 60)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        CustomWriteLog("设备关机时长: 关机时长" + ((float)(HEqDate.data.offlineTime / 60.0 / 60)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        CustomWriteLog("设备停机时长: 停机时长" + ((float)(HEqDate.data.standbyTime / 60.0 / 60)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        CustomWriteLog("设备运行时长: 运行时长" + ((float)(HEqDate.data.runTime / 60.0 / 60)).ToString("0.00") + "  " + EquipmentStaus.data[i].no, System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                        JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"开机时长\",\"HResult\":\"" + ((float)(HEqDate.data.onlineTime / 60.0 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                        JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"关机时长\",\"HResult\":\"" + ((float)(HEqDate.data.offlineTime / 60.0 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                        JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"停机时长\",\"HResult\":\"" + ((float)(HEqDate.data.standbyTime / 60.0 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                        JsonData = JsonData + "{\"HDate\":\"" + HEndDate + "\",\"HTechParamName\":\"运行时长\",\"HResult\":\"" + ((float)(HEqDate.data.runTime / 60.0 / 60)).ToString("0.00") + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                    }
                    else
                    {
                        CustomWriteLog("设备开停机时长为空 HEqDate：" + HEqDate?.ToString() + " , HEqDate.data " + HEqDate?.data?.ToString(), System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }

                }
                string staus = "";
                // A status outside these codes leaves the text empty.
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
                // HCount is 1 only when the detail request returned at least one device, and 0
                // when it failed or returned none.
                if (jsonEquipment == null || jsonEquipment.data == null)
                {
                    JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" + staus + "\",\"HCount\":0,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                }
                else if (jsonEquipment.data.Count > 0)
                {
                    JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" + staus + "\",\"HCount\":1,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";
                }
                else
                {
                    JsonData = JsonData + "{\"HDate\":\"" + time + "\",\"HTechParamName\":\"开关机状态\",\"HResult\":\"" + staus + "\",\"HCount\":0,\"HSourceCode\":\"" + EquipmentStaus.data[i].no + "\"},";

                }
            }

            // Orders whose HICMOStatus is '1' each add a material record under the equipment
            // number tied to their source.
            DataSet datable = oCN.RunProcReturn("select m.HNumber,eq.HEquipFileNo from Sc_ICMOBillStatus_Tmp a " +
                                                "                        inner join Gy_EquipFileBillMain eq on a.HSourceID = eq.HSourceID" +
                                                "                        inner join Gy_Material m on a.HMaterID = m.HItemID" +
                                                "                        where a.HICMOStatus = '1' ", "Sc_ICMOBillStatus_Tmp");
            if (datable.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < datable.Tables[0].Rows.Count; i++)
                {
                    string HSourceCode = datable.Tables[0].Rows[i]["HEquipFileNo"].ToString();
                    string HNumber = datable.Tables[0].Rows[i]["HNumber"].ToString();
                    // This record's date uses DateTime.Now.ToString(), so its format follows the
                    // machine's culture, unlike the fixed formats above.
                    JsonData = JsonData + "{\"HDate\":\"" + DateTime.Now.ToString() + "\",\"HTechParamName\":\"物料代码\",\"HResult\":\"" + HNumber + "\",\"HCount\":1,\"HSourceCode\":\"" + HSourceCode + "\"},";
                }
            }
            CustomWriteLog("结束所有", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // Trailing comma removed as in SaveNutPressFit, with the same need for at least one
            // record.
            JsonData = JsonData.Substring(0, JsonData.Length - 1);
            JsonData += "]}";
            DataSave(JsonData);
            if (TimeDate != "")
            {
                TimeDate = time;
            }
        }

        /// <summary>
        /// Parses the JSON text built by the collectors and inserts one temp row per record,
        /// quoting text through SqlText and HCount through SqlNumber. HDate is set by the server's
        /// getdate() while the record's own date goes to HCreateTime; HProcNumber, which the
        /// collectors never set, is stored as an empty string. Each insert runs on its own, outside
        /// any transaction.
        /// </summary>
        public void DataSave(string JsonData)
        {
            JsonEquipmentData jsonData = JsonConvert.DeserializeObject<JsonEquipmentData>(JsonData);
            for (int i = 0; i < jsonData.data.Count; i++)
            {
                oCN.RunProc("insert into Sb_EquipMentCollectionTechParam_Temp(HDate,HSourceCode,HTechParamID,HTechParamName,HCount" +
                            ",HCreateTime,HResult,HProcNumber,HFlag)" +
                            "values(getdate(),'" + SqlText(jsonData.data[i].HSourceCode) + "',0,'" + SqlText(jsonData.data[i].HTechParamName) + "'," + SqlNumber(jsonData.data[i].HCount) + ",'" + SqlText(jsonData.data[i].HDate) + "','" + SqlText(jsonData.data[i].HResult) + "','" + SqlText(jsonData.data[i].HProcNumber) + "',0)");
            }
            // One line per save is added to the list.
            ListData.Items.Add(string.Format("时间: {0:yyyy-MM-dd HH:mm:ss}，加载成功", DateTime.Now));
        }

        /// <summary>
        /// Turns any value into text for a SQL string literal: null gives an empty string and each
        /// quote is doubled, e.g. a'b becomes a''b.
        /// </summary>
        private static string SqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Converts with invariant culture so 1.5 is written as 1.5 on any locale; text that is not
        /// a number throws.
        /// </summary>
        private static string SqlNumber(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }



        /// <summary>
        /// Runs every ten minutes (Interval 600000 ms): logs in, picks the devices that need output
        /// reports, asks a stored procedure which orders to report, and posts one report per order
        /// whose output in its window is above zero.
        /// </summary>
        private async void Time_CLHB_Tick(object sender, EventArgs e)
        {
            //加载  Sc_ICMOBillStatus_Tmp  有的生产在制单的工艺路线 把对应当前的采集
            string Url = DBHelper.GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "sUrl");
            string urls = Url + EquipmentType.FindAccessToken;
            var formData = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("userName", "mes"),
                new KeyValuePair<string, string>("password", "YOUR_API_PASSWORD")
            });
            JsonResult jsonResult = await getUrl(urls, formData);

            // A failed login has shown its message; nothing is reported this time.
            if (jsonResult?.data == null)
            {
                return;
            }
            string time = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string token = jsonResult.data.token;
            JsonEquipmentData jsonEquipment = await FindDeviceList(Url, token);
            if (jsonEquipment.code != "0")
            {
                MessageBox.Show("设备列表报错:" + jsonEquipment.message);
                return;
            }
            string nos = "";
            for (int i = 0; i < jsonEquipment.data.Count; i++)
            {
                if (jsonEquipment.data[i].no.Contains("CMR-ZS-SE"))
                {
                    // Each number is wrapped in doubled quotes so the list sits inside the
                    // procedure's single string argument: devices A and B give ''A'',''B'', which
                    // the server reads as 'A','B'. A quote inside a number becomes four quotes so
                    // it still arrives doubled.
                    nos = nos + "''" + jsonEquipment.data[i].no.Replace("'", "''''") + "'',";
                }
                else if (jsonEquipment.data[i].no.Contains("CMR-ZZ-SE-"))
                {
                    nos = nos + "''" + jsonEquipment.data[i].no.Replace("'", "''''") + "'',";
                }
            }
            // At least one device must match for the trailing comma to be trimmed.
            nos = nos.Substring(0, nos.Length - 1);
            CustomWriteLog("产量汇报单，设备编码：'" + nos + "'", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
            // The procedure returns two tables: the first holds orders with one start date,
            // reported up to now, the second holds orders with both a start and an end date.
            DataSet ds = oCN.RunProcReturn("exec h_p_Sc_TimeICMOReporList '" + nos + "'", "h_p_Sc_TimeICMOReporList");
            if (ds.Tables[0].Rows.Count > 0)
            {
                // This local dt hides the form's imported table within the block.
                DataTable dt = ds.Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // nos is reused for each row's device number.
                    nos = dt.Rows[i]["设备编码"].ToString();
                    string HICMInterID = dt.Rows[i]["HInterID"].ToString();
                    // The window runs from the order's date to now.
                    string HBegDate = DateTime.Parse(dt.Rows[i]["日期"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    string HEndDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    jsonEquipment = await FindProdByNosAndTime(Url, token, nos, HBegDate, HEndDate);
                    // Only the first entry's prod is used, and it must parse as a decimal. A
                    // report is written only for a positive quantity; a failed request or an empty
                    // list counts as none.
                    decimal prod = jsonEquipment.data != null && jsonEquipment.data.Count > 0 ? decimal.Parse(jsonEquipment.data[0].prod) : 0;
                    if (prod > 0)
                    {
                        string sProd = prod.ToString(CultureInfo.InvariantCulture);
                        // The report is posted with the order ID, the quantity in invariant form
                        // and the window end.
                        oCN.RunProc("exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + sProd + ",'" + HEndDate + "'");
                        CustomWriteLog("生成产量汇报单1：'exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + sProd + ",'" + HEndDate + "''", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }
                }
            }
            if (ds.Tables[1].Rows.Count > 0)
            {
                DataTable dt = ds.Tables[1];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    nos = dt.Rows[i]["设备编码"].ToString();
                    string HICMInterID = dt.Rows[i]["HInterID"].ToString();
                    // The window is bounded by both dates from the procedure.
                    string HBegDate = DateTime.Parse(dt.Rows[i]["开始日期"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    string HEndDate = DateTime.Parse(dt.Rows[i]["结束日期"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    jsonEquipment = await FindProdByNosAndTime(Url, token, nos, HBegDate, HEndDate);
                    // Same rule as above: only the first entry's prod counts, and only a value
                    // above zero posts a report.
                    decimal prod = jsonEquipment.data != null && jsonEquipment.data.Count > 0 ? decimal.Parse(jsonEquipment.data[0].prod) : 0;
                    if (prod > 0)
                    {
                        string sProd = prod.ToString(CultureInfo.InvariantCulture);
                        oCN.RunProc("exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + sProd + ",'" + HEndDate + "'");
                        CustomWriteLog("生成产量汇报单2：'exec h_p_Sc_AddTimeICMORepor " + HICMInterID + "," + sProd + ",'" + HEndDate + "''", System.DateTime.Now.ToString("yyyy-MM-dd"), "Vlog", true);
                    }
                }
            }
        }

        /// <summary>
        /// Closing asks for confirmation; answering No keeps the form open.
        /// </summary>
        private void EquipmentCollectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (MessageBox.Show("确定要关闭吗？", "确认", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Restores the grey placeholder when the box is left blank.
        /// </summary>
        private void txtHMaker_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtHMaker.Text))
            {
                this.txtHMaker.ForeColor = Color.LightGray;
                this.txtHMaker.Text = "请输入用户编码!";
            }
        }

        /// <summary>
        /// Clears the placeholder on entry; text the user typed is kept.
        /// </summary>
        private void txtHMaker_Enter(object sender, EventArgs e)
        {
            if (this.txtHMaker.Text.Trim() == "请输入用户编码!")
            {
                txtHMaker.Text = "";
                this.txtHMaker.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Enter looks the maker up; other keys type as usual.
        /// </summary>
        private void txtHMaker_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                SelectHMaker(this.txtHMaker.Text);
            }
        }
        /// <summary>
        /// Finds an employee whose number or name equals the input and fills the name, number and
        /// ID that the barcode lookup and the inspection bill use, then locks the box. The first
        /// row is taken when several match, and a database error is shown instead of thrown.
        /// </summary>
        public void SelectHMaker(string HMaker)
        {
            try
            {
                string sMaker = (HMaker ?? "").Replace("'", "''");
                DataSet ds = oCN.RunProcReturn("select  HItemID,HName,HNumber from Gy_Employee where HNumber='" + sMaker + "' or HName ='" + sMaker + "'", "Gy_Employee");
                if (ds.Tables[0].Rows.Count > 0)
                {
                    string HName = ds.Tables[0].Rows[0]["HName"].ToString();
                    string HItemID = ds.Tables[0].Rows[0]["HItemID"].ToString();
                    string HNumber = ds.Tables[0].Rows[0]["HNumber"].ToString();

                    this.txtHMaker.Text = HName;
                    txtHMakerNumber.Text = HNumber;
                    // labHMakerID holds the employee ID that the inspection bill's main row
                    // records.
                    labHMakerID.Text = HItemID;
                    this.txtHMaker.ReadOnly = true;

                }
                else
                {
                    MessageBox.Show(this, "编码:" + HMaker + ",查无数据,可能是输入编码有误!", "提示");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "提示");
            }
        }
        /// <summary>
        /// 激活窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EquipmentCollectionForm_Activated(object sender, EventArgs e)
        {
            // Each activation moves focus to the maker box, which runs txtHMaker_Enter and clears
            // the placeholder.
            txtHMaker.Focus();
        }

        public static void CustomWriteLog(object obj, string FileName, string filePath = "Vlog", bool isAppend = true)
        {
            // All errors are swallowed, so logging never interrupts collection or saving.
            try
            {
                lock (lockObj)
                {
                    // The file path is BaseDirectory\filePath\FileName.txt; callers pass the day's
                    // date as FileName and Vlog as folder, giving one file per day.
                    filePath = filePath + @"\" + FileName + ".txt";
                    filePath = AppDomain.CurrentDomain.BaseDirectory + filePath;
                    //日志文件目录不存在,则创建目录
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }
                    //日志文件不存在,则创建文件
                    bool flag = File.Exists(filePath);
                    // flag records whether the file existed before this call: an existing file in
                    // append mode gets an empty line before the new entry, a new file does not.
                    if (!flag)
                    {
                        FileStream fs = File.Create(filePath);
                        fs.Close();
                    }
                    //写入日志信息
                    using (StreamWriter sr = new StreamWriter(filePath, isAppend))
                    {
                        //不是刚创建日志文件且是追加写入
                        if (flag & isAppend)
                        {
                            //先换行，避免紧挨上一条日志最后
                            sr.WriteLine();
                        }
                        // Strings are written as given; any other object is serialized with
                        // Json.NET.
                        var content = obj is string ? obj : JsonConvert.SerializeObject(obj);
                        // Each entry starts with DateTime.Now in the machine's default format.
                        sr.WriteLine(string.Format("{0} {1}", DateTime.Now, content));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
