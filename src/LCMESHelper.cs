/*
 * Wraps domain data provider calls behind public methods that return a success flag and an error
 * message instead of throwing. GetDemoInfo takes a code string and runs one private routine that
 * inserts, updates, queries or deletes tblvendor rows, either through domain operations or raw
 * SQL, and some of these run inside explicit transactions. AddSnAndFileName stores a QCN file name
 * for a serial number, and GetFileNameByImeiOrTsn looks one up. The GetSystemDateTime methods
 * format the current time from FormatHelper. Every public method closes the provider's connection
 * in its finally block, and the provider is created on first use when none was passed in.
 */
#region using

using System;
using SydaDor.eMES.Common;
using SydaDor.eMES.Common.Domain;
using SydaDor.eMES.Common.DomainDataProvider;
using SydaDor.eMES.Web.Helper;
using SydaDor.eMES.DataCollect;

#endregion

namespace SydaDor.eMES.DLLService
{
    public class LCMESHelper  
	{
        /// <summary>
        /// Set by the constructor or filled lazily by DataProvider; the other members reach it only
        /// through that property.
        /// </summary>
        private IDomainDataProvider _domainDataProvider = null;
    
        public LCMESHelper(IDomainDataProvider domainDataProvider)
        {
            this._domainDataProvider = domainDataProvider;       
        }

        /// <summary>
        /// Leaves the field null, so the first DataProvider access takes the shared provider from
        /// DomainDataProviderManager.
        /// </summary>
        public LCMESHelper()
        {
        }
		protected IDomainDataProvider DataProvider
		{
			get
			{
                // Null here means either the parameterless constructor or a null argument; both
                // cases end up with the manager's provider, which is then cached for later calls.
                if (_domainDataProvider == null)
                    _domainDataProvider = DomainDataProviderManager.DomainDataProvider();
                return _domainDataProvider; 
			}
		}
    
        private void DisposeConn()
        {
            if (this.DataProvider != null)
            {
                // Treats the provider as a SQLDomainDataProvider. The cast sits inside the try, so
                // another provider type or a failing close is only logged and never reaches the
                // caller.
                try
                {
                    ((SQLDomainDataProvider)this.DataProvider).PersistBroker.CloseConnection();
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs the routine selected by strIn: 1 inserts a SimLockDomain, 3 deletes one by vendor
        /// code, 4 inserts three vendors in a transaction, 5 and 6 update or delete rows whose
        /// mUser is DLL, 7 and 8 delete those rows through the domain layer in a transaction. Any
        /// other value does nothing and returns true.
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
                        // InsertExec reports failure by returning false after its rollback, so
                        // this turns that into an exception; the catch then sets oErrMessage to
                        // Insert_Error.
                        if(!InsertExec())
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
                        if(!DeleteDemosB())
                            throw new Exception("Delete_Error");
                        break;                 
                }
                return true;
            }
            catch (Exception ex)
            {
                oErrMessage = ex.Message.ToString();
                DisposeConn();
                return false;
            }
            finally
            {
                // Runs after both the success and the failure path, so each call ends with the
                // connection closed, whatever routine ran.
                DisposeConn();
            }
        }

        /// <summary>
        /// The fields are fixed test values. MDATE and MTIME come from one FormatHelper read, so
        /// both parts describe the same instant.
        /// </summary>
        private void AddDemo()
        {
            SimLockDomain newDomain = new SimLockDomain();
            newDomain.IMEI = "test_ime_2";
            newDomain.MCC = "test_mcc";
            newDomain.MUSER = "test_user";
            DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(this.DataProvider);
            newDomain.MDATE = dbDateTime.DBDate;        
            newDomain.MTIME = dbDateTime.DBTime;
            this.DataProvider.Insert(newDomain);
        }
   
