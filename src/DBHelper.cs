/*
 * Reads SQL Server connection settings from a config file, keeps one shared connection and an
 * optional transaction on it, and runs SQL text through it, either without results or filled into
 * a DataSet. Each command, adapter and the bill-number methods reuse that one connection, so a
 * transaction opened with BeginTran covers everything run until Commit or RollBack. The static
 * isLong, isInt and isStrNull helpers turn raw cell values into numbers or trimmed strings, with a
 * zero or empty fallback. CreateBillCode builds a document number from a numbering rule and a
 * counter row, locking and updating the counter inside its own transaction.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
namespace EquipmentCollectionForm
{
    public class DBHelper
    {
        /// <summary>
        /// One connection object is shared by every call on this instance. It is created lazily by
        /// CnOpen and is set back to null only by CnDispose.
        /// </summary>
        private SqlConnection MainCn;

        public string sServer;		//数据库服务器
        public string sDataBase;	//数据库名称
        public string sUser;		//数据库用户名
        public string sPassword;     //数据库用户密码
        /// <summary>
        /// Null whenever no transaction is open. Commands built while it is null run outside any
        /// transaction.
        /// </summary>
        private SqlTransaction MainTran;

        /// <summary>
        /// BeginTran keeps the transaction on the shared connection, and every command built later
        /// joins it through MainTran. Commit and RollBack close the connection and clear MainTran;
        /// RollBack with no transaction open does nothing, so an error handler may always call it.
        /// </summary>
        public void BeginTran()
        {
            if (!CnOpen()) return;
            MainTran = MainCn.BeginTransaction();
        }

        public void Commit()
        {
            MainTran.Commit();
            MainTran = null;
            CnClose();
        }

        public void RollBack()
        {
            if (MainTran == null) return;
            MainTran.Rollback();
            MainTran = null;
            CnClose();
        }

        /// <summary>
        /// Each key is read by reopening the same file under the application base directory. A
        /// missing key leaves its field empty, and CnOpen then rejects an empty server or database
        /// name.
        /// </summary>
        public DBHelper()
        {
            //SQL服务器
            sServer = GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "sServer");
            //SQL数据库名
            sDataBase = GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "sDataBase");
            //用户名
            sUser = GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "sUser");
            //密码
            sPassword = GetConfigKey(AppDomain.CurrentDomain.BaseDirectory + @"Config/SQLAPI.config", "sPassword");
        }


        /// <summary>
        /// 取得指定配置文件的某个Key值. Add at 2004.8.26
        /// </summary>
        /// <param name="configPath">配置文件的路径</param>
        /// <param name="key">Key名</param>
        /// <returns>Key值</returns>
        public static string GetConfigKey(string configPath, string key)
        {
            //创建一个映射文件的对象
            System.Configuration.ExeConfigurationFileMap configFile = new System.Configuration.ExeConfigurationFileMap();
            //指定config文件要放置的路径及文件
            configFile.ExeConfigFilename =configPath;
            // OpenMappedExeConfiguration reads the appSettings section of any file, not only the
            // application's own config. A key that is absent yields string.Empty rather than null.
            System.Configuration.Configuration c = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configFile, System.Configuration.ConfigurationUserLevel.None);
            if (c.AppSettings.Settings[key] != null)
                return c.AppSettings.Settings[key].Value;
            else
                return string.Empty;
        }


        /// <summary>
        /// 连接数据库
        /// </summary>
        private bool CnOpen()
        {
           
            // Server and database are checked on every open, before any connection exists. An
            // empty value, or the sentinel text compared here, throws instead of returning false.
            if (sServer == "" || sServer == "没有找到！")
            {
                throw new Exception("错误的服务器名!"+Environment.CurrentDirectory);
            }

            if (sDataBase == "" || sDataBase == "没有找到！")
            {
                throw new Exception("错误的数据库名!");
            }

            // The connection string is built from the fields only once. Later changes to sServer
            // or the other fields take effect only after CnDispose clears MainCn.
            if (MainCn == null)
            {
                MainCn = new SqlConnection("Data Source=" + sServer + ";DataBase=" + sDataBase + ";User ID=" + sUser + ";PWD=" + sPassword + ";max pool size=32767");
            }

            // An already open connection is reused as it is. This is what lets several commands
            // share a transaction.
            if (MainCn.State == ConnectionState.Closed)
            {
                try
                {
                    MainCn.Open();
                    return true;
                }
                catch (Exception ems)
                {

                    // The rethrown message appends the server and database names to the driver's
                    // message so the failing target can be seen.
                    throw new Exception(ems.Message + "," + sServer + "," + sDataBase);
                }
            }
            return true;
        }

        public void CnClose()
        {
            if (MainCn != null)
                MainCn.Close();
        }

        /// <summary>
        /// Unlike CnClose, this drops the object, so the next CnOpen builds a fresh connection from
        /// the current fields.
        /// </summary>
        public void CnDispose()
        {
            if (MainCn != null) { MainCn.Dispose(); MainCn = null; }
        }

        public void RunProc(string procName)
        {

            if (!CnOpen())
            {

            }
            else
            {
                try
                {

                    // The text runs as a plain SQL command with a 600-second timeout and joins
                    // MainTran if one is open. The connection is left open afterwards.
                    SqlCommand prm = new SqlCommand(procName, MainCn);
                    prm.CommandTimeout = 600;
                    prm.Transaction = MainTran;
                    prm.ExecuteNonQuery();
                }
                catch (Exception ems)
                {
                    throw ems;
                }
            }

        }

        public void RunProc(string procName, ref string sErr)
        {

            if (!CnOpen())
            {
                sErr = "连接数据库失败！";
            }
            else
            {
                try
                {

                    SqlCommand prm = new SqlCommand(procName, MainCn);
                    prm.CommandTimeout = 600;
                    prm.Transaction = MainTran;
                    prm.ExecuteNonQuery();
                }
                catch (Exception ems)
                {
                    // The message is copied into sErr before rethrowing, so the caller gets both
                    // the text and the exception.
                    sErr = ems.Message;
                    throw ems;
                }
            }

        }
        public DataSet RunProcReturn(string procName, SqlParameter[] prams, string tbName)
        {
            SqlDataAdapter prm = CreateDataAdaper(procName, prams);

            // A null adapter reaches this line only if CnOpen returns false, which yields a null
            // DataSet instead of an exception.
            if (prm == null) return null;

            DataSet Ds = new DataSet();

            try
            {
                prm.Fill(Ds, tbName);
                return Ds;
            }
            catch (Exception ems)
            {
                throw ems;
            }
        }

        public DataSet RunProcReturn(string procName, string tbName)
        {

            SqlDataAdapter prm = CreateDataAdaper(procName, null);
            DataSet Ds = new DataSet();
            try
            {
                prm.Fill(Ds, tbName);
                return Ds;
            }
            catch (Exception ems)
            {
                throw ems;
            }
            finally
            {
                prm.Dispose();
            }
        }

        public DataSet RunProcReturn(string procName, string tbName,ref string sErr)
        {

            // Errors from Fill come back as null plus a message in sErr. An exception thrown by
            // CnOpen inside CreateDataAdaper still escapes, because it is raised before the try
            // block.
            SqlDataAdapter prm = CreateDataAdaper(procName, null);
            DataSet Ds = new DataSet();
            try
            {
                prm.Fill(Ds, tbName);
                return Ds;
            }
            catch (Exception ems)
            {
                sErr = ems.Message;
                return null;
            }
        }


        private SqlDataAdapter CreateDataAdaper(string procName, SqlParameter[] prams)
        {
            if (CnOpen())
            {
                SqlDataAdapter ad = new SqlDataAdapter(procName, MainCn);
                ad.SelectCommand.CommandType = CommandType.Text;
                ad.SelectCommand.CommandTimeout = 600;
                ad.SelectCommand.Transaction = MainTran;

                if (prams != null)
                {
                    foreach (SqlParameter parameter in prams)
                        ad.SelectCommand.Parameters.Add(parameter);
                }
                // A ReturnValue parameter is appended after the caller's parameters on every
                // adapter built here.
                ad.SelectCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("ReturnValue", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, string.Empty, System.Data.DataRowVersion.Default, null));
                return ad;
            }
            else
            {
                return null;
            }

        }

       


        /// <summary>
        /// 判短整型
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static long isLong(object message)
        {
            try
            {
                // Any value Convert cannot turn into a long becomes 0. For example, "abc" raises
                // FormatException and a DBNull cell read through ToString gives "", and both
                // return 0.
                return Convert.ToInt64(message);
            }
            catch (Exception) { return 0; }
        }


        /// <summary>
        /// 判断字符串null为空
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string isStrNull(object message)
        {
            try
            {
                // Null becomes an empty string. Any other value is converted with ToString and has
                // its outer spaces trimmed.
                if (message == null)
                {
                    return "";
                }
                else
                {
                    return message.ToString().Trim();
                }
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// 判断积分
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static int isInt(object message)
        {
            try
            {
                // The conversion targets a 16-bit integer, so any value outside -32768..32767,
                // such as 40000, overflows and returns 0, the same as text that is not a number.
                return Convert.ToInt16(message);
            }
            catch (Exception) { return 0; }
        }



        /// <summary>
        /// 创建生产入库单编号
        /// </summary>
        /// <param name="BillCode"></param>
        /// <returns></returns>
        public long CreateBillID_Prod(string BillCode,ref string sReturn)
        {

            try
            {
                //BillCode生产入库编号
                SqlParameter[] prams = { new SqlParameter("@BillCode", BillCode ?? "") };
                // The result comes from the HBillNo column of the first row. An empty result or a
                // null DataSet gives -1, and any exception gives -2 with the message in sReturn.
                DataSet dsSave = RunProcReturn("exec h_p_Xt_GetMaxBillID @BillCode", prams, "h_p_Xt_GetMaxBillID");//存储过程
                long return_Value;
                if (dsSave != null)
                {
                    if (dsSave.Tables[0].Rows.Count != 0)
                        return_Value = isLong(dsSave.Tables[0].Rows[0]["HBillNo"]);
                    else
                        return_Value = -1;
                }
                else
                    return_Value = -1;
                // The connection is closed and disposed on both paths, so the next call on this
                // instance opens a new connection.
                CnClose();
                CnDispose();
                dsSave = null;
                return return_Value;
            }
            catch (Exception e)
            {
                sReturn = e.Message;
                CnClose();
                CnDispose();
                return -2;
            }

        }

        /// <summary>
        /// 得到单据号(车间出库单)
        /// </summary>
        /// <param name="BillCode"></param>
        /// <returns></returns>
        public string CreateBillCode(string BillCode, ref string sReturn, Boolean Add)
        {
            long BillCodeMode;
            string Profix;
            long Glida;
            int CodeLen;
            string returnStr = "";
            char OChar = '0';
            string sKjYear = System.DateTime.Today.Year.ToString();
            string sPeriod = System.DateTime.Today.Month.ToString();
            string sWHcode = System.DateTime.Today.Day.ToString();
            // Single quotes are doubled so the code can be placed inside the quoted SQL literals
            // below. For example, A'B becomes A''B.
            string sBillCode = BillCode.Trim().Replace("'", "''");
            // The numbering rule is read before any transaction starts. It supplies the mode, the
            // prefix, the period rule (Glida) and the digit count.
            DataSet Ds = RunProcReturn("Select * from Gy_BillNumber where BillCode='" + sBillCode + "'", "Gy_BillNumber");
            if (Ds.Tables[0].Rows.Count != 0)
            {
                BillCodeMode = isLong(Ds.Tables[0].Rows[0]["BillCodeMode"].ToString());
                Profix = DBHelper.isStrNull(Ds.Tables[0].Rows[0]["Profix"].ToString());
                Glida = isLong(Ds.Tables[0].Rows[0]["Glida"].ToString());
                CodeLen = isInt(Ds.Tables[0].Rows[0]["CodeLen"].ToString());
            }
            else
            {
                // With no rule row, no transaction is opened and an empty string is returned.
                return "";
            }
            string sNumberstr;
            //BillCodeMode == 0 流水号，
            //Glida=1每月重新编号
            // The read, the insert of a missing counter and the increment run in one transaction,
            // and the read holds an update lock on the counter until Commit: a second caller waits
            // for the first to commit before it reads, so no number is issued twice and no counter
            // row is inserted twice.
            BeginTran();
            try
            {
                // Only mode 0 has a branch, as do Glida values 0 to 2. Any other combination
                // commits without touching a counter and returns "".
                switch (BillCodeMode)
                {
                    case 0:
                        switch (Glida)
                        {
                            case 0:
                                Ds = RunProcReturn("Select * from Gy_MaxNum with(updlock,holdlock) where BillCode='" + sBillCode + "'", "Gy_MaxNum");
                                if (Ds.Tables[0].Rows.Count != 0)
                                {
                                    // The counter is left-padded with zeros to CodeLen digits.
                                    // With CodeLen 5 and NowNumBer 42, three zeros are added,
                                    // giving "00042". A counter with more digits than CodeLen
                                    // gives a negative count, which throws and leads to the
                                    // rollback below.
                                    sNumberstr = new string(OChar, CodeLen - Ds.Tables[0].Rows[0]["NowNumBer"].ToString().Length);
                                    returnStr = Profix.Trim() + sNumberstr + Ds.Tables[0].Rows[0]["NowNumBer"].ToString().Trim();
                                }
                                else
                                {
                                    // A missing counter row is created with value 1, and 1 is
                                    // issued. If Add is true, the update that follows raises it to
                                    // 2 for the next caller.
                                    sNumberstr = new string(OChar, CodeLen - 1);
                                    RunProc("insert into Gy_MaxNum(BillCode,NowNumber) values('" + sBillCode + "',1)");
                                    returnStr = Profix.Trim() + sNumberstr + "1";
                                }
                                // The number returned is the current counter value, and the increment
                                // runs only when Add is true.
                                if (Add == true)
                                    RunProc("update Gy_Maxnum set NowNumBer=NowNumBer+1 where BillCode='" + sBillCode + "'");
                                break;
                            case 1:
                                // Year and month are trimmed and padded to two digits each, and
                                // the day is dropped, so there is one counter row per month. For
                                // example, month 7 becomes "07" and month 11 becomes "011" and
                                // then "11". With prefix SC, year YY and counter 42, the result is
                                // "SCYY0700042".
                                sKjYear = sKjYear.Substring(2, 2);
                                sPeriod = "0" + sPeriod;
                                sPeriod = sPeriod.Substring(sPeriod.Length - 2, 2);
                                sWHcode = "";
                                Ds = RunProcReturn("Select * from Gy_MaxNum with(updlock,holdlock) where BillCode='" + sBillCode + "' and KjYear='" + sKjYear + "' and Period='" + sPeriod + "' and whcode='" + sWHcode + "'", "Gy_MaxNum");
                                if (Ds.Tables[0].Rows.Count != 0)
                                {
                                    sNumberstr = new string(OChar, CodeLen - Ds.Tables[0].Rows[0]["NowNumBer"].ToString().Length);
                                    returnStr = Profix.Trim() + sKjYear + sPeriod + sWHcode + sNumberstr + Ds.Tables[0].Rows[0]["NowNumBer"].ToString().Trim();
                                }
                                else
                                {
                                    sNumberstr = new string(OChar, CodeLen - 1);
                                    RunProc("insert into Gy_Maxnum(BillCode,Kjyear,Period,whcode,NowNumber)  values('" + sBillCode + "','" + sKjYear + "','" + sPeriod + "','" + sWHcode + "',1)");
                                    returnStr = Profix.Trim() + sKjYear + sPeriod + sWHcode + sNumberstr + "1";
                                }
                                if (Add == true)
                                    RunProc("update Gy_Maxnum set NowNumBer=NowNumBer+1 where BillCode='" + sBillCode + "' and KjYear='" + sKjYear + "' and Period='" + sPeriod + "' and whcode='" + sWHcode + "'");
                                break;
                            case 2:
                                // The counter row is keyed on the full year and the unpadded month
                                // and day, so numbering restarts each day.
                                Ds = RunProcReturn("Select * from Gy_MaxNum with(updlock,holdlock) where BillCode='" + sBillCode + "' and KjYear='" + sKjYear + "' and Period='" + sPeriod + "' and whcode='" + sWHcode + "'", "Gy_MaxNum");
                                if (Ds.Tables[0].Rows.Count != 0)
                                {
                                    sNumberstr = new string(OChar, CodeLen - Ds.Tables[0].Rows[0]["NowNumBer"].ToString().Length);
                                    // The month and the day are each padded to two digits only in
                                    // the returned code. For example, day 3 becomes "03", so the
                                    // prefix is followed by the four-digit year, "MM", "DD" and
                                    // the padded counter.
                                    returnStr = Profix.Trim() + sKjYear + DBHelper.isStrNull("0" + sPeriod).Substring(DBHelper.isStrNull("0" + sPeriod).Length - 2, 2) + DBHelper.isStrNull("0" + sWHcode).Substring(DBHelper.isStrNull("0" + sWHcode).Length-2, 2) + sNumberstr + Ds.Tables[0].Rows[0]["NowNumBer"].ToString().Trim();
                                }
                                else
                                {
                                    sNumberstr = new string(OChar, CodeLen - 1);
                                    RunProc("insert into Gy_Maxnum(BillCode,Kjyear,Period,whcode,NowNumber)  values('" + sBillCode + "','" + sKjYear + "','" + sPeriod + "','" + sWHcode + "',1)");
                                    returnStr = Profix.Trim() + sKjYear + DBHelper.isStrNull("0" + sPeriod).Substring(DBHelper.isStrNull("0" + sPeriod).Length - 2, 2) + DBHelper.isStrNull("0" + sWHcode).Substring(DBHelper.isStrNull("0" + sWHcode).Length - 2, 2) + sNumberstr + "1";
                                }
                                if (Add == true)
                                    RunProc("update Gy_Maxnum set NowNumBer=NowNumBer+1 where BillCode='" + sBillCode + "' and KjYear='" + sKjYear + "' and Period='" + sPeriod + "' and whcode='" + sWHcode + "'");
                                break;
                        }//end switchGlida
                        break;

                }//end switch BillCodemode
                // Commit also closes the shared connection, so later calls on this instance reopen
                // it.
                Commit();
            }
            catch (Exception)
            {
                // Any failure, including a padding error or a failed insert, undoes the insert and
                // the increment. The bare throw then rethrows the original exception unchanged.
                RollBack();
                throw;
            }

            return returnStr;

        }//end 创建单号
	}
} 
