/*
 * Exposes entry points that a station program calls to store and look up serial-number records,
 * read the database clock, and check or record a unit's route step through MESHelper. The
 * MESHelper calls use the login, password and resource read from the UInfo section of a local ini
 * file. Database work goes through the lazily created DataProvider, and each public database
 * method closes the connection with DisposeConn before returning. CheckCPUID and SaveDataByCPUID
 * share one lookup: the newest tblqcn row whose filename equals the upper-cased CPUID gives the SN
 * that AddSnAndFileName stored earlier. GetDemoInfo dispatches numeric codes to demo inserts,
 * updates and deletes.
 */
using System;
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Common.DomainDataProvider;

using SydaDor.eMES.Web.Helper;
using System.IO;


namespace SydaDor.eMES.DLLService
{
    public class BELVILIN
    {
        /// <summary>
        /// Set by the constructor, or left null so the DataProvider property creates one on first
        /// use.
        /// </summary>
        IDomainDataProvider _domainDataProvider = null;
        /// <summary>
        /// Used by InitCheck, CheckCPUID and SaveDataByCPUID for the user, route and result calls.
        /// </summary>
        MESHelper m_MESHelper = new MESHelper();
        public BELVILIN(IDomainDataProvider domainDataProvider)
        {
            _domainDataProvider = domainDataProvider;
        }