        /// <summary>
        /// Looks up DemoVendor1 and deletes it only when found, so a missing row is not an error.
        /// </summary>
        private void DeleteDemo()
        {           
            string vendor = "DemoVendor1";
            SimLockDomain vendorDomain = this.QueryDemoByVendorcode(vendor) as SimLockDomain;
            if (vendorDomain != null)
                this.DataProvider.Delete(vendorDomain);
        }
        
        /// <summary>
        /// Deletes every tblvendor row maintained by DLL in one transaction. Any exception rolls
        /// back all deletes and becomes false, so the caller sees only Delete_Error.
        /// </summary>
        private bool DeleteDemosA()
        {
            this.DataProvider.BeginTransaction();
            try
            {
                string maintainUser = "DLL";
                object[] domains = this.QueryDemoByMuser(maintainUser);
                if (domains != null && domains.Length > 0)
                {
                    foreach (object domain in domains)
                    {
                        this.DataProvider.Delete(domain);
                    }
                }
                this.DataProvider.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                this.DataProvider.RollbackTransaction();
             
                return false;
            }
        }


        /// <summary>
        /// Does the same deletion as DeleteDemosA, but first turns off AutoCloseConnection and
        /// opens the connection, so the query and every delete share one open connection. The
        /// finally closes it and sets AutoCloseConnection back to true, whether the transaction
        /// committed or rolled back.
        /// </summary>
        private bool DeleteDemosB()
        {
            ((SQLDomainDataProvider)this.DataProvider).PersistBroker.AutoCloseConnection = false;

            ((SQLDomainDataProvider)this.DataProvider).PersistBroker.OpenConnection();

            this.DataProvider.BeginTransaction();
            try
            {
                string maintainUser = "DLL";
                object[] domains = this.QueryDemoByMuser(maintainUser);
                if (domains != null && domains.Length > 0)
                {
                    foreach (object domain in domains)
                    {
                        this.DataProvider.Delete(domain);
                    }
                }
                this.DataProvider.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                this.DataProvider.RollbackTransaction();
                return false;
            }
            finally
            {
                ((SQLDomainDataProvider)this.DataProvider).PersistBroker.CloseConnection();

                ((SQLDomainDataProvider)this.DataProvider).PersistBroker.AutoCloseConnection = true;
            }
        }


        //test
        private object QueryDemoByVendorcode(string vendorcode)
        {
   
            // The column list comes from GetDomainObjectFieldsString, so CustomQuery can map each
            // row onto SimLockDomain. Only the first matching row is returned, or null when none
            // match.
            string sql = string.Format(@"select {0} from tblvendor where 1=1 and vendorcode='{1}'",
            DomainObjectUtility.GetDomainObjectFieldsString(typeof(SimLockDomain)), vendorcode);

            object[] objs = this.DataProvider.CustomQuery(typeof(SimLockDomain), new SQLCondition(sql));

            if (objs != null && objs.Length > 0)
            {
                return objs[0];
            }
            else
                return null;

        }

        private object[] QueryDemoByMuser(string maintainUser)
        {
            // Returns every matching row; callers treat a null result and an empty array alike.
            string strSql = string.Format(@"select {0} from tblvendor where 1=1 and mUser='{1}'",
            DomainObjectUtility.GetDomainObjectFieldsString(typeof(SimLockDomain)), maintainUser);
            return this.DataProvider.CustomQuery(typeof(SimLockDomain), new SQLCondition(strSql));
        }

        /// <summary>
        /// Counts rows with the given mUser through GetCount instead of loading them.
        /// </summary>
        private int QueryDemoCount(string maintainUser)
        {
            string sql = string.Format(@"select count(*) from tblvendor where mUser='{0}'",
                 maintainUser);

            return this.DataProvider.GetCount(new SQLCondition(sql));
        }
  
        /// <summary>
        /// Sets eattribute1 to UPDATE on all tblvendor rows whose mUser matches, with one raw
        /// statement.
        /// </summary>
        private void UpdateExec(string maintainUser)
        {
            string attribute1 = "UPDATE";
            string sql = string.Format(@"update tblvendor set eattribute1='{0}' where mUser='{1}' ",
                                          attribute1, maintainUser);
            this.DataProvider.CustomExecute(new SQLCondition(sql));
        }

        /// <summary>
        /// MUSER is always written as DLL, so rows inserted here are the ones the update and delete
        /// routines target when called with DLL. MDATE and MTIME are written unquoted, as numbers.
        /// </summary>
        private void InsertExec(string vendorcode,string vendorname)
        {
            DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(this.DataProvider);
            string sql = string.Format(@"insert into tblvendor(vendorcode,vendorname,MDATE,MTIME,MUSER) 
            values('{0}','{1}',{2},{3},'{4}') ",
            vendorcode, vendorname, dbDateTime.DBDate, dbDateTime.DBTime, "DLL");
            this.DataProvider.CustomExecute(new SQLCondition(sql));
        }

        /// <summary>
        /// Removes all rows for the given mUser in one statement, without loading them first as
        /// DeleteDemosA does.
        /// </summary>
        private void DeleteExec(string maintainUser)
        {
            string sql = string.Format(@"delete tblvendor where mUser='{0}'",
                                          maintainUser);
            this.DataProvider.CustomExecute(new SQLCondition(sql));
        }    
 

        /// <summary>
        /// Inserts DemoVendor2 to DemoVendor4 in one transaction. If any insert throws, all three
        /// are rolled back and false is returned.
        /// </summary>
        private bool InsertExec()
        {
            //做测试用
            this.DataProvider.BeginTransaction();
            try
            {
                InsertExec("DemoVendor2", "DemoVendor2");
                InsertExec("DemoVendor3", "DemoVendor3");
                InsertExec("DemoVendor4", "DemoVendor4");
                this.DataProvider.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                this.DataProvider.RollbackTransaction();
                return false;
            }
        }

        #region QCN

        /// <summary>
        /// Stores a QcnDomain row with SN and file name trimmed and upper-cased. An empty SN or
        /// file name only sets oErrMessage and the return stays true, so callers must check the
        /// message as well. False comes only from an exception, such as a failing insert.
        /// </summary>
        public bool AddSnAndFileName(string iSN,string iFileName,string iOpcode, out string oErrMessage)
        {          
            oErrMessage = string.Empty;
            bool result = true;

            try
            {
                if (iSN == null || iSN.Trim() == "")
                {
                    oErrMessage = "SN不能为空";
                }else if (iFileName == null || iFileName.Trim() == "")
                {
                    oErrMessage = "fileName不能为空";
                }
                else
                {
                    QcnDomain qcnDomain = new QcnDomain();
                    qcnDomain.SN = iSN.Trim().ToUpper();
                    qcnDomain.FileName = iFileName.Trim().ToUpper();
                    // For example " ab1 " becomes AB1, while null or "  " becomes null.
                    qcnDomain.Opcode = iOpcode == null || iOpcode.Trim() == ""? null: iOpcode.Trim().ToUpper();

                    DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(this.DataProvider);
                    qcnDomain.MDATE = dbDateTime.DBDate;
                    qcnDomain.MTIME = dbDateTime.DBTime;
                    this.DataProvider.Insert(qcnDomain);
                }
                return result;
            }catch(Exception e)
            {
                oErrMessage = e.Message.ToString();
                DisposeConn();
                result = false;
                return result;
            }
            finally
            {
                DisposeConn();
            }         
        }