        /// <summary>
        /// Leaves _domainDataProvider null, so the provider comes from DomainDataProviderManager
        /// the first time DataProvider is read.
        /// </summary>
        public BELVILIN()
        {
            
        }
        protected IDomainDataProvider DataProvider
        {
            get
            {
                // Created once and cached, so every later call in this instance uses the same
                // provider.
                if( _domainDataProvider == null )
                {
                    _domainDataProvider = DomainDataProviderManager.DomainDataProvider();
                }
                return _domainDataProvider;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal: a'b becomes
        /// a''b. Null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Closes the connection through the provider's PersistBroker, which requires the provider
        /// to be an SQLDomainDataProvider. An exception raised while closing is logged, not
        /// rethrown.
        /// </summary>
        private void DisposeConn()
        {
            if (DataProvider != null)
            {
                try
                {
                    (DataProvider as SQLDomainDataProvider).PersistBroker.CloseConnection();
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs one demo action chosen by strIn and returns true unless it threw. Codes 4, 7 and 8
        /// turn a false result into an exception, so a rolled-back transaction surfaces as
        /// Insert_Error or Delete_Error in oErrMessage. Any other code does nothing and returns
        /// true.
        /// </summary>
        public bool GetDemoInfo(string strIn, out string oErrMessage)
        {
            oErrMessage = string.Empty;
            try
            {
                switch (strIn)
                {
                    case "1":
                        AddDemo();
                        break;
                    case "3":
                        DeleteDemo();
                        break;
                    case "4":
                        if (!InsertExec())
                            throw new Exception("Insert_Error");
                        break;
                    case "5":
                        UpdateExec("DLL");
                        break;
                    case "6":
                        DeleteExec("DLL");
                        break;
                    case "7":
                        if (!DeleteDemosA())
                            throw new Exception("Delete_Error");
                        break;
                    case "8":
                        if (!DeleteDemosB())
                            throw new Exception("Delete_Error");
                        break;
                }
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.ToString();
                DisposeConn();
                return false;
            }
            finally
            {
                DisposeConn();
            }
            return true;
        }

        /// <summary>
        /// Inserts one fixed SimLockDomain row, stamped with the date and time that FormatHelper
        /// reads through DataProvider.
        /// </summary>
        private void AddDemo()
        {
            SimLockDomain simlock = new SimLockDomain();
            simlock.IMEI = "test_ime_2";
            simlock.MCC = "test_mcc";
            simlock.MUSER = "test_user";
            DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
            simlock.MDATE = dbDateTime.DBDate;
            simlock.MTIME = dbDateTime.DBTime;
            DataProvider.Insert(simlock);
        }

        /// <summary>
        /// Deletes the first row found for the fixed vendor code; nothing happens if none matches.
        /// </summary>
        private void DeleteDemo()
        {
            string vendorCode = "DemoVendor1";
            SimLockDomain vendor = QueryDemoByVendorcode(vendorCode) as SimLockDomain;
            if (vendor != null)
            {
                DataProvider.Delete(vendor);
            }
        }

        /// <summary>
        /// Deletes every row whose mUser is DLL inside one transaction. Any failure rolls back all
        /// of the deletes and returns false instead of throwing.
        /// </summary>
        private bool DeleteDemosA()
        {
            DataProvider.BeginTransaction();
            try
            {
                string mUser = "DLL";
                object[] obj = QueryDemoByMuser(mUser);
                if (obj != null && obj.Length > 0)
                {
                    foreach (object vendor in obj)
                    {
                        DataProvider.Delete(vendor);
                    }
                }
                DataProvider.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                DataProvider.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Makes the same deletes as DeleteDemosA, but first turns auto-close off and opens the
        /// connection. The connection then stays open for the query and every delete until the
        /// finally block closes it and turns auto-close back on.
        /// </summary>
        private bool DeleteDemosB()
        {
            (DataProvider as SQLDomainDataProvider).PersistBroker.AutoCloseConnection = false;
            (DataProvider as SQLDomainDataProvider).PersistBroker.OpenConnection(); 
            DataProvider.BeginTransaction();
            try
            {
                string mUser = "DLL";
                object[] obj = QueryDemoByMuser(mUser);
                if (obj != null && obj.Length > 0)
                {
                    foreach (object vendor in obj)
                    {
                        DataProvider.Delete(vendor);
                    }
                }
                DataProvider.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                DataProvider.RollbackTransaction();
                return false;
            }
            finally
            {
                (DataProvider as SQLDomainDataProvider).PersistBroker.CloseConnection();
                (DataProvider as SQLDomainDataProvider).PersistBroker.AutoCloseConnection = true;
            }
        }

        /// <summary>
        /// Selects the SimLockDomain field list from tblvendor and maps the rows into
        /// SimLockDomain. Returns the first row, or null when there are none. The 1=1 lets every
        /// condition begin with "and".
        /// </summary>
        private object QueryDemoByVendorcode(string vendorcode)
        {
            string strSQL = string.Format(@"select {0} from tblvendor where 1=1 and vendorcode='{1}'",
                DomainObjectUtility.GetDomainObjectFieldsString(typeof(SimLockDomain)),
                EscapeSql(vendorcode));
            object[] objs = DataProvider.CustomQuery(typeof(SimLockDomain), new SQLCondition(strSQL));
            if (objs != null && objs.Length > 0)
            {
                return objs[0];
            }
            return null;
        }

        /// <summary>
        /// Returns every matching row as a SimLockDomain object; callers check the result for both
        /// null and empty.
        /// </summary>
        private object[] QueryDemoByMuser(string maintainUser)
        {
            string strSQL = string.Format(@"select {0} from tblvendor where 1=1 and mUser='{1}'",
                DomainObjectUtility.GetDomainObjectFieldsString(typeof(SimLockDomain)),
                EscapeSql(maintainUser));
             return DataProvider.CustomQuery(typeof(SimLockDomain), new SQLCondition(strSQL));
        }

        /// <summary>
        /// Counts the tblvendor rows for the given mUser.
        /// </summary>
        private int QueryDemoCount(string maintainUser)
        {
            string strSQL = string.Format(@"select count(*) from tblvendor where mUser='{0}'",
                EscapeSql(maintainUser));
            return DataProvider.GetCount(new SQLCondition(strSQL));
        }

        /// <summary>
        /// Sets eattribute1 to UPDATE on every tblvendor row for the given mUser; zero matches is
        /// not an error.
        /// </summary>
        private void UpdateExec(string maintainUser)
        {
            string eAttribute1 = "UPDATE";
            string strSQL = string.Format(@"update tblvendor set eattribute1='{0}' where mUser='{1}' ",
                eAttribute1,
                EscapeSql(maintainUser));
             DataProvider.CustomExecute(new SQLCondition
            (
                strSQL
            ));
        }

        /// <summary>
        /// MDATE and MTIME are numbers, so they go in unquoted. MUSER is always DLL, the value that
        /// DeleteExec and the delete demos remove.
        /// </summary>
        private void InsertExec(string vendorcode, string vendorname)
        {
            DBDateTime d = FormatHelper.GetNowDBDateTime(DataProvider);
            string strSQL = string.Format(@"insert into tblvendor(vendorcode,vendorname,MDATE,MTIME,MUSER) 
            values('{0}','{1}',{2},{3},'{4}') ",
                EscapeSql(vendorcode),
                EscapeSql(vendorname),
                d.DBDate,
                d.DBTime,
                "DLL");
             DataProvider.CustomExecute(new SQLCondition
            (
                strSQL
            ));
        }

        /// <summary>
        /// Removes every tblvendor row for the given mUser in a single statement, without opening a
        /// transaction.
        /// </summary>
        private void DeleteExec(string maintainUser)
        {
            string strSQL = string.Format(@"delete tblvendor where mUser='{0}'",
                EscapeSql(maintainUser));
            DataProvider.CustomExecute(new SQLCondition(strSQL));
        }

        /// <summary>
        /// Inserts three fixed vendors in one transaction, so either all three rows are committed
        /// or, on any failure, none are.
        /// </summary>
        private bool InsertExec()
        {
            DataProvider.BeginTransaction();
            try
            {
                InsertExec("DemoVendor2", "DemoVendor2");
                InsertExec("DemoVendor3", "DemoVendor3");
                InsertExec("DemoVendor4", "DemoVendor4");

                DataProvider.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                DataProvider.RollbackTransaction();
                return false;
            }          
        }

        /// <summary>
        /// Values are trimmed and upper-cased (" ab12 " becomes "AB12") so that later lookups,
        /// which upper-case their input too, can match them. A blank SN or file name only sets
        /// oErrMessage and the method still returns true, so callers must check the message as
        /// well.
        /// </summary>
        public bool AddSnAndFileName(string iSN, string iFileName, string iOpcode, out string oErrMessage)
        {
            oErrMessage = string.Empty;
            bool flag = true;
            try
            {
                if (iSN == null || iSN.Trim() == "")
                {
                    oErrMessage = "SN不能为空";
                }
                else if (iFileName == null || iFileName.Trim() == "")
                {
                    oErrMessage = "fileName不能为空";
                }
                else
                {
                    QcnDomain qcnDomain = new QcnDomain();
                    qcnDomain.SN = iSN.Trim().ToUpper();
                    qcnDomain.FileName = iFileName.Trim().ToUpper();
                    // A blank opcode is stored as null, not as an empty string.
                    qcnDomain.Opcode = (iOpcode == null || iOpcode.Trim() == "") ? null : iOpcode.Trim().ToUpper();
                    DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                    qcnDomain.MDATE = dbDateTime.DBDate;
                    qcnDomain.MTIME = dbDateTime.DBTime;
                    DataProvider.Insert(qcnDomain);
                }
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.ToString();
                DisposeConn();
                flag = false;
            }
            finally
            {
                DisposeConn();
            }
            return flag;
        }

        /// <summary>
        /// Resolves the input to an SN: first as imei1 in tblmo2imei, otherwise as rcard in
        /// tblonwipitem with actiontype 0, whose mcard gives the SN. It then returns the file name
        /// from the latest tblqcn row for that SN. When nothing matches, oFile stays empty and the
        /// result is still true.
        /// </summary>
        public bool GetFileNameByImeiOrTsn(string iIT, out string oFile, out string oErrMessage)
        {
            bool flag = true;
            oFile = string.Empty;
            oErrMessage = string.Empty;
            try
            {
                if (iIT == null || iIT.Trim() == "")
                {
                    oErrMessage = "iFileName不能为空";
                }
                else
                {
                    string sn = null;
                    string it = iIT.Trim().ToUpper();

                    string strFIND = string.Format(@"select sn from tblmo2imei where imei1='{0}'", EscapeSql(it));

                    object[] objs = DataProvider.GetStringResult(new SQLCondition(strFIND));
                    if (objs != null && objs.Length != 0)
                    {
                        sn = objs[0].ToString().Trim().ToUpper();
                    }
                    else if (sn == null)
                    {
                        strFIND = string.Format(@"select mcard from  tblonwipitem where rcard='{0}' and actiontype='0'", EscapeSql(it));
                        objs = DataProvider.GetStringResult(new SQLCondition(strFIND));
                        if (objs != null && objs.Length != 0)
                        {
                            sn = objs[0].ToString().Trim().ToUpper();
                        }
                    }
                    if (sn != null)
                    {
                        // Sorting by date, then time, puts the most recent record first, so
                        // objs[0] holds the newest file name.
                        strFIND = string.Format(@"select filename from tblqcn where  sn='{0}' order by mdate desc,mtime desc", EscapeSql(sn));

                        objs = DataProvider.GetStringResult(new SQLCondition(strFIND));
                        if (objs != null && objs.Length != 0)
                        {
                            oFile = objs[0].ToString().Trim().ToUpper();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.ToString();
                DisposeConn();
                flag = false;
            }
            finally
            {
                DisposeConn();
            }
            return flag;

        }

        /// <summary>
        /// Returns false with the exception text when reading the time through DataProvider fails.
        /// </summary>
        public bool GetSystemDateTime(out string oDateTime, out string oErrMessage)
        {
            bool flag = true;
            oDateTime = string.Empty;
            oErrMessage = string.Empty;
            try
            {
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                // yyyy/MM/dd HH:mm:ss whatever the station's locale.
                oDateTime = dbDateTime.DateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.ToString();
                DisposeConn();
                flag = false;
            }
            finally
            {
                DisposeConn();
            }

            return flag;
        }
        public bool GetSystemDateTime2(out string oDateTime, out string oErrMessage)
        {
            bool flag = true;
            oDateTime = string.Empty;
            oErrMessage = string.Empty;
            try
            {
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(DataProvider);
                // The time is padded to six digits, so date 20240105 and time 93005 give
                // "20240105093005".
                oDateTime = dbDateTime.DBDate.ToString() + dbDateTime.DBTime.ToString("000000");
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.ToString();
                DisposeConn();
                flag = false;
            }
            finally
            {
                DisposeConn();
            }

            return flag;
        }

        /// <summary>
        /// Reads login, password and resource from the ini file and passes them to MESHelper only
        /// when all three are non-blank; otherwise it fails without calling MESHelper.
        /// </summary>
        public  bool InitCheck(out string oErrorMsg)
        {
            oErrorMsg = string.Empty;
            string iniPathfile = LocalService.LOCAL_ULP_CONFIG_PATH + @"\" + LocalService.LOCAL_ULP_CONFIG_NAME;
           

            string userName = LocalService.ReadIni("UInfo", "login", iniPathfile);
            string pwd = LocalService.ReadIni("UInfo", "pwd", iniPathfile);
            string resource = LocalService.ReadIni("UInfo", "resource", iniPathfile);
           

            if ((userName != null && userName.Trim() != "") && (pwd != null && pwd.Trim() != "") && (resource != null && resource.Trim() != ""))
            {
                return m_MESHelper.CheckUserAndResourcePassed(userName, resource, pwd, out oErrorMsg);
            }
            else
            {
                oErrorMsg = "Please Check U_Conf.ini Info!";
                return false;
            }
        }

        /// <summary>
        /// Maps the CPUID to an SN, checks that SN's route at the configured resource, and on
        /// success returns ImagePath from the ini file. A failed query also ends in the "SN is
        /// null" branch, whose text replaces the exception message.
        /// </summary>
        public bool CheckCPUID(string CPUID, out string ImagePath, out string oMsg)
        {
            LogTest(string.Format("CheckCPUID begin!CPUID:{0}", CPUID));
            ImagePath = string.Empty;
            oMsg = string.Empty;
            bool flag = true;
            // Ordering inside the subquery before filtering on rownum = 1 keeps just the newest
            // row.
            string strSqlSN = string.Format(@"select * from (select sn  from tblqcn where filename ='{0}' order by mdate desc,mtime desc)  where rownum =1", EscapeSql(CPUID == null ? null : CPUID.Trim().ToUpper()));
            string sn = "";

            

            try
            {
                object[] objs = DataProvider.GetStringResult(new SQLCondition(strSqlSN));
                if (objs != null && objs.Length != 0)
                {
                    sn = objs[0].ToString().Trim().ToUpper();
                }
                
            }
            catch (Exception ex)
            {
                flag = false;
                oMsg = ex.Message.ToString();
                DisposeConn();
            }
            finally
            {
                DisposeConn();
            }
            string iniPathfile = LocalService.LOCAL_ULP_CONFIG_PATH + @"\" + LocalService.LOCAL_ULP_CONFIG_NAME;


            string userName = LocalService.ReadIni("UInfo", "login", iniPathfile);
            string pwd = LocalService.ReadIni("UInfo", "pwd", iniPathfile);
            string resource = LocalService.ReadIni("UInfo", "resource", iniPathfile);
           
            
            // A blank SN, a missing row and a failed query all take the else branch.
            if (flag && sn != null && sn.Trim() != "")
            {
                flag = m_MESHelper.CheckRoutePassed(sn, resource, out oMsg);
                if (flag)
                {
                    ImagePath =  LocalService.ReadIni("UInfo", "ImagePath", iniPathfile);
                }
            }
            else
            {
                flag = false;
                oMsg = "SN is null";
            }
            LogTest(string.Format("CheckCPUID end!CPUID:{0} flag:{1} ImagePath:{2}  oMsg:{3}", CPUID, flag, ImagePath, oMsg));
            return flag;
        }

        /// <summary>
        /// Pass is copied into passed and then cleared, so later code reads only passed. Records OK
        /// or NG against the SN found for this CPUID; an NG carries "NG" as its error text.
        /// </summary>
        public bool SaveDataByCPUID(string CPUID, bool Pass, out string oMsg)
        {
            LogTest("SaveDataByCPUID:start");
            bool passed = Pass;
            Pass = false;
            oMsg = string.Empty;
            bool flag = true;
            // The ini values are read even when no SN is found; userName and resource are passed
            // to SetMobileData.
            string iniPathfile = LocalService.LOCAL_ULP_CONFIG_PATH + @"\" + LocalService.LOCAL_ULP_CONFIG_NAME;


            string userName = LocalService.ReadIni("UInfo", "login", iniPathfile);
            string pwd = LocalService.ReadIni("UInfo", "pwd", iniPathfile);
            string resource = LocalService.ReadIni("UInfo", "resource", iniPathfile);

            string strSqlSN = string.Format(@"select * from (select sn  from tblqcn where filename ='{0}' order by mdate desc,mtime desc)  where rownum =1", EscapeSql(CPUID == null ? null : CPUID.Trim().ToUpper()));
            string sn = "";
                       
            try
            {
                object[] objs = DataProvider.GetStringResult(new SQLCondition(strSqlSN));
                if (objs != null && objs.Length != 0)
                {
                    sn = objs[0].ToString().Trim().ToUpper();
                }

            }
            catch (Exception ex)
            {
                flag = false;
                oMsg = ex.Message.ToString();
                DisposeConn();
            }
            finally
            {
                DisposeConn();
            }
            
            // The SetMobileData result replaces flag, so the return value shows whether the result
            // was recorded, not whether the unit passed.
            if (flag && sn != null && sn.Trim() != "")
            {
                if (passed)
                {
                    flag = m_MESHelper.SetMobileData(sn, resource, userName, "OK", "", out oMsg);
                }
                else
                {
                    flag = m_MESHelper.SetMobileData(sn, resource, userName, "NG", "NG", out oMsg);
                }

            }
            else
            {
                flag = false;
                oMsg = "SN is null";
            }
            LogTest("SaveDataByCPUID:end");
            return flag;
        }

        /// <summary>
        /// Appends one line to errorlog.txt in the process's current directory, creating the file
        /// if it is absent; each call opens and closes the file.
        /// </summary>
        private static void LogTest(string message)
        {
            FileInfo logfile = new FileInfo("errorlog.txt");
            using (StreamWriter sw = logfile.AppendText())
            {
                sw.WriteLine(message);
                sw.Flush();
            }
        }
    }
}