        /// <summary>
        /// Turns an IMEI or a work-order barcode into a serial number, then returns the newest QCN
        /// file name stored for it. The input is trimmed, upper-cased and has single quotes doubled
        /// before going into the SQL text. If a lookup finds nothing, oFile stays empty and the
        /// result is true; blank input sets oErrMessage but also returns true.
        /// </summary>
        public bool GetFileNameByImeiOrTsn(string iIT, out string oFile, out string oErrMessage)
        {
            bool result = true;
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
                    string sn = null;   //传入的条码 为IMEI或工单投入条码
                    string iImeiOrTsn = iIT.Trim().ToUpper().Replace("'", "''");
                    //返回sn
                    string sql1 = string.Format(@"select sn from tblmo2imei where imei1='{0}'", iImeiOrTsn);
                    // First tries tblmo2imei by imei1. Only when that finds nothing does it use
                    // the mcard of the tblonwipitem row with this rcard and actiontype 0.
                    object[] getSN = this.DataProvider.GetStringResult(new SQLCondition(sql1));
                    if (getSN != null && getSN.Length > 0)
                    {
                        sn = getSN[0].ToString().Trim().ToUpper();
                    }else if (sn == null) //返回mcard(工单投入条码)
                    {
                        sql1 = string.Format(@"select mcard from  tblonwipitem where rcard='{0}' and actiontype='0'", iImeiOrTsn);
                        getSN = this.DataProvider.GetStringResult(new SQLCondition(sql1));
                        if (getSN != null && getSN.Length > 0)
                        {
                            sn = getSN[0].ToString().Trim().ToUpper();
                        }
                    }

                    //sn不为NULL，查文件名filename
                    if( sn!=null ){
                        // Sorting by mdate, then mtime, in descending order puts the newest record
                        // first, and only that row is used, so the latest AddSnAndFileName call
                        // for this SN wins.
                        sql1 = string.Format(@"select filename from tblqcn where  sn='{0}' order by mdate desc,mtime desc", sn.Replace("'", "''"));
                        getSN = this.DataProvider.GetStringResult(new SQLCondition(sql1));
                        if (getSN != null && getSN.Length > 0)
                        {
                            oFile = getSN[0].ToString().Trim().ToUpper();
                        }
                    }
                }    

                return result;
            }
            catch (Exception e)
            {
                oErrMessage = e.Message.ToString();
                DisposeConn();
                result = false;
                return result;
            }
            finally
            {
                DisposeConn();
            }
        }

        #endregion

        #region SystemDateTime

        /// <summary>
        /// 获取系统日期时间yyyy/MM/dd HH:mm:ss
        /// </summary>
        public bool GetSystemDateTime(out string oDateTime, out string oErrMessage)
        {
            bool result = true;
            oDateTime = string.Empty;
            oErrMessage = string.Empty;
               
            try
            {
                // The current time is read through the data provider by FormatHelper, the same
                // source GetSystemDateTime2 uses.
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(this.DataProvider);                            
                // yyyy/MM/dd HH:mm:ss whatever the station's locale.
                oDateTime = dbDateTime.DateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                return result;
            }
            catch (Exception e)
            {
                oErrMessage = e.Message.ToString();
                DisposeConn();
                result = false;
                return result;
            }
            finally
            {
                DisposeConn();
            }
        }

        /// <summary>
        /// 获取系统日期时间YYYYMMDDHH24MISS
        /// </summary>
        public bool GetSystemDateTime2(out string oDateTime, out string oErrMessage)
        {
            // Follows the same pattern as GetSystemDateTime: true with the text, or false with the
            // exception message and the connection closed.
            bool result = true;
            oDateTime = string.Empty;
            oErrMessage = string.Empty;

            try
            {
                DBDateTime dbDateTime = FormatHelper.GetNowDBDateTime(this.DataProvider);
                // The time is padded to six digits, so date 20240105 and time 93005 give
                // "20240105093005".
                oDateTime = dbDateTime.DBDate.ToString() + dbDateTime.DBTime.ToString("000000");
              
                return result;
            }
            catch (Exception e)
            {
                oErrMessage = e.Message.ToString();
                DisposeConn();
                result = false;
                return result;
            }
            finally
            {
                DisposeConn();
            }
        }



        #endregion
    }
}
